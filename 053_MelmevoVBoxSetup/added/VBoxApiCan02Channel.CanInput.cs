using System;
using Melmevo.DataSource;
using Melmevo.WPF.Controls.CAN;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A CAN input channel as a CAN signal, with what the CAN input set-up (098's CAN input view
    /// model) keeps of the signal it was chosen from: its source, its path there, its frame (group),
    /// multiplexor and range. These are held with the channel while it is set up; the unit's channel
    /// record (the 10 bytes above) carries the frame layout only.
    /// </summary>
    public partial class VBoxApiCan02Channel : ICanSignal
    {
        private MultiplexorType multiplexorType;
        private bool isEncrypted;

        public string[] SignalPath { get; set; } = Array.Empty<string>();

        public CanSourceTypes Source { get; set; }

        public string Group { get; set; } = string.Empty;

        public uint Multiplexor { get; set; }

        public double? Maximum { get; set; }

        public double? Minimum { get; set; }

        int ICanSignal.Identifier
        {
            get => (int)this.Identifier;
            set => this.Identifier = (uint)value;
        }

        MultiplexorType ICanSignal.MultiplexorType
        {
            get => this.multiplexorType;
            set => this.multiplexorType = value;
        }

        bool ICanSignal.IsEncrypted
        {
            get => this.isEncrypted;
            set => this.isEncrypted = value;
        }
    }
}
