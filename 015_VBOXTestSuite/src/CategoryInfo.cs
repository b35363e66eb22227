using System.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Messages;

namespace VBOXTestSuite
{
    /// <summary>
    /// Container for an individual category of plugin tests
    /// </summary>
    public class CategoryInfo : INotifyPropertyChanged
    {
        public CategoryInfo()
        {
            // Lets the cached Text be dropped whenever a UICultureChangedMessage is sent via
            // Messenger.Default.
            WeakReferenceMessenger.Default.Register<UICultureChangedMessage>(this, (r, m) => CultureManager_UICultureChanged(m));
        }

        private string text;

        private void CultureManager_UICultureChanged(UICultureChangedMessage message)
        {
            // Clearing the cache forces the next Text read to use the new culture. "Text" must
            // match the property name so bindings re-read it.
            text = null;
            PropertyChanged.Raise(this, "Text");
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Event to be fired when a property is changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the category
        /// </summary>
        public PluginViewModelBase.Category Category { get; set; }
        public string Text
        {
            get
            {
                // Null or empty both count as not cached, so an empty localised string is looked
                // up again on every read.
                if (string.IsNullOrEmpty(text) == true)
                {
                    text = Category.LocalisedString();
                }
                return text;
            }
        }
        /// <summary>
        /// Gets or sets the large image uri
        /// </summary>
        public string LargeImage { get; set; }
        /// <summary>
        /// Gets or sets the small image uri
        /// </summary>
        public string SmallImage { get; set; }
        #endregion
    }
}
