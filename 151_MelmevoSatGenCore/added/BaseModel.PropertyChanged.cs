namespace Melmevo.SatGen.Core
{
    public abstract partial class BaseModel
    {
        /// <summary>
        /// The models' form of <c>OnPropertyChanged(name, onUiThread)</c>, whose flag the callers name
        /// recordChangedOnly: true raises the change on the model's own (UI) thread, false on the current one.
        /// </summary>
        protected new void OnPropertyChanged(string propertyName, bool recordChangedOnly)
            => base.OnPropertyChanged(propertyName, recordChangedOnly);
    }
}
