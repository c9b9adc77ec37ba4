namespace Fast.Config;

/// <summary>
/// Attaches an object to a host resolved from the given services.
/// </summary>
public interface IFastAttachable<out THost> where THost : class
{
    /// <summary>Attaches to the host and returns it.</summary>
    THost Attach(FastServices services);
}
