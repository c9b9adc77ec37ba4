using System.Reflection;

namespace AssemblyInfoHelper
{
    /// <summary>
    /// Compile-time constants, so they can be passed as assembly attribute arguments.
    /// </summary>
    static class Copyright
    {
        public const string AssemblyDesignTitle = "Spread Design for WPF";
        public const string AssemblyProductName = "Spread for WPF";
        public const string AssemblyCopyright = "Copyright © 2004-2026 SOLDENIX inc.";
    }
}
