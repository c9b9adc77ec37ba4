/*
 * Provides a Slice integrator add-in that finds no peaks and reports its assembly version.
 */
using System;
using System.Reflection;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.Shared.Core.Types;

namespace Slice
{
    public class Slice : IIntegrator, IAddIn
    {
        public string Name { get; } = "Slice";

        public PeakValues[] Integrate(double[] x, double[] y, string settings)
        {
            // Ignores x, y and settings, so any input yields an empty array.
            return [];
        }

        public string AlternativeDllPath => ".";

        public string Version
        {
            get
            {
                Assembly assembly = GetType().Assembly;
                // Uses the informational version first, else the assembly version, else null.
                return assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                    ?? assembly.GetName().Version?.ToString();
            }
        }
    }
}
