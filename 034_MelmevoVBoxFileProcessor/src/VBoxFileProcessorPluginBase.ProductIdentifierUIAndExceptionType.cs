/*
 * Declares a read-only identity contract for plugins, grouping both members under the Identity
 * category, and an enum that classifies plugin failures by cause, from missing attributes or views
 * to null view and model instances.
 */
using GalaSoft.MvvmLight.Command;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Libraries.Adas;
using Melmevo.Licensing;
using Melmevo.Utilities;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using Microsoft.Win32;
using Melmevo.WPF.Controls;

namespace Melmevo.VBoxFileProcessor
{
    /// <summary>
    /// UI interface for getting the Product Name associate with each plugin
    /// </summary>
    public interface IProductIdentifierUI
    {
        [Category("Identity")]
        [Description("ProductIdentifier")]
        string ProductIdentifier { get; }
        [Category("Identity")]
        [Description("ProductName")]
        string ProductName { get; }
    }

    /// <summary>
    /// Every member has an explicit number, so reordering members leaves existing integer values
    /// unchanged.
    /// </summary>
    public enum VBoxFileProcessorPluginExceptionType
    {
        /// <summary>
        /// Zero is the default for an unassigned field of this enum, so an unset type reads as
        /// Unknown.
        /// </summary>
        Unknown = 0,
        PluginAttributeNotImplemented = 1,
        ViewNotDefined = 2,
        ViewModelNotDefined = 3,
        MultipleViewsDetected = 4,
        MultipleViewModelsDetected = 5,
        UnableToLocateView = 6,
        RequiredDataNotDefined = 7,
        IncomingDataNotDefined = 8,
        NullViewException = 9,
        NullModelException = 10
    }
}
