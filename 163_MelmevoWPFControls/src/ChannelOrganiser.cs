/*
 * Declares contracts only, with no behaviour. The base item contract carries search texts and two
 * levels of grouping, a master group and a group, each with a sort order and a caption. The
 * expression-builder channel item and the drop-down item both extend that base.
 * IExpressionBuilderChannelItem2 and IMapPoint inherit nothing, and IMapObject builds on
 * INotifyPropertyChanged instead.
 */
using System.Collections.Generic;

namespace Melmevo.WPF.Controls
{
    public interface IChannelOrganiserItem
    {
        List<string> SearchTexts { get; }
        int GroupSortOrder { get; }
        string GroupCaption { get; }

        int MasterGroupSortOrder { get; }
        string MasterGroupCaption { get; }
    }

    /// <summary>
    /// Used for the ExpressionBuilder and the Channel Organiser, should take the three possible
    /// channel types: Standard, Additional and Expression channels.
    /// </summary>
    public interface IExpressionBuilderChannelItem : IChannelOrganiserItem
    {
        string ExpressionBuilderChannelKey { get; }
        string Units { get; }
        string CaptionWithoutUnits { get; }
        bool IsStandardChannel { get; }
        /// <summary>
        /// Nullable, so an implementer may report that the channel has no group id.
        /// </summary>
        int? GroupId { get; }
    }

    public interface IExpressionBuilderChannelItem2
    {
        string ActualUnit { get; }
    }

    public interface IChannelDropDownItem : IChannelOrganiserItem
    {
        string Description { get; }
    }

    /// <summary>
    /// Through INotifyPropertyChanged, implementers can raise PropertyChanged when settable members
    /// such as Caption or Selected change.
    /// </summary>
    public interface IMapObject : System.ComponentModel.INotifyPropertyChanged
    {
        System.Guid Id { get; }
        System.Guid ExternalID { get; }
        string Caption { get; set; }
        bool Selected { get; set; }
        bool Selectable { get; set; }
        bool EditingDescription { get; set; }
        System.Windows.Point LabelPointOnCanvas { get; set; }
        System.Windows.Point LabelPointOnCanvasWithoutOffset { get; set; }
        bool Movable { get; set; }
    }

    public interface IMapPoint
    {
        /// <summary>
        /// Location and HeadingInDegree are nullable, so a point may lack either one.
        /// </summary>
        System.Nullable<Melmevo.Geodetics.LocalTangentPlane> Location { get; }
        Melmevo.Geodetics.Geodetic Reference { get; }
        System.Nullable<double> HeadingInDegree { get; }

        System.Windows.Media.Brush Colour { get; set; }

        string Description { get; }

        InterpolatableTime OccuredAt { get; set; }
    }
}
