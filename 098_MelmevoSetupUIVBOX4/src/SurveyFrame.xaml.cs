/*
 * User control exposing Title as a dependency property, defaulting to "Default value", so XAML can
 * bind it; bindings set it without calling the CLR wrapper, so logic put in these accessors would
 * not run for them.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    public partial class SurveyFrame : UserControl
    {
        #region DepenedencyPropertis
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string),
            typeof(SurveyFrame), new PropertyMetadata("Default value"));
        #endregion

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }

            set
            {
                SetValue(TitleProperty, value);
            }
        }

        public SurveyFrame()
        {
            InitializeComponent();
        }
    }
}
