using System;

namespace GrapeCity.Wpf.SpreadSheet.Core
{
    /// <summary>
    /// Represents the data for <see cref="BelnoRex.ResolveExtension"/> event.
    /// </summary>
    public sealed class ResolveExtensionEventArgs : EventArgs
    {

        /// <summary>
        /// Only this assembly can create these args; handlers can only read Key.
        /// </summary>
        internal ResolveExtensionEventArgs(Guid key)
        {
            this.Key = key;
        }

        /// <summary>
        /// Gets the key to handle Plugin.
        /// </summary>
        public Guid Key { get; }
    }

}
