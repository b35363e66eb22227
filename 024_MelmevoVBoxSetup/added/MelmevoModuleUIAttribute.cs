using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Exports a unit's view (a Control) for the unit type codes given.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class MelmevoModuleUIAttribute : ExportAttribute, IMelmevoModuleUIAttribute
    {
        public MelmevoModuleUIAttribute() : base(typeof(Control))
        {
        }

        public short[] UnitType { get; set; } = new short[0];
    }
}
