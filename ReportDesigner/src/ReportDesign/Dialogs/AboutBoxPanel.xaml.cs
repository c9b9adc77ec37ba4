/*
 * Fills a WPF user control with localized product text, version labels and a logo once it is
 * loaded, and passes its OK and web-link clicks on to a host through internal events. Version text
 * is looked up by key through GetStringFromAssembly. That method asks the host's ResolveResources
 * delegate first and uses built-in values only when no handler is attached. A host must attach its
 * handlers before the Loaded event fires, because the labels are filled then, not at construction.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ReportDesign.Dialogs
{
	/// <summary>
	/// AboutBox panel
	/// </summary>
	internal partial class AboutBoxPanel : UserControl
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public AboutBoxPanel()
		{
			// SkipToThemeNow stops resource lookups and inherited property values from the hosting
			// tree from reaching this panel, so lookups go to the theme instead.
			InheritanceBehavior = System.Windows.InheritanceBehavior.SkipToThemeNow;

			InitializeComponent();

			// Setup resources
			this.Loaded += (_param1, _param2) =>
			{
				// Deferred to Loaded so that handlers a host attaches after construction, such as
				// ResolveResources, are already in place when version text is resolved.
				InitializeLocallizedInformations();
			};
		}

		#region Implementation
		/// <summary>
		/// Setup rtesources
		/// </summary>
		private void InitializeLocallizedInformations()
		{
			_labelProductName.Text = ReportDesign.Properties.Resources.About_ProductName;
			_groupVersionInfomation.Header = ReportDesign.Properties.Resources.About_VersionPrompt;
			_labelFileVersionPrompt.Text = ReportDesign.Properties.Resources.About_FileVersionPrompt;
			_labelFileVersion.Text = GetStringFromAssembly("InputAssembly.FileVersion");
			_labelAssemblyVersionPrompt.Text = ReportDesign.Properties.Resources.About_AssemblyVersionPrompt;
			_labelAssemblyVersion.Text = GetStringFromAssembly("InputAssembly.Version");
			_labelCompanyName.Text = ReportDesign.Properties.Resources.About_ManufacturerName;
			_linkLabelWebHome.Inlines.Clear();
			_linkLabelWebHome.Inlines.Add(ReportDesign.Properties.Resources.About_WebURL);
			_labelCopyRight.Text = string.Format(ReportDesign.Properties.Resources.About_CopyRight, "2024");
			_labelLawInformation.Text = ReportDesign.Properties.Resources.About_LawInformation;
			_buttonOK.Content = ReportDesign.Properties.Resources.About_OKButtonCaption;

			// Load logo resource
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ReportDesign.Resources.GrapeCityLogo.gif");
			// Only the first frame of the decoded image is shown, so an animated image appears
			// still.
			BitmapDecoder decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.Default);
			_pictureBoxLogo.Source = decoder.Frames[0];
		}

		/// <summary>
		/// Return string value which is retrieved from the application's resources
		/// </summary>
		/// <param name="key">value key</param>
		/// <returns>string</returns>
		private String GetStringFromAssembly(String key)
		{
			// A host-supplied resolver wins outright: its result is used even for keys the switch
			// below knows.
			if (ResolveResources != null)
				return ResolveResources(key);
			switch (key)
			{
				case ("InputAssembly.FileVersion"):
					return "1.0.2012.0412";
				case ("InputAssembly.Version"):
					return "1.0.2012.0412";
				case ("InputAssembly.CopyrightYear"):
					return "2012";
				// Unknown keys come back unchanged, so "Foo" returns "Foo" and a missing entry
				// shows the key itself instead of failing.
				default:
					return key;
			}
		}

		/// <summary>
		/// OK button clicked event handler
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">RoutedEventArgs</param>
		private void OnButtonOKClick(object sender, RoutedEventArgs e)
		{
			// The panel does not close anything itself; AboutBoxWindow subscribes here and closes.
			if (InnerOKButtonClick != null)
				InnerOKButtonClick(this, e);
		}

		/// <summary>
		/// LinkLabelWebHome clicked
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">RoutedEventArgs</param>
		private void OnLinkLabelWebHomeClick(object sender, RoutedEventArgs e)
		{
			if (InnerLinkLabelWebHomeClick != null)
				InnerLinkLabelWebHomeClick(this, e);
		}
		#endregion

		#region Event handling members
		internal event EventHandler InnerOKButtonClick;

		internal event EventHandler InnerLinkLabelWebHomeClick;

		/// <summary>
		/// Because this event returns a value, invoking it with several handlers attached yields
		/// only the last handler's result.
		/// </summary>
		internal event Func<String, String> ResolveResources;
		#endregion
	}
}
