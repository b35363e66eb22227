namespace Melmevo.VBox.Setup
{
    public partial class SignPostSettingss
    {
        /// <summary>Removes every sign post.</summary>
        private void ExecuteClearSettings(object param)
        {
            this.signPosts.Clear();
        }

        /// <summary>
        /// The sign posts of this settings page are loaded with the ADAS settings; the page's own
        /// load command is never enabled (<see cref="CanLoadSettings"/>), so it does nothing.
        /// </summary>
        private void ExecuteLoadSettings(object param)
        {
        }

        /// <summary>
        /// The sign posts of this settings page are saved with the ADAS settings; the page's own
        /// save command is never enabled (<see cref="CanSaveSettings"/>), so it does nothing.
        /// </summary>
        private void ExecuteSaveSettings(object param)
        {
        }
    }
}
