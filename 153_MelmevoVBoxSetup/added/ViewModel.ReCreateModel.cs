namespace Melmevo.VBox.Setup
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This module was written for the module base before it had ReCreateModel; the base's RcfFile
    /// hands a settings file's module section to it. As in the other modules, the model is made
    /// anew from the bytes and the stored copy of the original EEPROM stays as it is.
    /// </summary>
    public partial class ViewModel
    {
        public override void ReCreateModel(IEnumerable<byte> data)
        {
            _model = new Model(data.ToArray());
        }
    }
}
