using Melmevo.VBox.Setup;
using System.Collections.Generic;
using System.Windows;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// This doesn't work unless the CLR property names are identical to the DependencyProperty names.
    /// </summary>
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable requires this override. Being a Freezable also lets the proxy in Resources
        /// pick up the DataContext, so elements outside the visual tree can bind through it.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        #region Data

        /// <summary>
        /// Holds whatever object is forwarded. Bind it where the DataContext is available, then
        /// reference the resource's Data elsewhere.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy));

        public object Data
        {
            get => GetValue(DataProperty); set => SetValue(DataProperty, value);
        }

        #endregion

        // Using a DependencyProperty as the backing store for Modules.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ModulesProperty =
            DependencyProperty.Register("Modules", typeof(IList<IVBoxApiModule>), typeof(BindingProxy), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to null, so consumers must allow for an unset list. The registered name must
        /// stay "Modules" to match this property.
        /// </summary>
        public IList<IVBoxApiModule> Modules
        {
            get => (IList<IVBoxApiModule>)GetValue(ModulesProperty); set => SetValue(ModulesProperty, value);
        }

        // Using a DependencyProperty as the backing store for NumberOfChannelsBeingSentToDSP03.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NumberOfChannelsBeingSentToDsp03Property =
            DependencyProperty.Register("NumberOfChannelsBeingSentToDsp03", typeof(int), typeof(BindingProxy), new PropertyMetadata(0));

        /// <summary>
        /// Defaults to 0. The registered name must stay identical to this CLR name.
        /// </summary>
        public int NumberOfChannelsBeingSentToDsp03
        {
            get => (int)GetValue(NumberOfChannelsBeingSentToDsp03Property); set => SetValue(NumberOfChannelsBeingSentToDsp03Property, value);
        }

        // Using a DependencyProperty as the backing store for MaximumNumberOfChannelPairsThatCanBeSentToDSP03.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MaximumNumberOfChannelPairsThatCanBeSentToDsp03Property =
            DependencyProperty.Register("MaximumNumberOfChannelPairsThatCanBeSentToDsp03", typeof(int), typeof(BindingProxy), new PropertyMetadata(0));

        /// <summary>
        /// Defaults to 0. This value is separate from NumberOfChannelsBeingSentToDsp03, and nothing
        /// here ties one to the other.
        /// </summary>
        public int MaximumNumberOfChannelPairsThatCanBeSentToDsp03
        {
            get => (int)GetValue(MaximumNumberOfChannelPairsThatCanBeSentToDsp03Property); set => SetValue(MaximumNumberOfChannelPairsThatCanBeSentToDsp03Property, value);
        }
    }
}
