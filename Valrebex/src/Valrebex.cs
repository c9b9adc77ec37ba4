/*
 * Adapts a per-thread ValrebexIntegrator to the IIntegrator contract: Integrate runs peak
 * detection on x/y arrays and copies each peak's begin and end values into PeakValues, while
 * Version reports the integrator assembly's version.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.Shared.Core.Types;
using ValrebexIntegrator;

namespace Valrebex;

public class Valrebex : IIntegrator, IAddIn
{
    // The ThreadLocal pattern provides a thread-safe way to use a single instance per thread
    private static readonly ThreadLocal<ValrebexIntegrator.ValrebexIntegrator> _integrator =
        new ThreadLocal<ValrebexIntegrator.ValrebexIntegrator>(() => new ValrebexIntegrator.ValrebexIntegrator());

    public PeakValues[] Integrate(double[] xs, double[] ys, string settings)
    {
        // The settings argument is not read here; each calling thread reuses its own integrator,
        // created on its first access.
        return _integrator.Value.DetectPeaks(xs, ys)
            .Select(p => new PeakValues { BegX = p.BegX, BegB = p.BegB, EndX = p.EndX, EndB = p.EndB })
            .ToArray();
    }

    public string AlternativeDllPath => ".";
    
    public string Version
    {
        get
        {
            var assembly = typeof(ValrebexIntegrator.ValrebexIntegrator).Assembly;
            var infoVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            if (!string.IsNullOrWhiteSpace(infoVersion))
            {
                return infoVersion;
            }

            // Used only when the informational version is missing or blank; the result is null if
            // the assembly name carries no version.
            return assembly.GetName().Version?.ToString();
        }
    }
}
