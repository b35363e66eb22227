using Melmevo.TestConditions.Mining;

namespace Melmevo.VBOXTestSuite.TxPHTest.TyreInfo
{
    /// <summary>
    /// What the tyre dialog shows and edits: a working copy of a tyre of the library (a new one,
    /// a copy of the selected one or the selected one to edit); the library takes it back when the
    /// dialog is accepted.
    /// </summary>
    public class TyreModel
    {
        public TyreModel(Tyre tyre, bool isNew)
        {
            Tyre = tyre;
            IsNew = isNew;
        }

        /// <summary>The tyre being edited.</summary>
        public Tyre Tyre { get; }

        /// <summary>True for a tyre that is not in the library yet (new or copied).</summary>
        public bool IsNew { get; }
    }
}
