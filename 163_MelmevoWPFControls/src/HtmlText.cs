namespace Melmevo.WPF.Controls
{
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using Melmevo.WPF.Controls.HtmlTextBlock;
    /// <summary>
    /// Provides display of Html within a WPF Application.
    /// </summary>
    public class HtmlText : TextBlock
    {
        #region DependencyProperties
        /// <summary>
        /// Html Property Definition.
        /// </summary>
        public static DependencyProperty HtmlProperty =
            DependencyProperty.Register("Html", typeof(string), typeof(HtmlText), new PropertyMetadata("Html", OnHtmlChanged));

        #endregion

        /// <summary>
        /// Gets or sets the Html displayed by the control.
        /// </summary>
        public string Html
        {
            get
            {
                return (string)GetValue(HtmlProperty);
            }

            set
            {
                this.SetValue(HtmlProperty, value);
            }
        }

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The change callback does not run for the default value, so parsing here is what
            // renders Html when it was never set.
            this.Parse(this.Html);
        }

        private void Parse(string html)
        {
            // A null value leaves the current inlines in place rather than clearing them.
            if (html != null)
            {
                // Content from any earlier parse is removed before the new tree is built.
                this.Inlines.Clear();
                HtmlTagTree htmlTagTree = new HtmlTagTree();
                HtmlParser parser = new HtmlParser(htmlTagTree);
                using (StringReader reader = new StringReader(html))
                {
                    parser.Parse(reader);
                }

                HtmlUpdater htmlWriter = new HtmlUpdater(this);
                htmlWriter.Update(htmlTagTree);
            }
        }

        /// <summary>
        /// Runs for every change of Html, including a change to null, which Parse ignores.
        /// </summary>
        private static void OnHtmlChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            HtmlText htmlText = (HtmlText)s;
            string newText = (string)e.NewValue;
            htmlText.Parse(newText);
        }
    }
}
