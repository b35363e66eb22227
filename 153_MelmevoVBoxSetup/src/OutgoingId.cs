/*
 * Exposes the request and response identifiers of one CAN slot for binding, writing each change
 * straight into the shared Model's slot at Index. The range check runs later, from the dispatcher
 * queue, where an out-of-range value is clamped and written again.
 */
using System;
using System.Windows.Threading;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    public class OutgoingId : BasePropertyChanged
    {
        private uint response;
        private uint request;
        private Model model;
        private readonly int Index;

        internal OutgoingId(uint request, uint response, Model model, int index)
        {
            Index = index;
            this.request = request;
            this.response = response;
            this.model = model;
        }

        public uint Response
        {
            get
            {
                return response;
            }
            set
            {
                response = value;
                RaisePropertyChanged("Response");
                // The limit is read when the queued check runs: 2047 is the largest 11-bit
                // identifier, 0x1FFFFFFF the largest 29-bit one. Clamping calls this setter again,
                // which writes the clamped value to the slot and queues one more check that
                // passes.
                CheckValueValid checkValueValid = delegate()
                    {
                        uint MaxLimit = (model.eeprom.CanSettings.extendedIdents == 0) ? (uint)2047 : 0x1FFFFFFF;
                        if (this.Response > MaxLimit)
                        {
                            this.Response = MaxLimit;
                            this.RaisePropertyChanged("ResponseIdHex");
                        }
                    };

                model.eeprom.CANSlotConfiguration[Index].ResponseIdentifier = response;
                // Queuing lets the binding that set the value finish first; entering FFF with
                // standard identifiers stores 4095, then the check resets it to 2047.
                Dispatcher.CurrentDispatcher.BeginInvoke(checkValueValid);
            }
        }

        public uint Request
        {
            get
            {
                return request;
            }
            set
            {
                request = value;
                RaisePropertyChanged("Request");
                CheckValueValid checkValueValid = delegate()
                    {
                        uint MaxLimit = (model.eeprom.CanSettings.extendedIdents == 0) ? (uint)2047 : 0x1FFFFFFF;
                        if (this.Request > MaxLimit)
                        {
                            this.Request = MaxLimit;
                            this.RaisePropertyChanged("RequestIdHex");
                        }
                    };

                model.eeprom.CANSlotConfiguration[Index].RequestIdentifier = request;
                Dispatcher.CurrentDispatcher.BeginInvoke(checkValueValid);
            }
        }

        public string RequestIdHex
        {
            get
            {
                // Width 1 means no padding and no 0x prefix, so 2047 shows as 7FF; the setter
                // accepts text with or without the prefix.
                return HexValue.IntToHex(Request, 1, false);
            }
            set
            {
                Request = HexValue.HexToInt(value);
            }
        }

        public string ResponseIdHex
        {
            get
            {
                return HexValue.IntToHex(Response, 1, false);
            }
            set
            {
                Response = HexValue.HexToInt(value);
            }
        }

        private delegate void CheckValueValid();
    }
}
