using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// A property of a control that a settings dialog lets the user edit: its name and type, the
    /// caption shown, optional limits (fixed, or read from other properties of the control) and an
    /// optional command. The dialog snapshots the value before editing and rolls it back on
    /// cancel.
    /// </summary>
    public class SettingParameter
    {
        private object snapShot;

        public SettingParameter(string propertyName, Type propertyType, string caption)
        {
            PropertyName = propertyName;
            PropertyType = propertyType;
            Caption = caption;
        }

        public string PropertyName { get; }

        public Type PropertyType { get; }

        public string Caption { get; set; }

        public string HelpMessage { get; set; }

        public double? MinValue { get; set; }

        public double? MaxValue { get; set; }

        /// <summary>A property of the control holding the minimum, used when MinValue is not set.</summary>
        public string MinValuePropertyName { get; set; }

        /// <summary>A property of the control holding the maximum, used when MaxValue is not set.</summary>
        public string MaxValuePropertyName { get; set; }

        public string MinValueValidationMessage { get; set; }

        public string MaxValueValidationMessage { get; set; }

        /// <summary>A bool property of the control that enables the editor.</summary>
        public string IsEnabledPropertyName { get; set; }

        /// <summary>Enables the editor when the IsEnabledPropertyName property is false instead.</summary>
        public bool IsEnableReversed { get; set; }

        public ICommand AttachedCommand { get; set; }

        public object AttachedCommandCaption { get; set; }

        /// <summary>
        /// A parameter for the property the expression reads, e.g. () => TotalBars.
        /// </summary>
        public static SettingParameter CreateSettingParameter<T>(Expression<Func<T>> property, string caption)
        {
            return new SettingParameter(PropertyNameOf(property), typeof(T), caption);
        }

        public void SetMinValueBindingProperty<T>(Expression<Func<T>> property)
        {
            MinValuePropertyName = PropertyNameOf(property);
        }

        public void SetMaxValueBindingProperty<T>(Expression<Func<T>> property)
        {
            MaxValuePropertyName = PropertyNameOf(property);
        }

        /// <summary>Keeps the control's current value so that RollBack can restore it.</summary>
        public void TakeSnapShot(object control)
        {
            snapShot = Property(control).GetValue(control);
        }

        /// <summary>Puts back the value kept by TakeSnapShot.</summary>
        public void RollBack(object control)
        {
            Property(control).SetValue(control, snapShot);
        }

        /// <summary>Keeps the edited value as the one to roll back to from now on.</summary>
        public void Commit(object control)
        {
            TakeSnapShot(control);
        }

        private PropertyInfo Property(object control)
        {
            return control.GetType().GetProperty(PropertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        private static string PropertyNameOf<T>(Expression<Func<T>> property)
        {
            Expression body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return ((MemberExpression)body).Member.Name;
        }
    }
}
