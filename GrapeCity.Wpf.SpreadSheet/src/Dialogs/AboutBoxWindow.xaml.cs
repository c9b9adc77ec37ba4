/*
 * Holds the code-behind of the about panel. Once the control is loaded, it fills the labels with
 * localized text, and it relays OK and link clicks to its host as events. Version strings come
 * from GetStringFromAssembly. That method uses a host-supplied ResolveResources callback when one
 * is attached and built-in values otherwise. If nothing subscribes to the click events, the clicks
 * do nothing.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GrapeCity.Wpf.SpreadSheet.Utilities;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class AboutBoxPanel : UserControl, System.Windows.Markup.IComponentConnector
    {
        public AboutBoxPanel()
        {
            // Resource and inherited-property lookup stops here and goes straight to the theme, so
            // styles from the hosting application do not restyle the panel.
            InheritanceBehavior = InheritanceBehavior.SkipToThemeNow;
            InitializeComponent();
            Loaded +=
                (a, b) =>
                {
                    // Text is filled on Loaded rather than in the constructor, so a
                    // ResolveResources handler attached by the host after construction is already
                    // in place.
                    InitializeLocallizedInformations();
                };
        }

        private void InitializeLocallizedInformations()
        {
            _labelProductName.Text = string.Format(
                UI.ResourceManagers.ResourceStrings.GetString("About_ProductName"),
                "19.1"
            );
            _groupVersionInfomation.Header =
                UI.ResourceManagers.ResourceStrings.GetString("About_VersionPrompt");
            _labelFileVersionPrompt.Text =
                UI.ResourceManagers.ResourceStrings.GetString("About_FileVersionPrompt");
            _labelFileVersion.Text = GetStringFromAssembly("InputAssembly.FileVersion");
            _labelAssemblyVersionPrompt.Text =
                UI.ResourceManagers.ResourceStrings.GetString("About_AssemblyVersionPrompt");
            _labelAssemblyVersion.Text = GetStringFromAssembly("InputAssembly.Version");
            _labelCompanyName.Text =
                UI.ResourceManagers.ResourceStrings.GetString("About_ManufacturerName");
            // The inlines placed by the markup are removed first, so the link shows only the URL
            // text once.
            _linkLabelWebHome.Inlines.Clear();
            _linkLabelWebHome.Inlines.Add(
                UI.ResourceManagers.ResourceStrings.GetString("About_WebURL")
            );
            _labelCopyRight.Text = string.Format(
                UI.ResourceManagers.ResourceStrings.GetString("About_CopyRight"),
                "2026"
            );
            _labelLawInformation.Text =
                UI.ResourceManagers.ResourceStrings.GetString("About_LawInformation");
            _buttonOK.Content = UI.ResourceManagers.ResourceStrings.GetString("About_OKButtonCaption");
            BitmapImage source = SR.GetImage("GrapeCityLogo.gif");
            _pictureBoxLogo.Source = source;
        }

        /// <summary>
        /// When a handler is attached, its answer wins, and with several handlers only the last
        /// one's return value is kept. Without a handler, built-in values are used. Any other key
        /// comes back as itself: "Other" returns "Other".
        /// </summary>
        private string GetStringFromAssembly(string key)
        {
            if (ResolveResources != null)
            {
                return ResolveResources(key);
            }
            switch (key)
            {
                case "InputAssembly.FileVersion":
                    return @"1.0.2012.0412";
                case "InputAssembly.Version":
                    return @"1.0.2012.0412";
                case "InputAssembly.CopyrightYear":
                    return @"2012";
                default:
                    return key;
            }
        }

        internal event EventHandler InnerOKButtonClick;

        internal event EventHandler InnerLinkLabelWebHomeClick;

        internal event Func<string, string> ResolveResources;

        [Obfuscation(Exclude = true)]
        private void OnButtonOKClick(object sender, RoutedEventArgs e)
        {
            if (InnerOKButtonClick != null)
            {
                InnerOKButtonClick(this, e);
            }
        }

        [Obfuscation(Exclude = true)]
        private void OnLinkLabelWebHomeClick(object sender, RoutedEventArgs e)
        {
            if (InnerLinkLabelWebHomeClick != null)
            {
                InnerLinkLabelWebHomeClick(this, e);
            }
        }
    }
}
