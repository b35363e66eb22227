/*
 * Wraps individual parts of the display EEPROM for binding: screen slots (DisplayScreen with four
 * DisplayParameter children, plus the target slot), lap timing, acceleration and deceleration
 * tests, preset tests and target settings. Each wrapper holds a standard or an API model, prefers
 * the standard one when it is non-null, and reads most values straight from the model on each get.
 * Child wrappers are built on first read, and their changes are re-raised under the parent's
 * property name. IsModified compares values with baselines captured on a first set or by
 * ResetOnSave.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

namespace Melmevo.VBox.Setup
{
    public partial class MultiFunctionDisplay
    {
        #region DisplayScreen Class

        /// <summary>
        /// A wrapper for the display screen data
        /// </summary>
        public class DisplayScreen : BasePropertyChanged
        {
            #region Private attributes

            /// <summary>
            /// Passed on to each slot. It is false for the lap timing screen, whose slots have no
            /// CAN flag in the model.
            /// </summary>
            readonly bool SupportsCan;
            DisplayParameter topLeft;
            DisplayParameter topRight;
            DisplayParameter bottomLeft;
            DisplayParameter bottomRight;

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="DisplayScreen"/> class.
            /// </summary>
            internal DisplayScreen(bool supportsCan, MultiFunctionDisplayModel model, DisplayScreenType screen)
            {
                SupportsCan = supportsCan;
                this._Model = model;
                this.Screen = screen;
            }
            internal DisplayScreen(bool supportsCan, Dsp03ApiModel model, DisplayScreenType screen)
            {
                SupportsCan = supportsCan;
                this.ApiModel = model;
                this.Screen = screen;
            }
            #endregion

            #region Public Properties

            /// <summary>
            /// Gets or sets the top left parameter.
            /// </summary>
            public DisplayParameter TopLeft
            {
                get
                {
                    if (this.topLeft == null)
                    {
                        // Slots are built on first read with this screen's type and a fixed
                        // position, and together these select the EEPROM field the slot reads. The
                        // handler re-raises the change under the slot's name, so DisplayScreen,
                        // and through MfdData the owner, see it.
                        this.topLeft = this._Model != null
                            ? new DisplayParameter(this._Model, this.Screen, ScreenPosition.TopLeft, SupportsCan)
                            : new DisplayParameter(this.ApiModel, this.Screen, ScreenPosition.TopLeft, SupportsCan);
                        this.topLeft.PropertyChanged += (s, e) => { this.RaisePropertyChanged("TopLeft"); };
                    }

                    return this.topLeft;
                }

                // A slot assigned here gets no handler from this class, so its changes are not
                // re-raised; the same applies to the other three slots.
                set
                {
                    this.topLeft = value;
                    this.RaisePropertyChanged("TopLeft");
                }
            }

            /// <summary>
            /// Gets or sets the top right parameter.
            /// </summary>
            public DisplayParameter TopRight
            {
                get
                {
                    if (this.topRight == null)
                    {
                        this.topRight = this._Model != null
                            ? new DisplayParameter(this._Model, this.Screen, ScreenPosition.TopRight, SupportsCan)
                            : new DisplayParameter(this.ApiModel, this.Screen, ScreenPosition.TopRight, SupportsCan);
                        this.topRight.PropertyChanged += (s, e) => { this.RaisePropertyChanged("TopRight"); };
                    }

                    return this.topRight;
                }

                set
                {
                    this.topRight = value;
                    this.RaisePropertyChanged("TopRight");
                }
            }

            /// <summary>
            /// Gets or sets the bottom left parameter.
            /// </summary>
            public DisplayParameter BottomLeft
            {
                get
                {
                    if (this.bottomLeft == null)
                    {
                        this.bottomLeft = this._Model != null
                            ? new DisplayParameter(this._Model, this.Screen, ScreenPosition.BottomLeft, SupportsCan)
                            : new DisplayParameter(this.ApiModel, this.Screen, ScreenPosition.BottomLeft, SupportsCan);
                        this.bottomLeft.PropertyChanged += (s, e) => { this.RaisePropertyChanged("BottomLeft"); };
                    }

                    return this.bottomLeft;
                }

                set
                {
                    this.bottomLeft = value;
                    this.RaisePropertyChanged("BottomLeft");
                }
            }

            /// <summary>
            /// Gets or sets the bottom right parameter.
            /// </summary>
            public DisplayParameter BottomRight
            {
                get
                {
                    if (this.bottomRight == null)
                    {
                        this.bottomRight = this._Model != null
                            ? new DisplayParameter(this._Model, this.Screen, ScreenPosition.BottomRight, SupportsCan)
                            : new DisplayParameter(this.ApiModel, this.Screen, ScreenPosition.BottomRight, SupportsCan);
                        this.bottomRight.PropertyChanged += (s, e) => { this.RaisePropertyChanged("BottomRight"); };
                    }

                    return this.bottomRight;
                }

                set
                {
                    this.bottomRight = value;
                    this.RaisePropertyChanged("BottomRight");
                }
            }

            /// <summary>
            /// Gets the screen parameter indices as an RCF string.
            /// </summary>
            public string RcfParameterIndices => _Model != null 
                ? MfdData.ScreenParameterIndicesAsRcfString(this.Screen, this._Model) 
                : MfdData.ScreenParameterIndicesAsRcfString(this.Screen, ApiModel);

            /// <summary>
            /// Gets a value indicating whether the configuration has been modified.
            /// </summary>
            public bool IsModified
            {
                get
                {
                    // The screen counts as modified when any one of its four slots is.
                    return this.TopLeft.IsModified || this.TopRight.IsModified || this.BottomLeft.IsModified || this.BottomRight.IsModified;
                }
            }

            #endregion
            #region Private Properties

            MultiFunctionDisplayModel _Model { get; set; }
            Dsp03ApiModel ApiModel { get; set; }

            DisplayScreenType Screen { get; set; }

            #endregion

            #region Public Methods

            /// <summary>
            /// Does a save operation
            /// </summary>
            public void ResetOnSave()
            {
                // Resets the baselines of all four slots, building any slot that has not been read
                // yet.
                this.TopLeft.ResetOnSave();
                this.TopRight.ResetOnSave();
                this.BottomLeft.ResetOnSave();
                this.BottomRight.ResetOnSave();
            }

            internal void SetModel(MultiFunctionDisplayModel model)
            {
                // Replaces the model this screen formats from in RcfParameterIndices. Slots
                // already built keep the model they were created with.
                this._Model = model;
            }

            internal void SetModel(Dsp03ApiModel model)
            {
                this.ApiModel = model;
            }

            #endregion // Public Methods
        }

        #endregion // DisplayScreen Class

        #region DisplayParameter Class

        /// <summary>
        /// A wrapper for a display parameter
        /// </summary>
        public class DisplayParameter : BasePropertyChanged
        {
            #region Private attributes

            readonly bool SupportsCan;

            #endregion 

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="DisplayParameter"/> class.
            /// </summary>
            internal DisplayParameter(MultiFunctionDisplayModel model, DisplayScreenType screen, ScreenPosition position, bool supportsCan)
            {
                this._Model = model;
                SupportsCan = supportsCan;
                this.Initialize(screen, position);
            }
            internal DisplayParameter(Dsp03ApiModel model, DisplayScreenType screen, ScreenPosition position, bool supportsCan)
            {
                this.ApiModel = model;
                SupportsCan = supportsCan;
                this.Initialize(screen, position);
            }
            #endregion

            #region Public Properties

            /// <summary>
            /// Gets a value indicating whether the configuration has been modified.
            /// </summary>
            public bool IsModified
            {
                get
                {
                    // A changed name always counts. The CAN flag counts only on screens that
                    // support CAN, and there OldIsCan must already hold a value for .Value to be
                    // read.
                    return (string.Equals(this.Parameter, this.OldParameter) == false)
                        ? true
                        : SupportsCan ? this.IsCan != this.OldIsCan.Value : false;
                }
            }

            /// <summary>
            /// Gets or sets the parameter.
            /// </summary>
            public string Parameter
            {
                get
                {
                    string result = string.Empty;
                    // The slot's position and screen pick the field. Main screens store an index
                    // plus a CAN flag per slot, the lap timing screen a bare index, and the target
                    // its own entry. Any other combination, such as a top-left slot on the Target
                    // screen, returns an empty string.
                    switch (this.Position)
                    {
                        case ScreenPosition.TopLeft:
                            // Standard indices are resolved by GetParameter(int), and API channel
                            // structs by GetParameter(ChannelInfo_t).
                            if (this.Screen == DisplayScreenType.Main1)
                                result = _Model != null ? GetParameter(this._Model.Eeprom.MainScreen1.TopLeft.Index) : GetParameter(ApiModel.Eeprom.Screen1TL);
                            else if (this.Screen == DisplayScreenType.Main2)
                                result = _Model != null ? GetParameter(this._Model.Eeprom.MainScreen2.TopLeft.Index) : GetParameter(ApiModel.Eeprom.Screen2TL);
                            else if (this.Screen == DisplayScreenType.LapTiming)
                                result = GetParameter(_Model != null ? this._Model.Eeprom.LapTimingScreen.TopLeft : ApiModel.Eeprom.ScreenLapTimingTL);
                            break;
                        case ScreenPosition.TopRight:
                            if (this.Screen == DisplayScreenType.Main1)
                                result = _Model != null ? GetParameter(this._Model.Eeprom.MainScreen1.TopRight.Index) : GetParameter(ApiModel.Eeprom.Screen1TR);
                            else if (this.Screen == DisplayScreenType.Main2)
                                result = _Model != null ? GetParameter(this._Model.Eeprom.MainScreen2.TopRight.Index) : GetParameter(ApiModel.Eeprom.Screen2TR);
                            else if (this.Screen == DisplayScreenType.LapTiming)
                                result = GetParameter(_Model != null ? this._Model.Eeprom.LapTimingScreen.TopRight : ApiModel.Eeprom.ScreenLapTimingTR);
                            break;
                        case ScreenPosition.BottomLeft:
                            if (this.Screen == DisplayScreenType.Main1)
                                result = _Model != null ? GetParameter(this._Model.Eeprom.MainScreen1.BottomLeft.Index) : GetParameter(ApiModel.Eeprom.Screen1BL);
                            else if (this.Screen == DisplayScreenType.Main2)
                                result = _Model != null ? GetParameter(this._Model.Eeprom.MainScreen2.BottomLeft.Index) : GetParameter(ApiModel.Eeprom.Screen2BL);
                            else if (this.Screen == DisplayScreenType.LapTiming)
                                result = GetParameter(_Model != null ? this._Model.Eeprom.LapTimingScreen.BottomLeft : ApiModel.Eeprom.ScreenLapTimingBL);
                            break;
                        case ScreenPosition.BottomRight:
                            if (this.Screen == DisplayScreenType.Main1)
                                result = _Model != null ? GetParameter(this._Model.Eeprom.MainScreen1.BottomRight.Index) : GetParameter(ApiModel.Eeprom.Screen1BR);
                            else if (this.Screen == DisplayScreenType.Main2)
                                result = _Model != null ? GetParameter(this._Model.Eeprom.MainScreen2.BottomRight.Index) : GetParameter(ApiModel.Eeprom.Screen2BR);
                            else if (this.Screen == DisplayScreenType.LapTiming)
                                result = GetParameter(_Model != null ? this._Model.Eeprom.LapTimingScreen.BottomRight : ApiModel.Eeprom.ScreenLapTimingBR);
                            break;
                        case ScreenPosition.Target:
                            // The target slot reads the separate target entry whichever screen it
                            // was built with.
                            result = _Model != null ? GetParameter(this._Model.Eeprom.TargetScreen.Index) : GetParameter(ApiModel.Eeprom.ScreenTarget);
                            break;
                    }

                    return result;
                }

                set
                {
                    // fireEvent starts true. The API setters return whether the name actually
                    // changed, so assigning the same name through the API raises nothing, while
                    // standard assignments always raise.
                    bool fireEvent = true;
                    switch (this.Position)
                    {
                        case ScreenPosition.TopLeft:
                            if (this.Screen == DisplayScreenType.Main1)
                            {
                                // SetParameter maps the name to a combined index and sets IsCan
                                // itself, so the slot's CAN flag follows the name chosen.
                                if (_Model != null)
                                    SetParameter(ref this._Model.Eeprom.MainScreen1.TopLeft.Index, value);
                                else
                                    fireEvent = SetParameterApi(ref ApiModel.Eeprom.Screen1TL, value);
                            }
                            else if (this.Screen == DisplayScreenType.Main2)
                            {
                                if (_Model != null)
                                    SetParameter(ref this._Model.Eeprom.MainScreen2.TopLeft.Index, value);
                                else
                                    fireEvent = SetParameterApi(ref ApiModel.Eeprom.Screen2TL, value);
                            }
                            else if (this.Screen == DisplayScreenType.LapTiming)
                            {
                                // Lap timing slots store a plain index; SetParameter still assigns
                                // IsCan, but without CAN support nothing is written for it.
                                if (_Model != null)
                                    SetParameter(ref this._Model.Eeprom.LapTimingScreen.TopLeft, value);
                                else
                                    fireEvent = SetParameterApi(ref ApiModel.Eeprom.ScreenLapTimingTL, value);
                            }
                            break;
                        case ScreenPosition.TopRight:
                            if (this.Screen == DisplayScreenType.Main1)
                            {
                                if (_Model != null)
                                    SetParameter(ref this._Model.Eeprom.MainScreen1.TopRight.Index, value);
                                else
                                    fireEvent = SetParameterApi(ref ApiModel.Eeprom.Screen1TR, value);
                            }
                            else if (this.Screen == DisplayScreenType.Main2)
                            {
                                if (_Model != null)
                                    SetParameter(ref this._Model.Eeprom.MainScreen2.TopRight.Index, value);
                                else
                                    SetParameterApi(ref ApiModel.Eeprom.Screen2TR, value);
                            }
                            else if (this.Screen == DisplayScreenType.LapTiming)
                            {
                                if (_Model != null)
                                    SetParameter(ref this._Model.Eeprom.LapTimingScreen.TopRight, value);
                                else
                                    fireEvent = SetParameterApi(ref ApiModel.Eeprom.ScreenLapTimingTR, value);
                            }
                            break;
                        case ScreenPosition.BottomLeft:
                            if (this.Screen == DisplayScreenType.Main1)
                            {
                                if (_Model != null)
                                    SetParameter(ref this._Model.Eeprom.MainScreen1.BottomLeft.Index, value);
                                else
                                    fireEvent = SetParameterApi(ref ApiModel.Eeprom.Screen1BL, value);
                            }
                            else if (this.Screen == DisplayScreenType.Main2)
                            {
                                if (_Model != null)
                                    SetParameter(ref this._Model.Eeprom.MainScreen2.BottomLeft.Index, value);
                                else
                                    fireEvent = SetParameterApi(ref ApiModel.Eeprom.Screen2BL, value);
                            }
                            else if (this.Screen == DisplayScreenType.LapTiming)
                            {
                                if (_Model != null)
                                    SetParameter(ref this._Model.Eeprom.LapTimingScreen.BottomLeft, value);
                                else
                                    fireEvent = SetParameterApi(ref ApiModel.Eeprom.ScreenLapTimingBL, value);
                            }
                            break;
                        case ScreenPosition.BottomRight:
                            if (this.Screen == DisplayScreenType.Main1)
                            {
                                if (_Model != null)
                                    SetParameter(ref this._Model.Eeprom.MainScreen1.BottomRight.Index, value);
                                else
                                    fireEvent = SetParameterApi(ref ApiModel.Eeprom.Screen1BR, value);
                            }
                            else if (this.Screen == DisplayScreenType.Main2)
                            {
                                if (_Model != null)
                                    SetParameter(ref this._Model.Eeprom.MainScreen2.BottomRight.Index, value);
                                else
                                    fireEvent = SetParameterApi(ref ApiModel.Eeprom.Screen2BR, value);
                            }
                            else if (this.Screen == DisplayScreenType.LapTiming)
                            {
                                if (_Model != null)
                                    SetParameter(ref this._Model.Eeprom.LapTimingScreen.BottomRight, value);
                                else
                                    fireEvent = SetParameterApi(ref ApiModel.Eeprom.ScreenLapTimingBR, value);
                            }
                            break;
                        case ScreenPosition.Target:
                            if (_Model != null)
                                SetParameter(ref this._Model.Eeprom.TargetScreen.Index, value);
                            else
                                fireEvent = SetParameterApi(ref ApiModel.Eeprom.ScreenTarget, value);
                            break;
                    }

                    // Undo command works off the first set made
                    if (string.IsNullOrEmpty(this.OldParameter))
                    {
                        // Because the test is for null or empty, a slot whose first assigned name
                        // is empty takes its baseline from a later assignment.
                        this.OldParameter = value;
                    }

                    if (fireEvent)
                        this.RaisePropertyChanged("Parameter");
                }
            }

            /// <summary>
            /// Gets or sets a value indicating whether it is a Can Channel or not.
            /// </summary>
            public bool IsCan
            {
                get
                {
                    bool result = false;

                    // Screens without CAN support read false here. For the standard model the
                    // stored flag byte is tested for non-zero; for the API model a slot is CAN
                    // when its channel's ModuleId is non-zero. Lap timing positions have no case
                    // and read false.
                    if (SupportsCan == true)
                    {
                        switch (this.Position)
                        {
                            case ScreenPosition.TopLeft:
                                if (this.Screen == DisplayScreenType.Main1)
                                    result = _Model != null ? (this._Model.Eeprom.MainScreen1.TopLeft.IsCan != 0) : ApiModel.Eeprom.Screen1TL.ModuleId != 0;
                                else if (this.Screen == DisplayScreenType.Main2)
                                    result = _Model != null ? (this._Model.Eeprom.MainScreen2.TopLeft.IsCan != 0) : ApiModel.Eeprom.Screen2TL.ModuleId != 0;
                                break;
                            case ScreenPosition.TopRight:
                                if (this.Screen == DisplayScreenType.Main1)
                                    result = _Model != null ? (this._Model.Eeprom.MainScreen1.TopRight.IsCan != 0) : ApiModel.Eeprom.Screen1TR.ModuleId != 0;
                                else if (this.Screen == DisplayScreenType.Main2)
                                    result = _Model != null ? (this._Model.Eeprom.MainScreen2.TopRight.IsCan != 0) : ApiModel.Eeprom.Screen2TR.ModuleId != 0;
                                break;
                            case ScreenPosition.BottomLeft:
                                if (this.Screen == DisplayScreenType.Main1)
                                    result = _Model != null ? (this._Model.Eeprom.MainScreen1.BottomLeft.IsCan != 0) : ApiModel.Eeprom.Screen1BL.ModuleId != 0;
                                else if (this.Screen == DisplayScreenType.Main2)
                                    result = _Model != null ? (this._Model.Eeprom.MainScreen2.BottomLeft.IsCan != 0) : ApiModel.Eeprom.Screen2BL.ModuleId != 0;
                                break;
                            case ScreenPosition.BottomRight:
                                if (this.Screen == DisplayScreenType.Main1)
                                    result = _Model != null ? (this._Model.Eeprom.MainScreen1.BottomRight.IsCan != 0) : ApiModel.Eeprom.Screen1BR.ModuleId != 0;
                                else if (this.Screen == DisplayScreenType.Main2)
                                    result = _Model != null ? (this._Model.Eeprom.MainScreen2.BottomRight.IsCan != 0) : ApiModel.Eeprom.Screen2BR.ModuleId != 0;
                                break;
                            case ScreenPosition.Target:
                                result = _Model != null ? (this._Model.Eeprom.TargetScreen.IsCan != 0) : ApiModel.Eeprom.ScreenTarget.ModuleId != 0;
                                break;
                        }
                    }

                    return result;
                }

                set
                {
                    // Writes 255 for true and 0 for false into the slot's flag byte. On screens
                    // without CAN support nothing is written and no baseline is captured, but the
                    // notification is still raised.
                    if (SupportsCan == true)
                    {
                        if (_Model == null)
                            throw new System.NotImplementedException();
                        switch (this.Position)
                        {
                            case ScreenPosition.TopLeft:
                                if (this.Screen == DisplayScreenType.Main1)
                                    this._Model.Eeprom.MainScreen1.TopLeft.IsCan = (value ? (byte)255 : (byte)0);
                                else if (this.Screen == DisplayScreenType.Main2)
                                    this._Model.Eeprom.MainScreen2.TopLeft.IsCan = (value ? (byte)255 : (byte)0);
                                break;
                            case ScreenPosition.TopRight:
                                if (this.Screen == DisplayScreenType.Main1)
                                    this._Model.Eeprom.MainScreen1.TopRight.IsCan = (value ? (byte)255 : (byte)0);
                                else if (this.Screen == DisplayScreenType.Main2)
                                    this._Model.Eeprom.MainScreen2.TopRight.IsCan = (value ? (byte)255 : (byte)0);
                                break;
                            case ScreenPosition.BottomLeft:
                                if (this.Screen == DisplayScreenType.Main1)
                                    this._Model.Eeprom.MainScreen1.BottomLeft.IsCan = (value ? (byte)255 : (byte)0);
                                else if (this.Screen == DisplayScreenType.Main2)
                                    this._Model.Eeprom.MainScreen2.BottomLeft.IsCan = (value ? (byte)255 : (byte)0);
                                break;
                            case ScreenPosition.BottomRight:
                                if (this.Screen == DisplayScreenType.Main1)
                                    this._Model.Eeprom.MainScreen1.BottomRight.IsCan = (value ? (byte)255 : (byte)0);
                                else if (this.Screen == DisplayScreenType.Main2)
                                    this._Model.Eeprom.MainScreen2.BottomRight.IsCan = (value ? (byte)255 : (byte)0);
                                break;
                            case ScreenPosition.Target:
                                this._Model.Eeprom.TargetScreen.IsCan = (value ? (byte)255 : (byte)0);
                                break;
                        }

                        // Undo command works off the first set made
                        if (this.OldIsCan.HasValue == false)
                        {
                            this.OldIsCan = value;
                        }
                    }

                    this.RaisePropertyChanged("IsCan");
                }
            }

            #endregion
            #region Private Properties

            /// <summary>
            /// The parameter on load or save
            /// </summary>
            private string OldParameter { get; set; }

            /// <summary>
            /// Whether the parameter was on initiallly was a can channel
            /// </summary>
            public bool? OldIsCan { get; private set; }

            MultiFunctionDisplayModel _Model { get; set; }

            Dsp03ApiModel ApiModel { get; set; }

            DisplayScreenType Screen { get; set; }

            ScreenPosition Position { get; set; }
            #endregion

            #region Public Methods

            public void ResetOnSave()
            {
                // Captures the current name and CAN flag as the slot's reference after a save.
                this.OldParameter = this.Parameter;
                this.OldIsCan = this.IsCan;
            }

            #endregion // Public Methods

            #region Private Helpers

            /// <summary>
            /// Gets the parameter name from the Can channels.
            /// </summary>
            /// <param name="index">The index of the parameter in the parameter list from all the parameters from the CAN channels.</param>
            /// <returns>The parameter name.</returns>
            private string GetCanParameter(int index)
            {
                // Uses the same combined index as SetParameter. Indices below the first array's
                // length name an entry there, the next ones continue into the second array (with
                // 16 entries in the first array, index 18 is entry 2 of the second), and anything
                // beyond both gives an empty string.
                string result = string.Empty;

                if (index < this._Model.Eeprom.CanChannels.Length)
                {
                    result = this._Model.Eeprom.CanChannels[index].Name.Data;
                }
                else if ((index - this._Model.Eeprom.CanChannels.Length) < this._Model.Eeprom.CanChannels2.Length)
                {
                    result = this._Model.Eeprom.CanChannels2[index - this._Model.Eeprom.CanChannels.Length].Name.Data;
                }

                return result;
            }

            /// <summary>
            /// Gets the parameter name from a the standard parameters.
            /// </summary>
            /// <param name="index">The index of the parameter in the parameter list from all the standard parameters.</param>
            /// <returns>The parameter name.</returns>
            private string GetStandardParameter(int index)
            {
                // Indices at or past the end of the name list give an empty name instead of
                // throwing.
                if (index >= this._Model.Parameters.Count)
                {
                    return string.Empty;
                }

                return this._Model.Parameters[index];
            }

            string GetStandardApiParameter(int index)
            {
                if (index >= this.ApiModel.Parameters.Count)
                {
                    return string.Empty;
                }

                return this.ApiModel.Parameters[index];
            }

            private string GetParameter(int index)
            {
                string result = string.Empty;

                // For the standard model, a CAN slot reads a CAN name only when the index is below
                // the number of channels in use; otherwise the standard list is used. The API
                // model reads CanParameters directly for CAN slots.
                if (_Model != null)
                {
                    if (this.IsCan == true && index < this._Model.Eeprom.CanChannelsInUse)
                    {
                        result = this.GetCanParameter(index);
                    }
                    else
                    {
                        result = this.GetStandardParameter(index);
                    }
                }
                else
                {
                    if (this.IsCan)
                    {
                        result = this.ApiModel.CanParameters[index];
                    }
                    else
                    {
                        result = this.GetStandardApiParameter(index);
                    }
                }

                return result;
            }

            /// <summary>
            /// Used to get a parameter from a channel_t struct
            /// </summary>
            /// <param name="channel">The API Channel_T struct to get the parameter from</param>
            /// <returns>The string representing the parameter</returns>
            private string GetParameter(ChannelInfo_t channel)
            {
                // A ModuleId of 0 marks a channel from the parameter list itself, looked up by
                // index. Any other ModuleId names the module whose channel list VBoxApi returns,
                // and Item1 of the indexed entry is the name.
                if (channel.ModuleId == 0)
                {
                    return GetParameter(channel.Index);
                }
                else
                {
                    return ApiModel.VBoxApi.ApiModuleChannels(channel.ModuleId)[channel.Index].Item1;
                }
            }

            void Initialize(DisplayScreenType screen, ScreenPosition position)
            {
                this.Screen = screen;
                this.Position = position;

            }

            /// <summary>
            /// Used to set a parameter to a channel info struct
            /// </summary>
            /// <param name="channel">The Channel_t struct to set with the data from the given string</param>
            /// <param name="value">The string to use to create the Channel_t struct</param>
            private bool SetParameterApi(ref ChannelInfo_t channel, string value)
            {
                // The change test reads the old name before the struct is rewritten. A name found
                // in the standard list becomes ModuleId 0 plus its position, so the name at
                // position 5 gives (0, 5). Any other name is resolved by GetCanChannelInfo_t.
                bool newData = (String.Equals(GetParameter(channel), value) == false);
                int index = ApiModel.Parameters.IndexOf(value);
                if (index != -1)
                {
                    channel.ModuleId = 0;
                    channel.Index = (byte)index;
                    return newData;
                }

                ChannelInfo_t temp = ApiModel.GetCanChannelInfo_t(value);
                channel.ModuleId = temp.ModuleId;
                channel.Index = temp.Index;
                return newData;
            }

            private bool SetParameterApi(ref byte index, string value)
            {
                // Used for lap timing slots. IndexOf gives -1 for an unknown name, which the byte
                // cast stores as 255.
                bool newData = (String.Equals(GetParameter(index), value) == false);

                index = (byte)ApiModel.Parameters.IndexOf(value);
                return newData;
            }

            /// <summary>
            /// Sets the parameter.
            /// </summary>
            /// <param name="index">Where to store the index of the parameter.</param>
            /// <param name="value">The parameter to use.</param>
            private void SetParameter(ref byte index, string value)
            {
                if (_Model == null)
                    throw new System.NotImplementedException();

                // The first CAN array is searched before the second, so a name present in both is
                // treated as a first-array channel.
                bool found = false;
                bool isCan2 = false;

                foreach (MultiFunctionDisplayModel.CanChannelDefinition item in this._Model.Eeprom.CanChannels
                                                             .Where(i => string.Equals(i.Name.Data, value)))
                {
                    found = true;
                    break;
                }

                if (found == false)
                {
                    foreach (MultiFunctionDisplayModel.CanChannelDefinition item in this._Model.Eeprom.CanChannels2
                                                                  .Where(i => string.Equals(i.Name.Data, value)))
                    {
                        isCan2 = true;
                        break;
                    }
                }

                // Setting IsCan writes the slot's flag byte, on CAN screens, before the index is
                // chosen. The branches below read IsCan back, so which one runs depends on
                // SupportsCan as well as on the search.
                this.IsCan = (found || isCan2);

                if (this.IsCan && found)
                {
                    for (byte i = 0; i < _Model.Eeprom.CanChannels.Length; i++)
                    {
                        if (string.Equals(_Model.Eeprom.CanChannels[i].Name.Data, value))
                        {
                            index = i;
                            return;
                        }
                    }
                }
                else if (isCan2)
                {
                    for (byte i = 0; i < _Model.Eeprom.CanChannels2.Length; i++)
                    {
                        if (string.Equals(_Model.Eeprom.CanChannels2[i].Name.Data, value))
                        {
                            // Second-array entries are stored after the first array. With 16
                            // entries in the first array, entry 2 is stored as 18, which
                            // GetCanParameter maps back.
                            index = (byte)(i + _Model.Eeprom.CanChannels.Length);
                            return;
                        }
                    }
                }
                else
                {
                    // A name in neither list stores index 0, so it reads back as the first
                    // standard parameter.
                    int i = this._Model.Parameters.IndexOf(value);
                    index = (i < 0) ? (byte)0 : (byte)i;
                }
            }

            #endregion // Private Helpers
        }
        #endregion // DisplayParameter Class

        #region LapTimingSettings Class

        /// <summary>
        /// A wrapper for the lap timing data
        /// </summary>
        public class LapTimingSettings : BasePropertyChanged
        {
            #region Constructors

            /// <summary>
            ///	 Initialises a new instance of the <see cref="LapTimingSettings"/> class.
            /// </summary>
            /// <param name="model">The file to parse for the data.</param>
            internal LapTimingSettings(MultiFunctionDisplayModel model)
            {
                this.Model = model;
                this.Initialize();
            }
            internal LapTimingSettings(Dsp03ApiModel model)
            {
                this.ApiModel = model;
                this.Initialize();
            }

            #endregion // Constructors

            #region Properties

            MultiFunctionDisplayModel Model { get; set; }

            Dsp03ApiModel ApiModel { get; set; }

            /// <summary>
            /// Gets or sets the splits
            /// </summary>
            public ObservableCollection<SplitPoint> Splits
            {
                get
                {
                    // A new collection is built from the EEPROM on every read, so adding to or
                    // clearing the returned collection does not change the model. To write, assign
                    // a new collection.
                    var splits = new ObservableCollection<SplitPoint>();

                    for (int i = 0; i < (Model != null ? Model.Eeprom.Splits.Length : ApiModel.Eeprom.Splits.Length); i++)
                    {
                        // A slot whose four coordinates are all zero counts as empty and is
                        // skipped.
                        if (((Model != null ? Model.Eeprom.Splits[i].x1 : ApiModel.Eeprom.Splits[i].X1) == 0)
                            && ((Model != null ? Model.Eeprom.Splits[i].y1 : ApiModel.Eeprom.Splits[i].Y1) == 0)
                            && ((Model != null ? Model.Eeprom.Splits[i].x2 : ApiModel.Eeprom.Splits[i].X2) == 0)
                            && ((Model != null ? Model.Eeprom.Splits[i].y2 : ApiModel.Eeprom.Splits[i].Y2) == 0))
                        {
                            continue;
                        }

                        // Slot 0 is the start/finish point, and slots 1 to 6 become splits named
                        // with their slot number; slot 7 is not returned. x values are negated and
                        // every value is divided by 100000, so a stored x2 of -5012345 gives
                        // 50.12345.
                        if (i == 0)
                            splits.Add(new SplitPoint(
                                SplitType.StartFinish, BaseModulesResources.StartFinish,
                                -1 * (double)(Model != null ? Model.Eeprom.Splits[i].x2 : ApiModel.Eeprom.Splits[i].X2) / 100000,
                                (double)(Model != null ? Model.Eeprom.Splits[i].y2 : ApiModel.Eeprom.Splits[i].Y2) / 100000,
                                -1 * (double)(Model != null ? Model.Eeprom.Splits[i].x1 : ApiModel.Eeprom.Splits[i].X1) / 100000,
                                (double)(Model != null ? Model.Eeprom.Splits[i].y1 : ApiModel.Eeprom.Splits[i].Y1) / 100000));
                        else if (i != 7)
                        {
                            splits.Add(new SplitPoint(SplitType.Split,
                                           string.Format(BaseModulesResources.Split + " {0}", i),
                                           -1 * (double)(Model != null ? Model.Eeprom.Splits[i].x2 : ApiModel.Eeprom.Splits[i].X2) / 100000,
                                           (double)(Model != null ? Model.Eeprom.Splits[i].y2 : ApiModel.Eeprom.Splits[i].Y2) / 100000,
                                           -1 * (double)(Model != null ? Model.Eeprom.Splits[i].x1 : ApiModel.Eeprom.Splits[i].X1) / 100000,
                                           (double)(Model != null ? Model.Eeprom.Splits[i].y1 : ApiModel.Eeprom.Splits[i].Y1) / 100000));
                        }
                    }

                    return splits;
                }

                set
                {
                    // Writes one slot's four coordinates into whichever model is in use.
                    void SetSplit(int index, int x2, int y2, int x1, int y1)
                    {
                        if (Model != null)
                        {
                            this.Model.Eeprom.Splits[index].x2 = x2;
                            this.Model.Eeprom.Splits[index].y2 = y2;
                            this.Model.Eeprom.Splits[index].x1 = x1;
                            this.Model.Eeprom.Splits[index].y1 = y1;
                        }
                        else
                        {
                            ApiModel.Eeprom.Splits[index].X2 = x2;
                            ApiModel.Eeprom.Splits[index].Y2 = y2;
                            ApiModel.Eeprom.Splits[index].X1 = x1;
                            ApiModel.Eeprom.Splits[index].Y1 = y1;
                        }
                    }

                    int count = 1;
                    // Every slot is zeroed first, so slots not written below read as empty
                    // afterwards.
                    for (int i = 0; i < (Model != null ? Model.Eeprom.Splits.Length : ApiModel.Eeprom.Splits.Length); i++)
                    {
                        if (Model != null)
                        {
                            this.Model.Eeprom.Splits[i].x2 = 0;
                            this.Model.Eeprom.Splits[i].y2 = 0;
                            this.Model.Eeprom.Splits[i].x1 = 0;
                            this.Model.Eeprom.Splits[i].y1 = 0;
                        }
                        else
                        {
                            ApiModel.Eeprom.Splits[i].X2 = 0;
                            ApiModel.Eeprom.Splits[i].Y2 = 0;
                            ApiModel.Eeprom.Splits[i].X1 = 0;
                            ApiModel.Eeprom.Splits[i].Y1 = 0;
                        }
                    }

                    int x2, x1, y2, y1;
                    // A null value leaves all slots empty.
                    if (value != null)
                    {
                        for (int i = 0; i < value.Count; i++)
                        {
                            // x values are negated, both coordinates are scaled by 100000, and the
                            // result is truncated toward zero. LongitudeMinutes 1.234567 therefore
                            // stores -123456 and reads back as 1.23456.
                            x2 = -1 * (int)(value[i].LongitudeMinutes * 100000);
                            y2 = (int)(value[i].LatitudeMinutes * 100000);
                            x1 = -1 * (int)(value[i].LongitudeMinutesMinus10 * 100000);
                            y1 = (int)(value[i].LatitudeMinutesMinus10 * 100000);

                            // Start/finish goes to slot 0 and finish to slot 7 wherever they
                            // appear in the list. Other points fill slots 1, 2 and so on in list
                            // order.
                            if (value[i].Type == SplitType.StartFinish)
                                SetSplit(0, x2, y2, x1, y1);
                            else if (value[i].Type == SplitType.Finish)
                                SetSplit(7, x2, y2, x1, y1);
                            else
                            {
                                SetSplit(count, x2, y2, x1, y1);
                                count++;
                            }
                        }
                    }

                    this.RaisePropertyChanged("Splits");
                }
            }

            /// <summary>
            /// Gets or sets the splits as a string.
            /// </summary>
            public string SplitsAsRcfString
            {
                get
                {
                    // Every slot, empty or not, contributes 16 tokens: x1, y1, x2 and y2, each as
                    // four byte values taken from Union in the order b0_LSB to b3_MSB. Tokens are
                    // separated by single spaces with none at the end, the form GetRcfData splits
                    // and SetSplitData reads in groups of 16.
                    StringBuilder result = new StringBuilder();
                    Union union = default(Union);

                    for (int i = 0; i < (Model != null ? this.Model.Eeprom.Splits.Length : ApiModel.Eeprom.Splits.Length); i++)
                    {
                        union.temp = Model != null ? Model.Eeprom.Splits[i].x1 : (int)ApiModel.Eeprom.Splits[i].X1;
                        result.Append(string.Format("{0} {1} {2} {3} ", union.b0_LSB, union.b1, union.b2, union.b3_MSB));

                        union.temp = Model != null ? Model.Eeprom.Splits[i].y1 : (int)ApiModel.Eeprom.Splits[i].Y1;
                        result.Append(string.Format("{0} {1} {2} {3} ", union.b0_LSB, union.b1, union.b2, union.b3_MSB));

                        union.temp = Model != null ? Model.Eeprom.Splits[i].x2 : (int)ApiModel.Eeprom.Splits[i].X2;
                        result.Append(string.Format("{0} {1} {2} {3} ", union.b0_LSB, union.b1, union.b2, union.b3_MSB));

                        union.temp = Model != null ? Model.Eeprom.Splits[i].y2 : (int)ApiModel.Eeprom.Splits[i].Y2;
                        result.Append(string.Format("{0} {1} {2} {3}", union.b0_LSB, union.b1, union.b2, union.b3_MSB));

                        if (i < ((Model != null ? Model.Eeprom.Splits.Length : ApiModel.Eeprom.Splits.Length) - 1))
                            result.Append(" ");
                    }

                    return result.ToString();
                }
            }

            /// <summary>
            /// Gets a value indicating whether has start finish line defined
            /// </summary>
            public bool HasStartFinishLine
            {
                // Counted in the collection the Splits getter builds, so it reflects the model at
                // the time of the call.
                get { return this.GetSplitCount(SplitType.StartFinish) > 0; }
            }

            /// <summary>
            /// Gets a value indicating whether has a finish line defined
            /// </summary>
            public bool HasFinishLine
            {
                get { return this.GetSplitCount(SplitType.Finish) > 0; }
            }

            /// <summary>
            /// Gets the count of the number of split sections
            /// </summary>
            public int SplitCount
            {
                get
                {
                    return this.GetSplitCount(SplitType.Split);
                }
            }

            /// <summary>
            /// Gets or sets a value indicating how to synchronise the splits
            /// </summary>
            public MfdSynchroniseSplits SynchroniseSplits
            {
                // Held only in this wrapper, not in the EEPROM. PrepareToWriteData reads it, and a
                // successful write sets it back to NoSynchronisation.
                get { return synchroniseSplits; }
                set
                {
                    synchroniseSplits = value;
                    this.RaisePropertyChanged("SynchroniseSplits");
                }
            }

            /// <summary>
            /// Gets or sets the lap times
            /// </summary>
            public ObservableCollection<Tuple<int, float>> LapTimes
            {
                get
                {
                    // Stored in hundredths, so 9234 reads as 92.34. There is one numbered entry
                    // per stored slot, zeros included.
                    var laptimes = new ObservableCollection<Tuple<int, float>>();

                    for (int i = 0; i < (Model != null ? Model.Eeprom.LapTimes.Length : ApiModel.Eeprom.LapTimes.Length); i++)
                    {
                        laptimes.Add(Model != null
                            ? new Tuple<int, float>(i + 1, Model.Eeprom.LapTimes[i] / 100f)
                            : new Tuple<int, float>(i + 1, (uint)ApiModel.Eeprom.LapTimes[i] / 100f));
                    }

                    return laptimes;

                }

                set
                {
                    // All stored times are zeroed first. Then up to the slot count are written as
                    // value × 100, truncated, so 61.5 becomes 6150; extra entries are ignored.
                    // Null leaves every time at zero, which is how Reset clears them.
                    for (int i = 0; i < (Model != null ? Model.Eeprom.LapTimes.Length : ApiModel.Eeprom.LapTimes.Length); i++)
                    {
                        if (Model != null)
                            this.Model.Eeprom.LapTimes[i] = 0;
                        else
                            ApiModel.Eeprom.LapTimes[i] = 0;
                    }

                    if (value != null)
                    {
                        for (int i = 0; i < value.Count; i++)
                        {
                            if (i >= (Model != null ? Model.Eeprom.LapTimes.Length : ApiModel.Eeprom.LapTimes.Length))
                                break;
                            if (Model != null)
                                this.Model.Eeprom.LapTimes[i] = (uint)(value[i].Item2 * 100);
                            else
                                ApiModel.Eeprom.LapTimes[i] = (uint)(value[i].Item2 * 100);
                        }
                    }

                    this.RaisePropertyChanged("LapTimes");
                }
            }

            /// <summary>
            /// Gets or sets a value indicating whether the split time comes from the start finish line.
            /// </summary>
            public bool IsSplitTimeFromStartFinish
            {
                // Any non-zero byte reads as true; the setter writes 255 or 0.
                get => Model != null
                        ? this.Model.Eeprom.IsSplitFromStart != 0
                        : ApiModel.Eeprom.SplitFromStart != 0;
                set
                {
                    if (Model != null)
                        this.Model.Eeprom.IsSplitFromStart = (value ? (byte)255 : (byte)0);
                    else
                        ApiModel.Eeprom.SplitFromStart = (value ? (byte)255 : (byte)0);

                    if (this.OldIsSplitTimeFromStartFinish.HasValue == false)
                    {
                        this.OldIsSplitTimeFromStartFinish = value;
                    }

                    this.RaisePropertyChanged("IsSplitTimeFromStartFinish");
                }
            }

            /// <summary>
            /// Gets or sets the digital output mode.
            /// </summary>
            public MfdDigitalOutputMode DigitalOutputMode
            {
                get
                {
                    if (Model != null)
                    {
                        // A byte that is not a defined MfdDigitalOutputMode value reads as Toggle.
                        return Enum.IsDefined(typeof(MfdDigitalOutputMode), (int)this.Model.Eeprom.PulseDigitalOutput)
                            ? (MfdDigitalOutputMode)this.Model.Eeprom.PulseDigitalOutput
                            : MfdDigitalOutputMode.Toggle;
                    }
                    else
                    {
                        return Enum.IsDefined(typeof(MfdDigitalOutputMode), (int)this.ApiModel.Eeprom.PulseDigitalOutput)
                            ? (MfdDigitalOutputMode)this.ApiModel.Eeprom.PulseDigitalOutput
                            : MfdDigitalOutputMode.Toggle;
                    }
                }

                set
                {
                    if (Model != null)
                        this.Model.Eeprom.PulseDigitalOutput = (byte)value;
                    else
                        ApiModel.Eeprom.PulseDigitalOutput = (byte)value;

                    if (this.OldDigitalOutputMode.HasValue == false)
                    {
                        this.OldDigitalOutputMode = value;
                    }

                    this.RaisePropertyChanged("DigitalOutputMode");
                }
            }

            /// <summary>
            /// Gets the command to load splits from a file.
            /// </summary>
            public ICommand LoadSplits
            {
                get
                {
                    // Each command is created on first read and then reused. All five are guarded
                    // by ManagingSplits through their CanExecute methods.
                    return loadSplits ?? (loadSplits = new MelmevoCommand(ExecuteLoadSplits, CanLoadSplits));
                }
            }

            /// <summary>
            /// Gets the command to save splits to a file.
            /// </summary>
            public ICommand SaveSplits
            {
                get
                {
                    return saveSplits ?? (saveSplits = new MelmevoCommand(ExecuteSaveSplits, CanSaveSplits));
                }
            }

            /// <summary>
            /// Gets the command to clear the split list.
            /// </summary>
            public ICommand ClearSplits
            {
                get
                {
                    return clearSplits ?? (clearSplits = new MelmevoCommand(ExecuteClearSplits, CanClearSplits));
                }
            }

            /// <summary>
            /// Gets the command to clear the lap times list.
            /// </summary>
            public ICommand ClearLapTimes
            {
                get
                {
                    return clearLapTimes ?? (clearLapTimes = new MelmevoCommand(ExecuteClearLapTimes, CanClearLapTimes));
                }
            }

            /// <summary>
            /// Gets the command to copy the lap times to the clipboard.
            /// </summary>
            public ICommand CopyLapTimes
            {
                get
                {
                    return copyLapTimes ?? (copyLapTimes = new MelmevoCommand(ExecuteCopyLapTimes, CanCopyLapTimes));
                }
            }

            /// <summary>
            /// Gets a value indicating whether the configuration has been modified.
            /// </summary>
            public bool IsModified
            {
                get
                {
                    // The baselines start null from Initialize, and a lifted comparison with null
                    // counts as a difference. This therefore reads true until a first set or
                    // ResetOnSave fills them.
                    return this.IsSplitTimeFromStartFinish != this.OldIsSplitTimeFromStartFinish
                            || this.DigitalOutputMode != this.OldDigitalOutputMode;
                }
            }

            #endregion

            #region Private Properties

            /// <summary>
            /// Indicates whether the split time is from the start\finish line
            /// </summary>
            private bool? OldIsSplitTimeFromStartFinish { get; set; }

            /// <summary>
            /// The digital output mode
            /// </summary>
            private MfdDigitalOutputMode? OldDigitalOutputMode { get; set; }

            /// <summary>
            /// How to synchronise the splits
            /// </summary>
            MfdSynchroniseSplits synchroniseSplits;

            /// <summary>
            /// Whether currently managing splits or not
            /// </summary>
            bool managingSplits;

            ICommand loadSplits;
            ICommand saveSplits;
            ICommand clearSplits;
            ICommand clearLapTimes;
            ICommand copyLapTimes;

            #endregion // Private Properties

            #region Private Properties

            /// <summary>
            /// Gets or sets a value indicating whether the command bar is visible or not
            /// </summary>
            bool ManagingSplits
            {
                get
                {
                    return this.managingSplits;
                }

                set
                {
                    // Acts as a guard for all five commands. The refresh goes through
                    // Application.Current.Dispatcher.Invoke, so it runs on the UI thread.
                    this.managingSplits = value;

                    System.Windows.Application.Current.Dispatcher.Invoke(() => { CommandHelper.RefreshCommands(); });
                }
            }

            #endregion

            #region Public Methods

            internal void SetModel(MultiFunctionDisplayModel model)
            {
                Model = model;
            }
            internal void SetModel(Dsp03ApiModel model)
            {
                ApiModel = model;
            }
            #endregion

            #region Command Routines

            bool CanLoadSplits(object param)
            {
                return (this.ManagingSplits == false);
            }

            void ExecuteLoadSplits(object param)
            {
                // The guard is released in SplitsLoaded, when SplitFile.Load reports completion,
                // not here.
                this.ManagingSplits = true;
                Melmevo.FileRoutines.Win.SplitFile.Load(SplitsLoaded);
            }

            bool CanSaveSplits(object param)
            {
                return (this.ManagingSplits == false);
            }

            void ExecuteSaveSplits(object param)
            {
                this.ManagingSplits = true;
                // Saves the splits as the getter rebuilds them from the model, so empty slots and
                // slot 7 are not included.
                Melmevo.FileRoutines.Win.SplitFile.Save(this.Splits);
                this.ManagingSplits = false;
            }

            bool CanClearSplits(object param)
            {
                // Reading Splits here rebuilds the collection from the model each time CanExecute
                // is queried.
                return ((this.ManagingSplits == false) && (this.Splits.Count > 0));
            }

            void ExecuteClearSplits(object param)
            {
                this.ManagingSplits = true;
                // Assigning an empty collection zeroes every split slot in the model.
                this.Splits = new ObservableCollection<SplitPoint>();
                this.ManagingSplits = false;
            }

            bool CanClearLapTimes(object param)
            {
                return this.ManagingSplits == false && this.LapTimes.Count > 0;
            }

            void ExecuteClearLapTimes(object param)
            {
                this.ManagingSplits = true;
                this.LapTimes = new ObservableCollection<Tuple<int, float>>();
                this.ManagingSplits = false;
            }

            bool CanCopyLapTimes(object param)
            {
                return this.ManagingSplits == false && this.LapTimes.Count > 0;
            }

            void ExecuteCopyLapTimes(object param)
            {
                this.ManagingSplits = true;

                // Lap times are joined one per line with CRLF, using each float's current-culture
                // text.
                StringBuilder copyLaptimes = new StringBuilder(this.LapTimes.Count());

                var laptimes = this.LapTimes.Select(i => i.Item2);

                foreach (object item in laptimes.Cast<object>())
                {
                    if (copyLaptimes.Length > 0)
                    {
                        copyLaptimes.Append("\r\n");
                    }

                    copyLaptimes.Append(item.ToString());
                }


                System.Windows.Clipboard.SetDataObject(copyLaptimes.ToString());
                this.ManagingSplits = false;
            }

            #endregion //Command Routines
            #region Helpers

            void Initialize()
            {
                // Baselines start null, so IsModified reads true until ResetOnSave or a first set.
                this.OldIsSplitTimeFromStartFinish = null;
                this.OldDigitalOutputMode = null;
            }

            #endregion

            #region Public Methods
            public void ResetOnSave()
            {
                this.OldIsSplitTimeFromStartFinish = this.IsSplitTimeFromStartFinish;
                this.OldDigitalOutputMode = this.DigitalOutputMode;
            }
            #endregion // Public Methods

            #region Private helper
            /// <summary>
            /// Gets a count of the number of split sections
            /// </summary>
            /// <param name="splitType">The split type of the count</param>
            /// <returns>The count of the number of split sections</returns>
            int GetSplitCount(SplitType splitType)
            {
                // Counts by type in a freshly built Splits collection.
                int count = 0;
                foreach (var item in this.Splits)
                {
                    if (item.Type == splitType)
                        count++;
                }

                return count;
            }

            /// <summary>
            /// Called when the splits have been loaded
            /// </summary>
            /// <param name="e">The split points contained in a split file.</param>
            void SplitsLoaded(FileRoutines.SplitFile.LoadCompleteEventArgs e)
            {
                if (e.SplitPoints != null)
                {
                    // Only the first point of type Finish is removed before assignment. The rest
                    // go through the Splits setter, which writes start/finish to slot 0 and splits
                    // from slot 1 on.
                    for (int i = 0; i < e.SplitPoints.Count; i++)
                    {
                        if (e.SplitPoints[i].Type == SplitType.Finish)
                        {
                            e.SplitPoints.RemoveAt(i);
                            break;
                        }
                    }

                    this.Splits = new ObservableCollection<SplitPoint>(e.SplitPoints);
                }

                this.ManagingSplits = false;
            }
            #endregion // Private helper
        }
        #endregion // LapTimingSettings Class

        #region AccelDecelSettings Class

        /// <summary>
        /// A wrapper for the acceleration and deceleration settings
        /// </summary>
        public class AccelDecelSettings :
            BasePropertyChanged,
            IDataErrorInfo
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="AccelDecelSettings"/> class.
            /// </summary>
            /// <param name="model">The file to parse for the data.</param>
            internal AccelDecelSettings(MultiFunctionDisplayModel model, int presetTextIndex)
            {
                // This constructor does not set TestType, so it stays at the enum's default until
                // the derived PreSetTestSettings sets it.
                this.Model = model;
                this.Initialize(presetTextIndex);
            }

            internal AccelDecelSettings(Dsp03ApiModel model, int presetTextIndex)
            {
                ApiModel = model;
                Initialize(presetTextIndex);
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="AccelDecelSettings"/> class.
            /// </summary>
            /// <param name="model">The file to parse for the data.</param>
            internal AccelDecelSettings(MultiFunctionDisplayModel model, MfdPresetTestType testType, int presetTextIndex)
            {
                this.Model = model;
                this.Initialize(testType, presetTextIndex);
            }

            internal AccelDecelSettings(Dsp03ApiModel model, MfdPresetTestType testType, int presetTextIndex)
            {
                ApiModel = model;
                Initialize(testType, presetTextIndex);
            }
            #endregion

            #region IDataErrorInfo Members

            string IDataErrorInfo.this[string propertyName]
            {
                get
                {
                    // Both speed properties get the same message, so the error shows on either
                    // field. An acceleration test with start 100 and end 50 is flagged, as is a
                    // deceleration test with start 50 and end 100; equal speeds pass.
                    string result = null;

                    switch (propertyName)
                    {
                        case "StartSpeedKmh":
                        case "EndSpeedKmh":
                            switch (this.TestType)
                            {
                                case MfdPresetTestType.Acceleration:
                                    if (this.EndSpeedKmh < this.StartSpeedKmh)
                                    {
                                        result = BaseModulesResources.StartSpeedCannotExceedEndSpeed;
                                    }

                                    break;
                                case MfdPresetTestType.Deceleration:
                                    if (this.StartSpeedKmh < this.EndSpeedKmh)
                                    {
                                        result = BaseModulesResources.EndSpeedCannotExceeedStartSpeed;
                                    }

                                    break;
                            }

                            break;
                    }

                    return result;
                }
            }

            string IDataErrorInfo.Error
            {
                get { throw new NotImplementedException(); }
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Gets a value indicating whether the configuration has been modified.
            /// </summary>
            public virtual bool IsModified
            {
                get
                {
                    // A field without a baseline does not count as modified.
                    return (this.OldStartSpeedKmh.HasValue && this.StartSpeedKmh != this.OldStartSpeedKmh.Value)
                        || (this.OldEndSpeedKmh.HasValue && this.EndSpeedKmh != this.OldEndSpeedKmh.Value)
                        || (this.OldDistanceMetres.HasValue && this.DistanceMetres != this.OldDistanceMetres.Value);
                }
            }

            /// <summary>
            /// Gets or sets the start speed.
            /// </summary>
            public uint StartSpeedKmh
            {
                get
                {
                    string result = "";

                    // Index -1 selects the main test fields, chosen by TestType; any other index
                    // selects that preset entry whatever TestType is set. Empty stored text reads
                    // as 0.
                    if (this.PresetTextIndex == -1)
                    {
                        if (this.TestType == MfdPresetTestType.Acceleration)
                            result = Model?.Eeprom.AccelTestStartSpeed.Data ?? ApiModel.Eeprom.AccelTestStartSpeed.Data;
                        else
                            result = Model?.Eeprom.DecelTestStartSpeed.Data ?? ApiModel.Eeprom.DecelTestStartSpeed.Data;
                    }
                    else
                        result = Model?.Eeprom.PreSetTests[this.PresetTextIndex].StartSpeed.Data ?? ApiModel.Eeprom.PreSetTest[PresetTextIndex].StartSpeed.Data;

                    return !string.IsNullOrEmpty(result) ? uint.Parse(result) : 0;
                }

                set
                {
                    // The value passes through CheckValueInRange with bounds 0 and 999, and
                    // SetString then stores it as three digits, so 80 becomes "080".
                    value = (uint)MelmevoModule.CheckValueInRange(0, 999, value);

                    // The switch only chooses between the main acceleration and deceleration
                    // fields. For a preset, both branches write the same preset StartSpeed.
                    switch (this.TestType)
                    {
                        case MfdPresetTestType.Acceleration:
                            if (this.PresetTextIndex == -1)
                            {
                                if (Model != null)
                                    SetString(ref this.Model.Eeprom.AccelTestStartSpeed, value);
                                else
                                    SetString(ref ApiModel.Eeprom.AccelTestStartSpeed, value);
                            }
                            else
                            {
                                if (Model != null)
                                    SetString(ref this.Model.Eeprom.PreSetTests[this.PresetTextIndex].StartSpeed, value);
                                else
                                    SetString(ref ApiModel.Eeprom.PreSetTest[PresetTextIndex].StartSpeed, value);
                            }

                            break;
                        case MfdPresetTestType.Deceleration:
                            if (this.PresetTextIndex == -1)
                            {
                                if (Model != null)
                                    SetString(ref this.Model.Eeprom.DecelTestStartSpeed, value);

                                else
                                    SetString(ref ApiModel.Eeprom.DecelTestStartSpeed, value);
                            }
                            else
                            {
                                if (Model != null)
                                    SetString(ref this.Model.Eeprom.PreSetTests[this.PresetTextIndex].StartSpeed, value);
                                else
                                    SetString(ref ApiModel.Eeprom.PreSetTest[PresetTextIndex].StartSpeed, value);
                            }
                            break;
                    }

                    if (OldStartSpeedKmh.HasValue == false)
                    {
                        OldStartSpeedKmh = value;
                    }

                    // Both speeds are raised so IDataErrorInfo re-checks the pair after either one
                    // changes.
                    this.RaisePropertyChanged("StartSpeedKmh");
                    this.RaisePropertyChanged("EndSpeedKmh");
                }
            }

            /// <summary>
            /// Gets the string representation of the start speed inVBox III line required in the RCF file.
            /// </summary>
            public string StartSpeedKmhAsRcfString
            {
                // Three tokens, one per digit, so 80 gives "0 8 0".
                get { return MfdData.GetRcfString(this.StartSpeedKmh, 3); }
            }

            /// <summary>
            /// Gets or sets the end speed.
            /// </summary>
            public uint EndSpeedKmh
            {
                get
                {
                    string result = "";

                    if (this.PresetTextIndex == -1)
                    {
                        if (this.TestType == MfdPresetTestType.Acceleration)
                            result = Model?.Eeprom.AccelTestEndSpeed.Data ?? ApiModel.Eeprom.AccelTestEndSpeed.Data;
                        else
                            result = Model?.Eeprom.DecelTestEndSpeed.Data ?? ApiModel.Eeprom.DecelTestEndSpeed.Data;
                    }
                    else
                        result = Model?.Eeprom.PreSetTests[this.PresetTextIndex].EndSpeed.Data ?? ApiModel.Eeprom.PreSetTest[PresetTextIndex].EndSpeed.Data;



                    return !string.IsNullOrEmpty(result) ? uint.Parse(result) : 0;
                }

                set
                {
                    // Same 0 to 999 range as the start speed, stored as three digits.
                    value = (uint)MelmevoModule.CheckValueInRange(0, 999, value);

                    switch (this.TestType)
                    {
                        case MfdPresetTestType.Acceleration:
                            if (this.PresetTextIndex == -1)
                            {
                                if (Model != null)
                                    SetString(ref this.Model.Eeprom.AccelTestEndSpeed, value);
                                else
                                    SetString(ref ApiModel.Eeprom.AccelTestEndSpeed, value);
                            }
                            else
                            {
                                if (Model != null)
                                    SetString(ref this.Model.Eeprom.PreSetTests[this.PresetTextIndex].EndSpeed, value);
                                else
                                    SetString(ref ApiModel.Eeprom.PreSetTest[PresetTextIndex].EndSpeed, value);
                            }
                            break;
                        case MfdPresetTestType.Deceleration:
                            if (this.PresetTextIndex == -1)
                            {
                                if (Model != null)
                                    SetString(ref this.Model.Eeprom.DecelTestEndSpeed, value);
                                else
                                    SetString(ref ApiModel.Eeprom.DecelTestEndSpeed, value);
                            }
                            else
                            {
                                if (Model != null)
                                    SetString(ref this.Model.Eeprom.PreSetTests[this.PresetTextIndex].EndSpeed, value);
                                else
                                    SetString(ref ApiModel.Eeprom.PreSetTest[PresetTextIndex].EndSpeed, value);
                            }
                            break;
                    }

                    if (OldEndSpeedKmh.HasValue == false)
                    {
                        OldEndSpeedKmh = value;
                    }

                    this.RaisePropertyChanged("EndSpeedKmh");
                    // Raising the start speed too lets its validation message clear or appear as
                    // the pair changes.
                    this.RaisePropertyChanged("StartSpeedKmh");
                }
            }

            /// <summary>
            /// Gets the string representation of the end speed in VBox III line required in the RCF file.
            /// </summary>
            public string EndSpeedKmhAsRcfString
            {
                get { return MfdData.GetRcfString(this.EndSpeedKmh, 3); }
            }
            #endregion
            #region Public Properties

            /// <summary>
            /// Gets or sets the distance.
            /// </summary>
            public uint DistanceMetres
            {
                get
                {
                    string result = "";

                    // Only acceleration has a main distance field. A main deceleration test reads
                    // 0, and its setter stores nothing while still taking a baseline and raising
                    // the change.
                    if (this.PresetTextIndex == -1)
                    {
                        if (this.TestType == MfdPresetTestType.Acceleration)
                            result = Model?.Eeprom.AccelTestDistance.Data ?? ApiModel.Eeprom.AccelTestDistance.Data;
                    }
                    else
                        result = Model?.Eeprom.PreSetTests[this.PresetTextIndex].Distance.Data ?? ApiModel.Eeprom.PreSetTest[PresetTextIndex].Distance.Data;

                    return !string.IsNullOrEmpty(result) ? uint.Parse(result) : 0;
                }

                set
                {
                    // Bounded to 0 to 99999, which fits the five digit tokens used in the RCF
                    // line.
                    value = (uint)MelmevoModule.CheckValueInRange(0, 99999, value);
                    if (this.PresetTextIndex != -1)
                    {
                        if (Model != null)
                            SetString(ref this.Model.Eeprom.PreSetTests[this.PresetTextIndex].Distance, value);
                        else
                            SetString(ref ApiModel.Eeprom.PreSetTest[PresetTextIndex].Distance, value);
                    }
                    else if (this.TestType == MfdPresetTestType.Acceleration)
                    {
                        if (Model != null)
                            SetString(ref this.Model.Eeprom.AccelTestDistance, value);
                        else
                            SetString(ref ApiModel.Eeprom.AccelTestDistance, value);
                    }

                    if (OldDistanceMetres.HasValue == false)
                    {
                        OldDistanceMetres = value;
                    }

                    this.RaisePropertyChanged("DistanceMetres");
                }
            }

            /// <summary>
            /// Gets the string representation of the distance in VBox III line required in the RCF file.
            /// </summary>
            public string DistanceMetresAsRcfString
            {
                // Five tokens, one per digit, so 250 gives "0 0 2 5 0".
                get { return MfdData.GetRcfString(this.DistanceMetres, 5); }
            }

            #endregion
            #region Protected Properties

            /// <summary>
            /// Plain properties here. PreSetTestSettings hides them with versions that write the
            /// trigger byte and remember the choice per test type.
            /// </summary>
            protected MfdTestCondition StartCondition { get; set; }

            protected MfdTestCondition EndCondition { get; set; }

            /// <summary>
            /// -1 for the main tests, or the preset slot that MfdData assigns (0 to 7).
            /// </summary>
            protected int PresetTextIndex { get; set; }

            protected MfdPresetTestType TestType { get; set; }

            internal MultiFunctionDisplayModel Model { get; set; }

            internal Dsp03ApiModel ApiModel { get; set; }

            #endregion
            #region Private Properties

            private uint? OldStartSpeedKmh { get; set; }

            private uint? OldEndSpeedKmh { get; set; }

            private uint? OldDistanceMetres { get; set; }

            #endregion
            #region Public Methods

            /// <summary>
            /// Virtual, so a preset also resets its type, condition and name baselines.
            /// </summary>
            virtual public void ResetOnSave()
            {
                this.OldStartSpeedKmh = this.StartSpeedKmh;
                this.OldEndSpeedKmh = this.EndSpeedKmh;
                this.OldDistanceMetres = this.DistanceMetres;
            }
            #endregion // Public Methods

            #region Helpers
            internal void SetModel(MultiFunctionDisplayModel model)
            {
                this.Model = model;
            }
            internal void SetModel(Dsp03ApiModel model)
            {
                this.ApiModel = model;
            }

            /// <summary>
            /// Initializes the instance with default values.
            /// </summary>
            void Initialize(int presetTextIndex)
            {
                this.PresetTextIndex = presetTextIndex;

                this.OldStartSpeedKmh = null;
                this.OldEndSpeedKmh = null;
                this.OldDistanceMetres = null;
            }

            void Initialize(MfdPresetTestType testType, int presetTextIndex)
            {
                // Main tests start with a speed start condition and no end condition.
                this.TestType = testType;
                this.StartCondition = MfdTestCondition.Speed;
                this.EndCondition = MfdTestCondition.None;

                this.PresetTextIndex = presetTextIndex;

                this.OldStartSpeedKmh = null;
                this.OldEndSpeedKmh = null;
                this.OldDistanceMetres = null;
            }

            #endregion // Helpers
        }
        #endregion // AccelDecelSettings Class

        #region PreSetTestSettings Class

        /// <summary>
        /// A wrapper for the PreSet test settings
        /// </summary>
        public class PreSetTestSettings : AccelDecelSettings
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="PreSetTestSettings"/> class.
            /// </summary>
            /// <param name="model">The file to parse for the data.</param>
            internal PreSetTestSettings(MultiFunctionDisplayModel model, int presetTestIndex, Action<bool> setInitialising)
                : base(model, presetTestIndex)
            {
                // The base constructor has already stored the model and index. The stored trigger
                // byte then decides the initial test type and conditions.
                SetInitialising = setInitialising;
                this.Initialize(model.Eeprom.PreSetTests[presetTestIndex].UseTrigger != 0);
            }

            internal PreSetTestSettings(Dsp03ApiModel model, int presetTestIndex, Action<bool> setInitialising)
                : base(model, presetTestIndex)
            {
                SetInitialising = setInitialising;
                Initialize(model.Eeprom.PreSetTest[presetTestIndex].Trigger != 0);
            }
            #endregion

            #region Public Api

            /// <summary>
            /// Conditions are remembered per test type, so switching the type restores the
            /// condition last chosen for it. Each is Speed until a condition is set.
            /// </summary>
            private MfdTestCondition OldAccelStartCondition { get; set; } = MfdTestCondition.Speed;

            private MfdTestCondition OldAccelEndCondition { get; set; } = MfdTestCondition.Speed;

            private MfdTestCondition OldDecelStartCondition { get; set; } = MfdTestCondition.Speed;

            private MfdTestCondition OldDecelEndCondition { get; set; } = MfdTestCondition.Speed;

            private Action<bool> SetInitialising;
            #endregion

            #region Public Properties

            /// <summary>
            /// Gets a value indicating whether the configuration has been modified.
            /// </summary>
            public override bool IsModified
            {
                get
                {
                    // Adds the test type, both conditions and the name to the speed and distance
                    // checks of the base class.
                    return base.IsModified
                        || this.TestType != this.OldTestType
                        || this.StartCondition != this.OldStartCondition
                        || this.EndCondition != this.OldEndCondition
                        || this.Name != this.OldName;
                }
            }

            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            public string Name
            {
                get => Model?.Eeprom.PreSetTests[this.PresetTextIndex].Name.Data
                    ?? ApiModel.Eeprom.PreSetTest[PresetTextIndex].Name.Data;
                set
                {
                    if (Model != null)
                        this.Model.Eeprom.PreSetTests[this.PresetTextIndex].Name.Data = value;
                    else
                        this.ApiModel.Eeprom.PreSetTest[PresetTextIndex].Name.Data = value;


                    // OldName is captured from the first value set, and the Name notification is
                    // raised in that same branch, so only on the first set.
                    if (OldName == null)
                    {
                        OldName = value;
                        this.RaisePropertyChanged("Name");
                    }
                }
            }

            /// <summary>
            /// Gets or sets the type of the test.
            /// </summary>
            public new MfdPresetTestType TestType
            {
                get
                {
                    return base.TestType;
                }

                set
                {
                    // Changing the type raises both condition lists, whose getters reset the
                    // conditions to those remembered for the new type.
                    base.TestType = value;

                    if (OldTestType.HasValue == false)
                    {
                        OldTestType = value;
                    }

                    this.RaisePropertyChanged("TestType");
                    this.RaisePropertyChanged("AvailableStartConditions");
                    this.RaisePropertyChanged("AvailableEndConditions");
                }
            }

            /// <summary>
            /// Gets a list of available start conditions.
            /// </summary>
            public ReadOnlyCollection<MfdTestCondition> AvailableStartConditions
            {
                get
                {
                    // Speed is always offered; Trigger only for deceleration.
                    var availableStartConditions = new List<MfdTestCondition>();
                    availableStartConditions.Add(MfdTestCondition.Speed);

                    if (this.TestType == MfdPresetTestType.Deceleration)
                    {
                        availableStartConditions.Add(MfdTestCondition.Trigger);
                    }

                    // Reading the list also sets StartCondition to the one last used for the
                    // current type, which rewrites the trigger byte. Switching back to
                    // deceleration therefore brings back Trigger if it was chosen before.
                    if (this.TestType == MfdPresetTestType.Acceleration)
                    {
                        this.StartCondition = this.OldAccelStartCondition;
                    }
                    else
                    {
                        this.StartCondition = this.OldDecelStartCondition;
                    }

                    return new ReadOnlyCollection<MfdTestCondition>(availableStartConditions);
                }
            }

            /// <summary>
            /// Gets or sets the start condition.
            /// </summary>
            public new MfdTestCondition StartCondition
            {
                get
                {
                    return base.StartCondition;
                }

                set
                {
                    // notInitialising is true only when the value changes and the previous one was
                    // not None. Otherwise, such as a first assignment from None or the same value
                    // again as the list getters do, Initialising is raised around the
                    // notifications so the owner does not count them as edits.
                    bool notInitialising = base.StartCondition != value && base.StartCondition != MfdTestCondition.None;

                    base.StartCondition = value;

                    // The baseline is taken while it still reads None; ResetOnSave replaces it
                    // later.
                    if (this.OldStartCondition == MfdTestCondition.None)
                    {
                        this.OldStartCondition = value;
                    }

                    if (value != MfdTestCondition.None)
                    {
                        if (this.TestType == MfdPresetTestType.Acceleration)
                        {
                            this.OldAccelStartCondition = value;
                        }
                        else
                        {
                            this.OldDecelStartCondition = value;
                        }
                    }

                    // Of the two conditions, only the start condition is stored in the model:
                    // Trigger writes 255 to the preset's trigger byte, and any other condition
                    // writes 0.
                    if (value == MfdTestCondition.Trigger)
                    {
                        if (Model != null)
                            this.Model.Eeprom.PreSetTests[this.PresetTextIndex].UseTrigger = 255;
                        else
                            this.ApiModel.Eeprom.PreSetTest[this.PresetTextIndex].Trigger = 255;

                    }
                    else
                    {
                        if (Model != null)
                            this.Model.Eeprom.PreSetTests[this.PresetTextIndex].UseTrigger = 0;
                        else
                            this.ApiModel.Eeprom.PreSetTest[this.PresetTextIndex].Trigger = 0;
                    }

                    if (notInitialising == false)
                    {
                        this.SetInitialising?.Invoke(true);
                    }

                    this.RaisePropertyChanged("StartCondition");
                    this.RaisePropertyChanged("StartConditionValue");

                    if (notInitialising == false)
                    {
                        this.SetInitialising?.Invoke(false);
                    }
                }
            }

            /// <summary>
            /// Gets or sets the start condition value.
            /// </summary>
            public uint StartConditionValue
            {
                get
                {
                    // A trigger start has no speed, so 0 is shown; the setter still writes
                    // StartSpeedKmh.
                    if (this.StartCondition == MfdTestCondition.Trigger)
                    {
                        return 0;
                    }

                    return this.StartSpeedKmh;
                }

                set
                {
                    this.StartSpeedKmh = value;
                    this.RaisePropertyChanged("StartConditionValue");
                }
            }

            /// <summary>
            /// Gets a list of available end conditions.
            /// </summary>
            public ReadOnlyCollection<MfdTestCondition> AvailableEndConditions
            {
                get
                {
                    var availableEndConditions = new List<MfdTestCondition>();
                    // Speed is always offered; Distance only for acceleration.
                    availableEndConditions.Add(MfdTestCondition.Speed);

                    if (this.TestType == MfdPresetTestType.Acceleration)
                    {
                        availableEndConditions.Add(MfdTestCondition.Distance);
                    }

                    if (this.TestType == MfdPresetTestType.Acceleration)
                    {
                        // As with the start list, reading restores the end condition remembered
                        // for the current type.
                        this.EndCondition = this.OldAccelEndCondition;
                    }
                    else
                    {
                        this.EndCondition = this.OldDecelEndCondition;
                    }

                    return new ReadOnlyCollection<MfdTestCondition>(availableEndConditions);
                }
            }

            /// <summary>
            /// Gets or sets the end condition.
            /// </summary>
            public new MfdTestCondition EndCondition
            {
                get
                {
                    return base.EndCondition;
                }

                set
                {
                    // Same initialising rule as StartCondition. The end condition is not stored in
                    // the model; Initialize rebuilds it from the stored distance.
                    bool notInitialising = base.EndCondition != value && base.EndCondition != MfdTestCondition.None;

                    base.EndCondition = value;

                    if (this.OldEndCondition == MfdTestCondition.None)
                    {
                        this.OldEndCondition = value;
                    }

                    if (value != MfdTestCondition.None)
                    {
                        if (this.TestType == MfdPresetTestType.Acceleration)
                        {
                            this.OldAccelEndCondition = value;
                        }
                        else
                        {
                            this.OldDecelEndCondition = value;
                        }
                    }

                    if (notInitialising == false)
                    {
                        this.SetInitialising?.Invoke(true);
                    }

                    this.RaisePropertyChanged("EndCondition");
                    this.RaisePropertyChanged("EndConditionValue");

                    if (notInitialising == false)
                    {
                        this.SetInitialising?.Invoke(false);
                    }
                }
            }

            /// <summary>
            /// Gets or sets the end condition value.
            /// </summary>
            public uint EndConditionValue
            {
                get
                {
                    // Any end condition other than Speed, None included, maps to DistanceMetres.
                    return this.EndCondition == MfdTestCondition.Speed ? this.EndSpeedKmh : this.DistanceMetres;
                }

                set
                {
                    if (this.EndCondition == MfdTestCondition.Speed)
                    {
                        this.EndSpeedKmh = value;
                    }
                    else
                    {
                        this.DistanceMetres = value;
                    }

                    this.RaisePropertyChanged("EndConditionValue");
                }
            }

            #endregion // Public Properties

            #region Private Properties

            /// <summary>
            /// The name on load or save
            /// </summary>
            private string OldName { get; set; }

            /// <summary>
            /// The test type on load or save
            /// </summary>
            private MfdPresetTestType? OldTestType { get; set; }

            /// <summary>
            /// The start condition on load or save
            /// </summary>
            private MfdTestCondition OldStartCondition { get; set; }

            /// <summary>
            /// The end condition on load or save
            /// </summary>
            private MfdTestCondition OldEndCondition { get; set; }

            #endregion

            #region Public Methods

            /// <summary>
            /// Does a reset on save operation
            /// </summary>
            public override void ResetOnSave()
            {
                // The base call resets the speed and distance baselines, then the preset-only ones
                // are set.
                base.ResetOnSave();

                this.OldStartCondition = this.StartCondition;
                this.OldTestType = this.TestType;
                this.OldEndCondition = this.EndCondition;
                this.OldName = this.Name;
            }
            #endregion // Public Methods

            #region Helpers

            void Initialize(bool useTrigger)
            {
                // A set trigger byte means a triggered deceleration. Otherwise a non-zero distance
                // means acceleration to a distance, and failing that the speeds decide: 0 to 100
                // gives Acceleration, while 100 to 0 and equal speeds give Deceleration.
                if (useTrigger)
                {
                    this.TestType = MfdPresetTestType.Deceleration;
                    this.StartCondition = MfdTestCondition.Trigger;
                }
                else
                {
                    if (this.DistanceMetres != 0)
                    {
                        this.TestType = MfdPresetTestType.Acceleration;
                        this.EndCondition = MfdTestCondition.Distance;
                    }
                    else
                    {
                        this.TestType = this.StartSpeedKmh < this.EndSpeedKmh ? MfdPresetTestType.Acceleration : MfdPresetTestType.Deceleration;
                    }
                }
            }
            #endregion // Helpers
        }
        #endregion // PreSetTestSettings Class

        #region TargetParameters Class

        /// <summary>
        /// A wrapper for the target parameters
        /// </summary>
        public class TargetParameters : BasePropertyChanged
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="TargetParameters"/> class.
            /// </summary>
            /// <param name="model">The file to parse for the data.</param>
            internal TargetParameters(MultiFunctionDisplayModel model)
            {
                this._Model = model;
            }
            internal TargetParameters(Dsp03ApiModel model)
            {
                this.ApiModel = model;
            }
            #endregion

            #region Public Properties

            DisplayParameter parameter;

            /// <summary>
            /// Gets or sets the target parameter.
            /// </summary>
            public DisplayParameter Parameter
            {
                get
                {
                    if (this.parameter == null)
                    {
                        // The target slot is built with CAN support, using the Target screen and
                        // position so that it reads the target entry.
                        this.parameter = this._Model != null
                            ? new DisplayParameter(this._Model, DisplayScreenType.Target, ScreenPosition.Target, true)
                            : new DisplayParameter(ApiModel, DisplayScreenType.Target, ScreenPosition.Target, true);
                        this.parameter.PropertyChanged += (s, e) => { this.RaisePropertyChanged("Parameter"); };
                    }

                    return this.parameter;
                }

                set
                {
                    this.parameter = value;
                    this.RaisePropertyChanged("Parameter");
                }
            }

            /// <summary>
            /// Gets or sets the minimum value.
            /// </summary>
            public float Minimum
            {
                get
                {
                    // Parsed with the current culture first. If that fails, the text goes to
                    // GetSingleFromFixedLengthString, which accepts only text starting with '-'
                    // and throws otherwise.
                    string result = _Model?.Eeprom.Target.MinimumValue.Data
                        ?? ApiModel.Eeprom.Target.Minimum.Data;

                    if (!float.TryParse(result, out float resultFloat))
                    {
                        resultFloat = GetSingleFromFixedLengthString(_Model?.Eeprom.Target.MinimumValue.Data
                            ?? ApiModel.Eeprom.Target.Minimum.Data);
                    }
                    return resultFloat;

                }

                set
                {
                    // Unlike the other wrappers, the baseline here is the value before the first
                    // set, read back from the model.
                    if (this.OldMinimum.HasValue == false)
                    {
                        this.OldMinimum = this.Minimum;
                    }

                    // Stored as five characters by SetString, so 12.5 becomes "12.50".
                    if (_Model != null)
                        SetString(ref _Model.Eeprom.Target.MinimumValue, value);
                    else
                        SetString(ref ApiModel.Eeprom.Target.Minimum, value);

                    this.RaisePropertyChanged("Minimum");
                }
            }

            /// <summary>
            /// Gets the string representation of the minimum value in VBox III line required in the RCF file.
            /// </summary>
            public string MinimumAsRcfString
            {
                get { return MfdData.GetRcfString(this.Minimum, 5); }
            }

            /// <summary>
            /// Gets or sets the target value.
            /// </summary>
            public float Value
            {
                get
                {
                    string result = _Model?.Eeprom.Target.TargetValue.Data
                        ?? ApiModel.Eeprom.Target.Target.Data;

                    // Same two-step parse as Minimum.
                    if (!float.TryParse(result, out float resultFloat))
                    {
                        resultFloat = GetSingleFromFixedLengthString(_Model?.Eeprom.Target.TargetValue.Data
                            ?? ApiModel.Eeprom.Target.Target.Data);
                    }

                    return resultFloat;
                }

                set
                {
                    // The baseline is the value held before the first set.
                    if (this.OldValue.HasValue == false)
                    {
                        this.OldValue = this.Value;
                    }

                    if (_Model != null)
                        SetString(ref _Model.Eeprom.Target.TargetValue, value);
                    else
                        SetString(ref ApiModel.Eeprom.Target.Target, value);

                    this.RaisePropertyChanged("Value");
                }
            }

            /// <summary>
            /// Gets the string representation of the target value in VBox III line required in the RCF file.
            /// </summary>
            public string ValueAsRcfString
            {
                get { return MfdData.GetRcfString(this.Value, 5); }
            }

            /// <summary>
            /// Gets or sets a value indicating whether the buzzer is active or not.
            /// </summary>
            public bool IsBuzzerActive
            {
                get => _Model != null
                        ? this._Model.Eeprom.Target.IsBuzzerEnabled != 0
                        : ApiModel.Eeprom.Target.IsBuzzerEnabled != 0;
                set
                {
                    // As with Value and Minimum, the baseline is read from the model before the
                    // new value is written.
                    if (this.OldIsBuzzerActive.HasValue == false)
                    {
                        this.OldIsBuzzerActive = this.IsBuzzerActive;
                    }

                    if (_Model != null)
                        this._Model.Eeprom.Target.IsBuzzerEnabled = (value ? (byte)255 : (byte)0);
                    else
                        ApiModel.Eeprom.Target.IsBuzzerEnabled = (value ? (byte)255 : (byte)0);

                    this.RaisePropertyChanged("IsBuzzerActive");
                }
            }

            /// <summary>
            /// Gets a value indicating whether the configuration has been modified.
            /// </summary>
            public bool IsModified
            {
                get
                {
                    // A changed target slot makes the rest of the check unnecessary. Otherwise the
                    // buzzer, value and minimum are compared with their baselines, which must
                    // already exist for .Value to be read.
                    return (this.Parameter.IsModified == true)
                        ? true
                        : this.IsBuzzerActive != this.OldIsBuzzerActive.Value
                            || this.Value != this.OldValue.Value
                            || this.Minimum != this.OldMinimum.Value;
                }
            }

            #endregion
            MultiFunctionDisplayModel _Model { get; set; }

            Dsp03ApiModel ApiModel { get; set; }

            #region Private Properties

            /// <summary>
            /// The target value when loaded or saved
            /// </summary>
            private float? OldValue { get; set; }

            /// <summary>
            /// The minimum speed when loaded or saved
            /// </summary>
            private float? OldMinimum { get; set; }

            /// <summary>
            /// Whether the buzzer was on when loaded or saved
            /// </summary>
            private bool? OldIsBuzzerActive { get; set; }

            #endregion

            #region Public Methods

            public void ResetOnSave()
            {
                // Also resets the target slot's own name and CAN-flag baselines.
                this.Parameter.ResetOnSave();

                this.OldIsBuzzerActive = this.IsBuzzerActive;
                this.OldValue = this.Value;
                this.OldMinimum = this.Minimum;
            }
            #endregion // Public Methods
            internal void SetModel(MultiFunctionDisplayModel model)
            {
                // Swaps the model these fields read from; a Parameter slot that is already built
                // keeps the model it was created with.
                _Model = model;
            }
            internal void SetModel(Dsp03ApiModel model)
            {
                ApiModel = model;
            }

        }
        #endregion // TargetParameters Class
    }
}
