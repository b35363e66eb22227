/*
 * Declares the results a user message can return and a service that shows alerts, confirmations,
 * errors, exceptions, information, questions, warnings and toast-style notifications.
 */
using System;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Results of a message
    /// </summary>
    public enum MessageResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        /// <summary>
        /// The numbers are not contiguous, since Yes is 6 and No is 7, so they cannot be used as
        /// indices.
        /// </summary>
        Yes = 6,
        No = 7
    }

    /// <summary>
    /// Interface for the messaging service
    /// </summary>
    public interface IMessagingService
    {
        void Initialise();

        MessageResult ShowAlert(string messageBoxText);

        MessageResult ShowConfirmation(string messageBoxText);

        MessageResult ShowError(string messageBoxText);

        /// <summary>
        /// Unlike the string overload, this one returns no result.
        /// </summary>
        void ShowError(string messageOverview, Exception exception);

        void ShowException(Exception exception);

        MessageResult ShowInformation(string messageBoxText);

        /// <summary>
        /// Only header and text are required; the id and the three Uris default to null.
        /// </summary>
        void ShowNotification(
            string header,
            string text,
            string id = null,
            Uri protocolActivation = null,
            Uri heroImageUri = null,
            Uri inlineImageUri = null);

        MessageResult ShowQuestion(string messageBoxText);

        MessageResult ShowWarning(string messageBoxText);
    }
}
