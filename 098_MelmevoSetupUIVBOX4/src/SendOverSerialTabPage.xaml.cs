/*
 * Code-behind for the send-over-serial tab page, holding static state shared by every instance:
 * the selected expander's record id, index and offset, and a message listing GNSS channels that
 * are always sent over serial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Melmevo.Core;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.SetupUI.VBOX4.Properties;
using Melmevo.Utilities;
using Melmevo.VBox.Setup;
using MelmevoClip = Melmevo.Utilities.Extensions;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for SendOverSerialTabPage.xaml
    /// </summary>
    public partial class SendOverSerialTabPage : UserControl
    {
        internal static (RecordId Id, int Index, ushort Offset) SelectedExpander { get; set; } = (default(RecordId), 0, 0);
        /// <summary>
        /// Built once when the type initialises, from whatever View.VBox holds then; a null channel
        /// list leaves only the heading, since null concatenates as empty.
        /// </summary>
        public static string GnssChannelsAlwaysSentOverSerial { get; private set; } = "The following GNSS channels are always sent over serial : " + Environment.NewLine + GetAlwaysSentGnssChannelNames();
        public SendOverSerialTabPage()
        {
            this.InitializeComponent();
        }
        internal static string GetAlwaysSentGnssChannelNames()
        {
            var channelList = new List<string>();

            if (View.VBox is IVBoxApi vbApi)
            {
                // A null module list makes the lifted comparison false, so nothing is added.
                if (vbApi.Modules?.Count > 0 && vbApi.Modules.Any(m => m.VbbId == RecordId.GpsModule))
                {
                    var gnss = vbApi.Modules.First(m => m.VbbId == RecordId.GpsModule);

                    foreach (var c in gnss.Channels.Where(c => VBoxApiChannelBase.AlwaysSendOverSerial(gnss.VbbId, c.Index)))
                    {
                        channelList.Add(c.Name.FirstLetterToUpperCase());
                    }
                }
            }
            // Example: channels "a" and "b" give "A, B."; with none the result is null.
            return channelList.Count > 0 ? string.Join(", ", channelList) + "." : null;
        }
    }
}
