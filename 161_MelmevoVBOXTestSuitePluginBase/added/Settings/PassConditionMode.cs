using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// When a pass condition is checked: at any time in the run, or when the run crosses a gate
    /// (GateKey); a mode may belong to a validation region of the test.
    /// </summary>
    [DataContract]
    public class PassConditionMode
    {
        public PassConditionMode(string caption, string gateKey = null, string validationRegionKey = null)
        {
            Caption = caption;
            GateKey = gateKey;
            ValidationRegionKey = validationRegionKey;
        }

        [DataMember]
        public string Caption { get; private set; }

        [DataMember]
        public string GateKey { get; private set; }

        [DataMember]
        public string ValidationRegionKey { get; private set; }

        public bool AtGate => !string.IsNullOrEmpty(GateKey);

        public bool Anytime => !AtGate;

        public override string ToString()
        {
            return Caption;
        }
    }
}
