/*
 * Empty input control built on InputBaseControl, hidden at design time, with ValueChanged as its
 * default event.
 */
using System.ComponentModel;

namespace DevComponents.WpfEditors
{
	[DefaultEvent("ValueChanged")]
	[DesignTimeVisible(false)]
	public class ColorInput : InputBaseControl
	{
		public ColorInput()
		{
		}
	}
}
