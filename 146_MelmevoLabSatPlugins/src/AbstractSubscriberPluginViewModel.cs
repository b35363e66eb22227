/*
 * Base class for plugin view models that receive messenger messages. Assigning the imported
 * messenger first removes every registration this instance holds on the old messenger, then calls
 * the subclass's Register on the new one. A replacement therefore never leaves duplicate handlers,
 * and assigning null simply unsubscribes.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using GalaSoft.MvvmLight.Messaging;
using NLog;
using Melmevo.LabSat.Plugins.Messages;

namespace Melmevo.LabSat.Plugins
{
    /// <summary>
    /// Base class for plugin view models that subscribe to messages
    /// once the messenger has been imported.
    /// </summary>
    public abstract class AbstractSubscriberPluginViewModel : Screen
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private IMessenger messenger;

        /// <summary>
        /// Subclasses subscribe their handlers here; it runs on every non-null messenger
        /// assignment.
        /// </summary>
        protected abstract void Register(IMessenger messenger);

        [Import]
        public IMessenger Messenger
        {
            get
            {
                return messenger;
            }

            set
            {
                if (messenger != null)
                {
                    messenger.Unregister(this);
                }

                messenger = value;
                if (messenger != null)
                {
                    Register(messenger);
                }
            }
        }

        /// <summary>
        /// Deliberately empty hook; subclasses that handle cold starts call it.
        /// </summary>
        public void Coldstart()
        {
        }

        protected TimeSpan GetTime(GpsSample message)
        {
            return message.Sample.Time;
        }
    }
}
