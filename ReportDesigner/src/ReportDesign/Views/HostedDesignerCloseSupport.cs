using System;

namespace ReportDesign.Views
{
    /// <summary>
    /// Static hook that lets a host inject a close confirmation into the designer's
    /// closing flow. When set, returning false cancels the close.
    /// </summary>
    public static class HostedDesignerCloseSupport
    {
        /// <summary>
        /// Null means no host check is installed. The getter is static, so one delegate is shared
        /// by every designer instance.
        /// </summary>
        public static Func<bool>? ConfirmClose { get; set; }
    }
}
