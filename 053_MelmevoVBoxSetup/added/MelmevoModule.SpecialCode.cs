using System.Collections.Generic;

namespace Melmevo.VBox.Setup
{
    public abstract partial class MelmevoModule
    {
        /// <summary>
        /// Restores the 'special' data of the image before it is written (modules whose special code
        /// takes no unlock flag override this form; the unlocking form calls it).
        /// </summary>
        /// <param name="data">The image to be written.</param>
        protected virtual void SetEepromSpecialCode(List<byte> data)
        {
        }

        /// <summary>
        /// Ends an edit by putting the backup taken when the edit began back in the model's place.
        /// </summary>
        /// <param name="model">The module's model, replaced by the backup.</param>
        /// <param name="backupModel">The backup, cleared.</param>
        protected void CancelEdit<T>(ref T model, ref T backupModel) where T : class
        {
            if (backupModel != null)
            {
                model = backupModel;
            }

            backupModel = null;
            this.IsEditing = false;
        }
    }
}
