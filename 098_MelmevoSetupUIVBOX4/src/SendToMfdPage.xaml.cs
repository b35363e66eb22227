/*
 * Code-behind for the send-to-MFD page, plus three converters over a Collection<IVBoxApiModule>. A
 * module counts as external and present when it is found and its VbbId reports an external module.
 * AutomaticSendToMfdModulesConverter also requires at least one channel sent over CAN. The
 * converters give the automatic module text, which always starts with GNSS; the comma-separated
 * names of the present external modules; and a bool for whether any are present.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using QuaneniaSoftware.Windows.Controls;
using Melmevo.FileRoutines;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4;

/// <summary>
/// Interaction logic for SendToMfdPage.xaml
/// </summary>
public partial class SendToMfdPage : UserControl
{
	public SendToMfdPage()
	{
		InitializeComponent();
	}
}

internal class AutomaticSendToMfdModulesConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
	    string result = "GNSS";
	    // Example: with external modules A and B found and only A sending a channel over CAN, the
	    // result is "GNSS + " followed by A's description. With no such module, the result is just
	    // "GNSS".
	    if (value is Collection<IVBoxApiModule> modules && modules.Any(module => IsExternalModuleSentOverCan(module)))
	    {
			result += " + " + string.Join(", ", modules.Where(module => IsExternalModuleSentOverCan(module)).Select(module => module.VbbId.GetDescription(module.UnitType)));
	    }
		return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

	internal static bool IsExternalModuleSentOverCan(IVBoxApiModule module) => !module.NotFound && module.VbbId.IsExternalModule() && module.Channels.Any(c => c.IsBeingSentOverCan);
}

internal class ExternalModulesSendToMfdTextConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		string result = "";
		// A value that is not a module collection, or one with no present external module, gives
		// an empty string.
		if (value is Collection<IVBoxApiModule> modules && ExternalModulesPresentConverter.AreExternalModulesPresent(modules))
		{
			result = string.Join(", ", modules.Where(m => ExternalModulesPresentConverter.IsExternalModuleAndPresent(m)).Select(m => m.VbbId.GetDescription(m.UnitType))) ?? "";
		}
		return result;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotImplementedException();
	}
}

[ValueConversion(typeof(Collection<IVBoxApiModule>), typeof(bool))]
internal class ExternalModulesPresentConverter : IValueConverter
{
	internal static bool IsExternalModuleAndPresent(IVBoxApiModule module) => !module.NotFound && module.VbbId.IsExternalModule();

	internal static bool AreExternalModulesPresent(Collection<IVBoxApiModule> modules) => modules.Any(m => IsExternalModuleAndPresent(m));

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// Returns false, never null, for a null or differently typed value.
		return value is Collection<IVBoxApiModule> modules && AreExternalModulesPresent(modules);
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotImplementedException();
	}
}
