namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The prompt the VBOX 4 module shows with its title and text only: an OK prompt.
    /// </summary>
    public sealed partial class ShowUserPromptMessage
    {
        public static ShowUserPromptMessage Create(string title, string content) => Create(title, content, UserPromptButtons.OK);
    }
}
