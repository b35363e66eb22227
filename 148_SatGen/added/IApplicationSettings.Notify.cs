using System.ComponentModel;

namespace Melmevo.SatGen;

/// <summary>
/// Editors follow setting changes through the settings interface (RealTimeEditorBase); AppSettings raises them.
/// </summary>
public partial interface IApplicationSettings : INotifyPropertyChanged
{
}
