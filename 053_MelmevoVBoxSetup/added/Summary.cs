using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// One block of a module's settings summary: its heading, its text and an error text (null
    /// when there is none).
    /// </summary>
    public class Summary : BasePropertyChanged
    {
        private string content;
        private string error;

        public Summary(string title, string content, string error = null)
        {
            Title = title;
            this.content = content;
            this.error = error;
        }

        public string Title { get; }

        public string Content
        {
            get => content;
            set
            {
                content = value;
                RaisePropertyChanged();
            }
        }

        public string Error
        {
            get => error;
            set
            {
                error = value;
                RaisePropertyChanged();
            }
        }
    }
}
