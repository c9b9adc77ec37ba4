/*
 * Context item that carries the designer's ribbon main window. Reading MainWindow throws
 * InvalidOperationException when the item was built without a window, as the parameterless
 * constructor does.
 */
using System;
using Fluent;


namespace ReportDesign.Items
{
	/// <summary>
	/// App main window. 
	/// </summary>
	internal class AppMainWindow : ContextItem
	{
		private RibbonWindow _window;
		public RibbonWindow MainWindow
		{
			get
			{
				if (_window == null)
				{
					throw new InvalidOperationException();
				}
				else
				{
					return _window;
				}
			}
		}

		public override Type ItemType
		{
			get { return typeof(AppMainWindow); }
		}

		/// <summary>
		/// Constructor. 
		/// </summary>
		public AppMainWindow()
			: this(null)
		{ }

		public AppMainWindow(RibbonWindow window)
		{
			_window = window;
		}
	}
}
