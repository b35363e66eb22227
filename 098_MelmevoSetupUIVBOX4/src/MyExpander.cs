/*
 * Extends AnimatedExpander with a CanCollapse dependency property, true by default, so that styles
 * and bindings can set and read it on each expander.
 */
using System.Windows;
using QuaneniaSoftware.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
	public class MyExpander : AnimatedExpander
	{
		public static readonly DependencyProperty CanCollapseProperty =
			DependencyProperty.Register("CanCollapse", typeof(bool), typeof(MyExpander), new PropertyMetadata(true));

		public bool CanCollapse
		{
			get { return (bool)GetValue(CanCollapseProperty); }
			set { SetValue(CanCollapseProperty, value); }
		}
	}
}
