using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Annotates a MEF plugin that provides a view for the <see cref="PluginViewDockPanel"/>.
    /// Must be set on all <see cref="UserControl"/>'s which are plugin views
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PluginViewAttribute : ExportAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PluginViewAttribute"/> class.
        /// </summary>
        public PluginViewAttribute() : base(typeof(UserControl))
        {
        }

        /// <summary>
        /// Gets or sets the product identifier for this plugin view
        /// </summary>
        public string ProductIdentifier { get; set; }
    }

    /// <summary>
    /// Specifies Plugin Group Ids
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class PluginGroupAttribute : Attribute
    {
        /// <summary>
        /// The string which identifies this group id
        /// </summary>
        private string groupid;

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginGroupAttribute"/> class.
        /// </summary>
        /// <param name="groupID">The group id.</param>
        public PluginGroupAttribute(string groupID)
        {
            // Stored as given; no check is made for null or for duplicate ids across fields.
            this.groupid = groupID;
        }

        /// <summary>
        /// Gets the group id
        /// </summary>
        public string GroupID
        {
            get { return groupid; }
        }
    }
}
