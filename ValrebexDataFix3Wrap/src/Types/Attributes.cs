using System;

namespace Valrebex.DataFix3Wrap.Types
{
    /// <summary>
    /// Attribute to mark assembly containing display text resources for a class
    /// </summary>
    class DisplayTextResourceAssemblyAttribute : Attribute
    {
        /// <summary>
        /// The name is kept only in this private field; no member exposes it, so reflection over
        /// the field is the only way to read it.
        /// </summary>
        private string v;

        public DisplayTextResourceAssemblyAttribute(string v)
        {
            this.v = v;
        }
    }
    /// <summary>
    /// Attribute to mark display text resources for a class
    /// </summary>
    class DisplayTextResourceAttribute : Attribute
    {
        /// <summary>
        /// Stored the same way as the assembly attribute: a private field with no accessor.
        /// </summary>
        private string v;

        public DisplayTextResourceAttribute(string v)
        {
            this.v = v;
        }
    }
}
