/*
 * Declares the four roles in sending channels to a Dsp03: module and VBox each take a (string,
 * Type) message through a handler of the same name, the Dsp03 holds the list of channel strings
 * being sent to it, and each channel reports whether sending is supported, enabled and under way.
 */
using System;
using System.Collections.Generic;

namespace Melmevo.VBox.Setup
{
  public interface ISendToDsp03_Module
  {
    bool IsSendToDsp03Supported { get; set; }
    System.Windows.Input.ICommand SelectDeSelectSendToDsp03 { get; }

    void ISendToDsp03_Channel_MessageHandler((string, Type) msg);
  }

  public interface ISendToDsp03_VBox 
  {
    bool CanSendChannelToDsp03 { get; }

    void ISendToDsp03_Channel_MessageHandler((string, Type) msg);
  }

  public interface ISendToDsp03_Dsp03
  {
    bool IsSendToDsp03Supported { get; }
    List<string> ChannelsBeingSentToDsp03 { get; set; }
  }

  public interface ISendToDsp03_Channel
  {
    bool IsSendToDsp03Supported { get; }
    bool IsSendToDsp03Enabled { get; }
    bool IsBeingSentToDsp03 { get;  }
    void CheckForSendToDsp03Enabled();

  }

}
