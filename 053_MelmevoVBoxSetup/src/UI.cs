/*
 * Immutable message objects for the setup UI. DisplayInformationMessage carries the icon, caption,
 * text and buttons of a WPF message box. ShowUserPromptMessage carries a prompt's title, content,
 * button flags, image, optional result callback and optional hyperlink. Both classes have private
 * constructors, so they can only be built through their static Create factories.
 * ShowUserPromptMessage normalises the hyperlink once, in its constructor, and no property can
 * change after that.
 */
using System;
using Melmevo.FileRoutines;
using System.Windows;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The values come straight from System.Windows types, so they can be passed unchanged to
    /// MessageBox.Show. The constructor is private, so instances come only from Create.
    /// </summary>
    public sealed class DisplayInformationMessage
    {
        // Properties
        public MessageBoxImage Icon { get; }
        public string Caption { get; }
        public string Text { get; }
        public MessageBoxButton Buttons { get; }

        // Constructor
        private DisplayInformationMessage(MessageBoxImage icon, string caption, string text, MessageBoxButton buttons)
        {
            this.Icon = icon;
            this.Caption = caption;
            this.Text = text;
            this.Buttons = buttons;
        }

        // Factory
        public static DisplayInformationMessage Create(MessageBoxImage icon, string caption, string text,
            MessageBoxButton buttons)
        {
            return new DisplayInformationMessage(icon, caption, text, buttons);
        }
    }

    public sealed partial class ShowUserPromptMessage
    {
        // Enums
        [Flags]
        public enum UserPromptButtons
        {
            /// <summary>
            /// Each button value is a distinct power of two so buttons can be combined: YesNo is
            /// 2|4 = 6 and OkCancel is 1|8 = 9. None is 0, which means no buttons.
            /// </summary>
            None,
            OK = 1,
            Yes = 2,
            No = 4,
            Cancel = 8,
            YesNo = Yes | No,
            OkCancel = OK | Cancel,
            // the VBOX 3i v2 setup UI's (052) name
            OKCancel = OkCancel,

            // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
            Ok = OK,
        }

        public enum UserPromptImage
        {
            None,
            Error,
            Information,
            Warning,
            Question
        }

        public enum UserPromptResult
        {
            None,
            /// <summary>
            /// Each result reuses the bit value of its button, so a result casts to the matching
            /// UserPromptButtons flag: Yes is 2 in both enums. None (0) stands for no result.
            /// </summary>
            OK = (int)UserPromptButtons.OK,
            Yes = (int)UserPromptButtons.Yes,
            No = (int)UserPromptButtons.No,
            Cancel = (int)UserPromptButtons.Cancel
        }

        // Properties
        public string Title { get; }
        public string Content { get; }
        public UserPromptButtons Buttons { get; }
        public UserPromptImage Image { get; }
        public Action<UserPromptResult> Callback { get; }
        /// <summary>
        /// Defaults to empty strings at every level and stays that way unless the constructor
        /// receives hyperlink text that is not blank.
        /// </summary>
        public (string Text, (string Moniker, string Key, string Value)) Hyperlink { get; } = (string.Empty, (string.Empty, string.Empty, string.Empty));

        // Constructor
        private ShowUserPromptMessage(string title, string content, UserPromptButtons buttons, UserPromptImage image, Action<UserPromptResult> callback, (string Text, (string Moniker, string Key, string Value)) hyperlink)
        {
            this.Title = title;
            this.Content = content;
            this.Buttons = buttons;
            this.Image = image;
            this.Callback = callback;
            // If the text is blank, the whole hyperlink is dropped, even if moniker, key or value
            // were supplied.
            if (!string.IsNullOrWhiteSpace(hyperlink.Text))
            {
                // If the moniker is blank, the text doubles as the moniker and key and value are
                // cleared, so ("Help", ("", "k", "v")) is stored as ("Help", ("Help", "", "")).
                // Otherwise the inner tuple is kept as given.
                this.Hyperlink = (hyperlink.Text,
                    string.IsNullOrWhiteSpace(hyperlink.Item2.Moniker)
                        ? (hyperlink.Text, string.Empty, string.Empty)
                        : hyperlink.Item2);
            }
        }

        // Factory
        public static ShowUserPromptMessage Create(string title, string content, UserPromptButtons buttons)
        {
            // Overloads without a callback pass null, so Callback can be null and must be checked
            // before it is invoked.
            return new ShowUserPromptMessage(title, content, buttons, UserPromptImage.None, null, (string.Empty, (string.Empty, string.Empty, string.Empty)));
        }

        public static ShowUserPromptMessage Create(string title, string content, UserPromptButtons buttons, UserPromptImage image)
        {
            return new ShowUserPromptMessage(title, content, buttons, image, null, (string.Empty, (string.Empty, string.Empty, string.Empty)));
        }
        
        public static ShowUserPromptMessage Create(string title, string content, UserPromptButtons buttons, UserPromptImage image, Action<UserPromptResult> callback)
        {
            return new ShowUserPromptMessage(title, content, buttons, image, callback, (string.Empty, (string.Empty, string.Empty, string.Empty)));
        }

        /// <summary>
        /// The inner tuple element is named Url here but Hyperlink's inner tuple is unnamed; tuple
        /// conversion goes by position, so the names do not matter.
        /// </summary>
        public static ShowUserPromptMessage Create(string title, string content, UserPromptButtons buttons, UserPromptImage image, (string Text, (string Moniker, string Key, string Value) Url) hyperlink)
        {
            return new ShowUserPromptMessage(title, content, buttons, image, null, hyperlink);
        }

        public static ShowUserPromptMessage Create(string title, string content, UserPromptButtons buttons, UserPromptImage image, Action<UserPromptResult> callback, (string Text, (string Moniker ,string Key, string Value) Url) hyperlink)
        {
            return new ShowUserPromptMessage(title, content, buttons, image, callback, hyperlink);
        }
    }
}
