namespace Melmevo.VBox.Setup
{
    using System;
    using System.Linq.Expressions;

    /// <summary>
    /// The live data arrives on the port's thread; its change is raised on the thread the view
    /// model was made on (the UI thread).
    /// </summary>
    public partial class ViewModel
    {
        private void RaisePropertyChangedOnUi<T>(Expression<Func<T>> property)
        {
            OnPropertyChangedUI(((MemberExpression)property.Body).Member.Name);
        }
    }
}
