/*
 * User control that expands its expander when site-survey sign post messages arrive. Two static
 * values are shared by every instance. One is a recorded sign post count, seeded from the
 * SignPostSettings data context and then overwritten by each message. The other is an auto-expand
 * switch updated by the expander handler. The messenger subscription is removed in the finalizer.
 */
#pragma warning disable CS1591

namespace Melmevo.SetupUI.VBOX3iv2
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using GalaSoft.MvvmLight.Messaging;
    using Melmevo.VBox.Setup;
    using static Melmevo.VBox.Setup.Adas;

    /// <summary>
    /// Interaction logic for SignPostsOverviewControl.xaml
    /// </summary>
    public partial class SignPostsOverviewControl : UserControl
    {
        public SignPostsOverviewControl()
        {
            this.InitializeComponent();
            Messenger.Default.Register<ValueTuple<SurveyModeType, int, int>>(this, this.OnSignPostsChanged);
            // If the data context is not yet a SignPostSettings at construction, the count is
            // seeded later by the DataContextChanged handler instead.
            if (this.DataContext is SignPostSettings)
            {
                SignPostsOverviewControl.OldSignPostCount = (this.DataContext as SignPostSettings).SignPosts.Count;
            }
            else
            {
                this.DataContextChanged += this.SignPostsOverviewControl_DataContextChanged;
            }
        }

        private void SignPostsOverviewControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((this.DataContext as SignPostSettings) != null)
            {
                SignPostsOverviewControl.OldSignPostCount = (this.DataContext as SignPostSettings).SignPosts.Count;
                // Unsubscribing after the first SignPostSettings context means the count is seeded
                // only once per instance, even if the context changes again.
                this.DataContextChanged -= this.SignPostsOverviewControl_DataContextChanged;
            }
        }

        ~SignPostsOverviewControl()
        {
            Messenger.Default.Unregister<ValueTuple<SurveyModeType, int, int>>(this, this.OnSignPostsChanged);
        }

        private static int OldSignPostCount { get; set; } = 0;

        /// <summary>
        /// Starts true, so site-survey messages expand the expander until Expander_Expanded stores
        /// another value.
        /// </summary>
        private static bool AutoExpand { get; set; } = true;

        private void OnSignPostsChanged(ValueTuple<SurveyModeType, int, int> obj)
        {
            if (obj.Item1 == SurveyModeType.SiteSurvey)
            {
                SignPostsOverviewControl.OldSignPostCount = obj.Item3;
                // Expands whenever AutoExpand is true; otherwise it expands only when the second
                // value is 0 and the third is positive. For example, (SiteSurvey, 0, 3) expands
                // but (SiteSurvey, 2, 3) does not.
                if (SignPostsOverviewControl.AutoExpand || ((obj.Item2 == 0) && (obj.Item3 > 0)))
                {
                    this.expander.IsExpanded = true;
                }
            }
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e) => SignPostsOverviewControl.AutoExpand = this.expander.IsExpanded;
    }
}
