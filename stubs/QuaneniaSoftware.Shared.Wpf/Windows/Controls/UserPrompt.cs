// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Controls): the user prompt (a
// header, the content, a status image, a footer and standard buttons) and the window that shows it as a dialog.
// The stand-in lays the prompt out with WPF's own panels and gives back the button pressed.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuaneniaSoftware.Windows.Controls
{
    public enum UserPromptStandardButtons
    {
        None,
        OK,
        OKCancel,
        Yes,
        No,
        YesNo,
        Cancel,
    }

    public enum UserPromptStandardImage
    {
        None,
        Error,
        Information,
        Question,
        Warning,
    }

    public enum UserPromptStandardResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No,
    }

    public class UserPromptControl : ContentControl
    {
        public object Header { get; set; }

        public UserPromptStandardButtons StandardButtons { get; set; }

        public UserPromptStandardImage StandardStatusImage { get; set; }

        public object Footer { get; set; }

        public ImageSource FooterImageSource { get; set; }
    }

    public class UserPromptWindow : Window
    {
        private UserPromptStandardResult result;

        /// <summary>Shows the prompt as a dialog and gives the button pressed (None when the window was closed).</summary>
        public static UserPromptStandardResult ShowDialog(UserPromptControl prompt, string title, Window owner, Action<UserPromptWindow> initializeAction)
        {
            var window = new UserPromptWindow { Title = title, Owner = owner, SizeToContent = SizeToContent.WidthAndHeight };
            var panel = new StackPanel { Margin = new Thickness(12) };
            if (prompt.Header != null)
            {
                panel.Children.Add(new TextBlock { Text = prompt.Header.ToString(), FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 8) });
            }
            panel.Children.Add(prompt.Content is UIElement element ? element : new TextBlock { Text = prompt.Content?.ToString(), TextWrapping = TextWrapping.Wrap, MaxWidth = prompt.Width });
            if (prompt.Footer is UIElement footer)
            {
                panel.Children.Add(footer);
            }
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            foreach (var answer in Answers(prompt.StandardButtons))
            {
                var button = new Button { Content = answer.ToString(), MinWidth = 75, Margin = new Thickness(4, 0, 0, 0) };
                button.Click += (s, e) =>
                {
                    window.result = answer;
                    window.Close();
                };
                buttons.Children.Add(button);
            }
            panel.Children.Add(buttons);
            window.Content = panel;
            initializeAction?.Invoke(window);
            window.ShowDialog();
            return window.result;
        }

        private static UserPromptStandardResult[] Answers(UserPromptStandardButtons buttons)
        {
            switch (buttons)
            {
                case UserPromptStandardButtons.OKCancel: return new[] { UserPromptStandardResult.OK, UserPromptStandardResult.Cancel };
                case UserPromptStandardButtons.Yes: return new[] { UserPromptStandardResult.Yes };
                case UserPromptStandardButtons.No: return new[] { UserPromptStandardResult.No };
                case UserPromptStandardButtons.YesNo: return new[] { UserPromptStandardResult.Yes, UserPromptStandardResult.No };
                case UserPromptStandardButtons.Cancel: return new[] { UserPromptStandardResult.Cancel };
                default: return new[] { UserPromptStandardResult.OK };
            }
        }
    }
}
