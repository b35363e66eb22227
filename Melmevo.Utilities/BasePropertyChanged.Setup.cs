namespace Melmevo.Utilities
{
    public partial class BasePropertyChanged
    {
        /// <summary>
        /// Raises <see cref="PropertyChanged"/> on the thread the object was made on (the UI
        /// thread), as the set-up modules call it from their worker threads.
        /// </summary>
        public void RaisePropertyChangedOnUI(string propertyName)
        {
            this.OnPropertyChangedUI(propertyName);
        }
    }
}
