using System;
using System.ComponentModel.Composition;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Exports a unit's view model as an <see cref="IMelmevoModule"/> for the unit type codes given.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class MelmevoModuleAttribute : ExportAttribute, IMelmevoModuleAttribute
    {
        public MelmevoModuleAttribute() : base(typeof(IMelmevoModule))
        {
        }

        public short[] UnitType { get; set; } = new short[0];
    }
}
