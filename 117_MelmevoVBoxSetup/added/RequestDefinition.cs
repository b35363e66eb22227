namespace Melmevo.VBox.Setup
{
    using System;
    using Melmevo.Utilities.Win;

    /// <summary>
    /// The base of the module's CAN requests (<see cref="BroadcastRequestDefinition"/>,
    /// <see cref="ObdRequestDefinition"/>): a named request that the lists copy for editing.
    /// </summary>
    public abstract class RequestDefinition : BasePropertyChanged, ICloneable
    {
        private string name;

        public virtual string Name
        {
            get => this.name;
            set
            {
                this.name = value;
                this.RaisePropertyChanged("Name");
            }
        }

        public abstract object Clone();
    }
}
