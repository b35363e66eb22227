/*
 * Defines exceptions for expected application errors that carry a message box title and icon, plus
 * an argument-less exception for chart refresh channel locks.
 */
using System;
using System.Windows;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Exception for expected errors in the application, with an optional custom title, message and icon.
    /// </summary>
    public class ExpectedException : Exception
    {
        private readonly string title;
        private readonly MessageBoxImage icon;

        /// <summary>
        /// The message is customMessage when it is non-empty, otherwise the original exception's
        /// message, so originalException must not be null in that case; the original is kept as
        /// InnerException.
        /// </summary>
        public ExpectedException(Exception originalException,
            string title = null, string customMessage = null,
            MessageBoxImage icon = MessageBoxImage.Error)
            : base(!string.IsNullOrEmpty(customMessage) ? customMessage : originalException.Message,
                  originalException)
        {
            this.title = title;
            this.icon = icon;
        }

        public string Title
        {
            get { return title; }
        }

        public MessageBoxImage Icon
        {
            get { return icon; }
        }
    }

    public class ChartRefreshChannelLockException : Exception
    {
        public ChartRefreshChannelLockException() { }
    }
}
