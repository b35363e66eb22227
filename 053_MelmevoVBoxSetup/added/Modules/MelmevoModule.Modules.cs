namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// What the device modules of the older generation call on their base (ADC, IMU, MIM, VBox II,
    /// VBox 3 ...): their CancelEdit hands the live model and the copy taken at BeginEdit to the base,
    /// which puts the copy back in the live model's place and ends the edit.
    /// </summary>
    public abstract partial class MelmevoModule
    {
        protected void CancelEdit<T>(ref T model, ref T backupModel)
        {
            model = backupModel;
            IsEditing = false;
        }
    }
}
