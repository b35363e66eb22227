/*
 * Carries a status text with current and total progress values for update progress events; all
 * three fields are readonly and set once by the constructor.
 */
using System;

namespace ObraLix.Update
{
    internal class UpdateProgressChangedEventArgs : EventArgs
    {
        internal readonly string Status;
        internal readonly double CurrentProgress;
        internal readonly double TotalProgress;


        internal UpdateProgressChangedEventArgs(string status, double currentProgress, double totalProgress)
        {
            Status = status;
            CurrentProgress = currentProgress;
            TotalProgress = totalProgress;
        }
    }
}
