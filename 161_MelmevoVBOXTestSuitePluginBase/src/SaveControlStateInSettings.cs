/*
 * Attached ID property that, when set on an AnimatedExpander, keeps the expander's open or closed
 * state in step with a SettingsBase data context, keyed by that ID. Setting the ID restores any
 * saved state at once and again whenever the data context changes, and each expand or collapse
 * writes the new state back.
 */
using System.Windows;
using System.Windows.Controls;
using QuaneniaSoftware.Windows.Controls;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.PluginBase
{
	public class SaveControlStateInSettings
	{
		public static readonly DependencyProperty IDProperty =
			DependencyProperty.RegisterAttached("ID", typeof(string), typeof(SaveControlStateInSettings),
				new FrameworkPropertyMetadata(null, IDChanged));

		/// <summary>
		/// Only AnimatedExpander elements are wired up; an ID set on any other element type is
		/// ignored here.
		/// </summary>
		private static object? IDChanged(DependencyObject d, object? id)
		{
			if (d is AnimatedExpander expander)
			{
				HandleExpanderControlState(expander, (string)id!);
			}

			return null;
		}

		private static void HandleExpanderControlState(AnimatedExpander expander, string id)
		{
			SetExpandedState();
			// The local handlers capture this expander and id, so each expander reads and writes
			// only its own entry.
			expander.DataContextChanged += Dummy_DataContextChanged;
			expander.Expanded += Dummy_Expanded;
			expander.Collapsed += Dummy_Collapsed;

			void Dummy_DataContextChanged(object o, DependencyPropertyChangedEventArgs e)
			{
				SetExpandedState();
			}

			void Dummy_Expanded(object o, RoutedEventArgs e)
			{
				(expander.DataContext as SettingsBase)?.SetExpandedState(id, true);
			}

			void Dummy_Collapsed(object o, RoutedEventArgs e)
			{
				(expander.DataContext as SettingsBase)?.SetExpandedState(id, false);
			}

			// A null result means the data context is not a SettingsBase or holds no state for
			// this id; the expander is then left as it is.
			void SetExpandedState()
			{
				bool? state = (expander.DataContext as SettingsBase)?.GetExpandedState(id);
				if (state != null)
				{
					expander.IsExpanded = state.Value;
				}
			}
		}

		public static void SetID(UIElement element, string? value)
		{
			element.SetValue(IDProperty, value);
		}

		public static string? GetID(UIElement element)
		{
			return (string?)element.GetValue(IDProperty);
		}
	}
}
