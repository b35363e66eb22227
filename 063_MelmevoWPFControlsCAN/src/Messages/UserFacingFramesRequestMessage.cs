/*
 * Requests a sequence of data frames, which a recipient supplies as the reply read from Response.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Melmevo.DataSource.Can;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public class UserFacingFramesRequestMessage : RequestMessage<IEnumerable<DataFrame>>
    {
        private UserFacingFramesRequestMessage() {}

        public static UserFacingFramesRequestMessage Create() => new();
    }
}
