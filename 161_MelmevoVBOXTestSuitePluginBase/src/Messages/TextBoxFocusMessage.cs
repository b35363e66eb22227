using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
	/// <summary>
	/// Can be sent to disable shortcut keys set for the bottom menu window.
	/// </summary>
	public class TextBoxFocusMessage
	{
		/// <summary>
		/// Gets or sets a value indicating whether a text box has the focus.
		/// </summary>
		public bool Focussed { get; set; }
	}
}
