 using System.Windows;
 using System.Windows.Controls;
 using System.Windows.Data;
 
 namespace Melmevo.WPF.Controls.CAN
 {
     /// <summary>
     /// Provides a styled implementation for any UIElement that wants to receive editing functionality.
     /// </summary>
     /// <seealso cref="ComponentControlBase" />
     public partial class EditorHost
     {
         /// <summary>
         /// The editor label property
         /// </summary>
         public static readonly DependencyProperty EditorLabelProperty = DependencyProperty.Register("EditorLabel", typeof(string), typeof(EditorHost));
 
         /// <summary>
         /// The hosted editor property
         /// </summary>
         public static readonly DependencyProperty HostedEditorProperty = DependencyProperty.Register("HostedEditor", typeof(Control), typeof(EditorHost), new PropertyMetadata(HostedEditorUpdated));
 
         /// <summary>
         /// The editor label style property
         /// </summary>
         public static readonly DependencyProperty EditorLabelStyleProperty = DependencyProperty.Register("EditorLabelStyle", typeof(Style), typeof(EditorHost), new PropertyMetadata(new DefaultStyles.DefaultEditorLabelStyle()));
 
         /// <summary>
         /// The validation error message style property
         /// </summary>
         public static readonly DependencyProperty ValidationErrorMessageStyleProperty = DependencyProperty.Register("ValidationErrorMessageStyle", typeof(Style), typeof(EditorHost), new PropertyMetadata(new DefaultStyles.DefaultValidationErrorMessageStyle()));
 
         /// <summary>
         /// The editor content control style property
         /// </summary>
         public static readonly DependencyProperty EditorContentControlStyleProperty = DependencyProperty.Register("EditorContentControlStyle", typeof(Style), typeof(EditorHost), new PropertyMetadata(new DefaultStyles.DefaultEditorContentControlStyle()));
 
         /// <summary>
         /// The label column width property
         /// </summary>
         public static readonly DependencyProperty LabelColumnWidthProperty = DependencyProperty.Register("LabelColumnWidth", typeof(GridLength), typeof(EditorHost), new PropertyMetadata(new GridLength(1.0, GridUnitType.Star)));
 
         /// <summary>
         /// The label column minimum width property
         /// </summary>
         public static readonly DependencyProperty LabelColumnMinimumWidthProperty = DependencyProperty.Register("LabelColumnMinimumWidth", typeof(double), typeof(EditorHost), new PropertyMetadata(0.0));
 
         /// <summary>
         /// The label column maximum width property
         /// </summary>
         public static readonly DependencyProperty LabelColumnMaximumWidthProperty = DependencyProperty.Register("LabelColumnMaximumWidth", typeof(double), typeof(EditorHost), new PropertyMetadata(double.MaxValue));
 
         /// <summary>
         /// The label column shared size group property
         /// </summary>
         public static readonly DependencyProperty LabelColumnSharedSizeGroupProperty = DependencyProperty.Register("LabelColumnSharedSizeGroup", typeof(string), typeof(EditorHost), new PropertyMetadata());
 
         /// <summary>
         /// The editor column width property
         /// </summary>
         public static readonly DependencyProperty EditorColumnWidthProperty = DependencyProperty.Register("EditorColumnWidth", typeof(GridLength), typeof(EditorHost), new PropertyMetadata(new GridLength(1.0, GridUnitType.Star)));
 
         /// <summary>
         /// The editor column minimum width property
         /// </summary>
         public static readonly DependencyProperty EditorColumnMinimumWidthProperty = DependencyProperty.Register("EditorColumnMinimumWidth", typeof(double), typeof(EditorHost), new PropertyMetadata(0.0));
 
         /// <summary>
         /// The editor column maximum width property
         /// </summary>
         public static readonly DependencyProperty EditorColumnMaximumWidthProperty = DependencyProperty.Register("EditorColumnMaximumWidth", typeof(double), typeof(EditorHost), new PropertyMetadata(double.MaxValue));
 
         /// <summary>
         /// The editor column shared size group property
         /// </summary>
         public static readonly DependencyProperty EditorColumnSharedSizeGroupProperty = DependencyProperty.Register("EditorColumnSharedSizeGroup", typeof(string), typeof(EditorHost), new PropertyMetadata());
 
         /// <summary>
         /// Initializes a new instance of the <see cref="EditorHost"/> class.
         /// </summary>
         public EditorHost()
         {
             // The error list's TargetUpdated handler is attached only after InitializeComponent,
             // since the named EditorValidationErrors element exists only once the XAML has
             // loaded.
             InitializeComponent();
             EditorValidationErrors.TargetUpdated += EditorValidationErrorsOnTargetUpdated;
         }
 
         /// <summary>
         /// Finalizes an instance of the <see cref="EditorHost"/> class.
         /// </summary>
         ~EditorHost()
         {
             // This detaches the handler that was attached in the constructor. A finalizer runs
             // only once the host is already unreachable, so it has no effect on how long the host
             // stays alive.
             EditorValidationErrors.TargetUpdated -= EditorValidationErrorsOnTargetUpdated;
         }
 
         /// <summary>
         /// Gets or sets the editor label.
         /// </summary>
         /// <value>
         /// The editor label.
         /// </value>
         public string EditorLabel
         {
             // The "as" cast returns null rather than throwing when the property holds no string.
             get { return GetValue(EditorLabelProperty) as string; }
             set { SetValue(EditorLabelProperty, value); }
         }
 
         /// <summary>
         /// Gets or sets the hosted editor.
         /// </summary>
         /// <value>
         /// The hosted editor.
         /// </value>
         public Control HostedEditor
         {
             get { return GetValue(HostedEditorProperty) as Control; }
             set { SetValue(HostedEditorProperty, value); }
         }
 
         /// <summary>
         /// Called when [hosted editor updated].
         /// </summary>
         /// <param name="d">The d.</param>
         /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
         private static void HostedEditorUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
         {
             // Clearing HostedEditor, or setting it to something that is not a Control, returns
             // early. The error list then stays bound to the previous editor's errors.
             if (!(d is EditorHost host) || !(e.NewValue is Control control))
             {
                 return;
             }

             // The error list reads the attached Validation.Errors collection of the hosted
             // control. NotifyOnTargetUpdated makes each transfer raise TargetUpdated, and that
             // event drives the validity check.
             host.EditorValidationErrors.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("(Validation.Errors)")
             {
                 Source = control,
                 NotifyOnTargetUpdated = true
             });
        }

        /// <summary>
        /// Called when the validation errors of the hosted editor are updated; raises a validation change if the state differs.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DataTransferEventArgs"/> instance containing the event data.</param>
        private void EditorValidationErrorsOnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            // Validity here means that the error list is empty. If the list element is missing,
            // the state counts as valid.
            bool errorsNull = EditorValidationErrors?.Items.IsEmpty ?? true;
            // The change is raised only when the state flips. Repeated updates with the same state
            // stay silent.
            if (IsValid != errorsNull ) RaiseValidationValueChanged(errorsNull);
        }

        /// <summary>
        /// Gets or sets the editor label style.
        /// </summary>
        /// <value>
        /// The editor label style.
        /// </value>
        public Style EditorLabelStyle
        {
            get { return GetValue(EditorLabelStyleProperty) as Style; }
            set { SetValue(EditorLabelStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the validation error message style.
        /// </summary>
        /// <value>
        /// The validation error message style.
        /// </value>
        public Style ValidationErrorMessageStyle
        {
            get { return GetValue(ValidationErrorMessageStyleProperty) as Style; }
            set { SetValue(ValidationErrorMessageStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the editor content control style.
        /// </summary>
        /// <value>
        /// The editor content control style.
        /// </value>
        public Style EditorContentControlStyle
        {
            get { return GetValue(EditorContentControlStyleProperty) as Style; }
            set { SetValue(EditorContentControlStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width of the label column.
        /// </summary>
        /// <value>
        /// The width of the label column.
        /// </value>
        public GridLength LabelColumnWidth
        {
            get { return (GridLength)GetValue(LabelColumnWidthProperty); }
            set { SetValue(LabelColumnWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum width of the label column.
        /// </summary>
        /// <value>
        /// The minimum width of the label column.
        /// </value>
        public double LabelColumnMinimumWidth
        {
            get { return (double)GetValue(LabelColumnMinimumWidthProperty); }
            set { SetValue(LabelColumnMinimumWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the maximum width of the label column.
        /// </summary>
        /// <value>
        /// The maximum width of the label column.
        /// </value>
        public double LabelColumnMaximumWidth
        {
            get { return (double)GetValue(LabelColumnMaximumWidthProperty); }
            set { SetValue(LabelColumnMaximumWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the name of the label column shared size group.
        /// </summary>
        /// <value>
        /// The name of the label column shared size group.
        /// </value>
        public string LabelColumnSharedSizeGroup
        {
            get { return GetValue(LabelColumnSharedSizeGroupProperty) as string; }
            set { SetValue(LabelColumnSharedSizeGroupProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width of the editor column.
        /// </summary>
        /// <value>
        /// The width of the editor column.
        /// </value>
        public GridLength EditorColumnWidth
        {
            get { return (GridLength)GetValue(EditorColumnWidthProperty); }
            set { SetValue(EditorColumnWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum width of the editor column.
        /// </summary>
        /// <value>
        /// The minimum width of the editor column.
        /// </value>
        public double EditorColumnMinimumWidth
        {
            get { return (double)GetValue(EditorColumnMinimumWidthProperty); }
            set { SetValue(EditorColumnMinimumWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the maximum width of the editor column.
        /// </summary>
        /// <value>
        /// The maximum width of the editor column.
        /// </value>
        public double EditorColumnMaximumWidth
        {
            get { return (double)GetValue(EditorColumnMaximumWidthProperty); }
            set { SetValue(EditorColumnMaximumWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the name of the editor column shared size group.
        /// </summary>
        /// <value>
        /// The name of the editor column shared size group.
        /// </value>
        public string EditorColumnSharedSizeGroup
        {
            get { return GetValue(EditorColumnSharedSizeGroupProperty) as string; }
            set { SetValue(EditorColumnSharedSizeGroupProperty, value); }
        }

        /// <summary>
        /// Determines whether all logical children are valid.
        /// </summary>
        /// <returns><c>true</c> if all children are valid, <c>false</c> otherwise.</returns>
        protected override bool AreAllLogicalChildrenValid() => EditorValidationErrors?.Items.IsEmpty ?? true;
    } // End of class.
} // End of namespace.
