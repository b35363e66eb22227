/*
 * A StackPanel subclass that adds nothing beyond a parameterless constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase
{
	public class LayoutToolBox : StackPanel
	{
		public LayoutToolBox()
		{
		}
	}
}
