namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// An operator of the unit: one name of the operator list (<see cref="Users"/>), which the image
    /// stores zero-terminated and the settings file as an element name.
    /// </summary>
    public class UserDefinition : BasePropertyChanged
    {
        private string name;

        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
                this.RaisePropertyChanged("Name");
            }
        }
    }
}
