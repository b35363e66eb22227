/*
 * Opens the sign-post expander when a subject-mode sign-post message arrives through the MVVM
 * Light default messenger. The stored count and the auto-expand flag are static, so every instance
 * shares them.
 */
using GalaSoft.MvvmLight.Messaging;
using Melmevo.VBox.Setup;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for SignPostsOverviewControl.xaml
    /// </summary>
    public partial class SignPostsOverviewControl : UserControl
    {
        private static int OldSignPostCount { get; set; } = 0;
        private static bool AutoExpand { get; set; } = true;

        public SignPostsOverviewControl()
        {
            InitializeComponent();
            // Unregistered only in the finalizer.
            Messenger.Default.Register<ValueTuple<SurveyModeType, int, int>>(this, OnSignPostsChanged);

            // The data context may not be set during construction, so the count is read on the
            // first change that brings in SignPostSettings.
            if (DataContext is SignPostSettings settings)
            {
                OldSignPostCount = settings.SignPosts.Count;
            }
            else
            {
                DataContextChanged += SignPostsOverviewControl_DataContextChanged;
            }
        }

        private void SignPostsOverviewControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is SignPostSettings settings)
            {
                OldSignPostCount = settings.SignPosts.Count;
                DataContextChanged -= SignPostsOverviewControl_DataContextChanged;
            }
        }

        ~SignPostsOverviewControl()
        {
            Messenger.Default.Unregister<ValueTuple<SurveyModeType, int, int>>(this, OnSignPostsChanged);
        }

        private void OnSignPostsChanged(ValueTuple<SurveyModeType, int, int> obj)
        {
            // The third value is stored as the count. The expander opens when auto-expand is on,
            // or when the second value is zero and the third positive, e.g. (Subject, 0, 2). It is
            // never collapsed here.
            if (obj.Item1 == SurveyModeType.Subject)
            {
                OldSignPostCount = obj.Item3;
                if (AutoExpand || (obj.Item2 == 0 && obj.Item3 > 0))
                {
                    expander.IsExpanded = true;
                }
            }
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e) => AutoExpand = expander.IsExpanded;
    }
}
