/*
 * A user control that shows one property of a source object as a label, a unit, an optional help
 * tooltip and a single editor. The editor is chosen from the property's type and the arguments
 * given, and it is bound two-way so that edits reach the source on each change. LabelWidth and
 * EditWidth are dependency properties that the control's own XAML reads through LayoutRoot's data
 * context. After BindToProperty has run, SetCanEdit can enable or disable the editor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CForce2.ViewModels;
using OxyPlot;
using System.Windows.Media.Animation;
using ActiproSoftware.Windows.Controls.Editors;

namespace CForce2.Gui
{
    public partial class CmostPropertyEditor : UserControl
    {


        /// <summary>
        /// Both widths default to 250 device-independent units when they are not set.
        /// </summary>
        public static readonly DependencyProperty LabelWidthProperty =
            DependencyProperty.Register("LabelWidth", typeof(double), typeof(CmostPropertyEditor), new UIPropertyMetadata(250.0));


        public static readonly DependencyProperty EditWidthProperty =
            DependencyProperty.Register("EditWidth", typeof(double), typeof(CmostPropertyEditor), new UIPropertyMetadata(250.0));

        public CmostPropertyEditor()
        {
            InitializeComponent();
            // The data context is set on LayoutRoot instead of on the control itself, so a
            // DataContext inherited from the parent is left untouched.
            LayoutRoot.DataContext = this;
        }

        public double LabelWidth
        {
            get { return (double)GetValue(LabelWidthProperty); }
            set { SetValue(LabelWidthProperty, value);  }
        }

        public double EditWidth
        {
            get { return (double)GetValue(EditWidthProperty); }
            set { SetValue(EditWidthProperty, value); }
        }

        /// <summary>
        /// Binds this editor to a property on an object that implements INotifyPropertyChanged and 
        /// show UI elements (label, tooltip, unit) for the property.
        /// </summary>
        public void BindToProperty(INotifyPropertyChanged source, string propName, IEnumerable itemsSource = null, double min = double.NaN, double max = double.NaN, bool canEdit = true)
        {
            // GetProperty returns null when propName does not name a public property of the
            // source's runtime type, so the name must match exactly.
            var prop = source.GetType().GetProperty(propName);

            // set UI
            TextBlockLabel.Text = ReflectionHelper.CmostGetLabel(prop);
            TextBlockUnit.Text = ReflectionHelper.CmostGetUnitString(prop);

            var description = ReflectionHelper.CmostGetDescription(prop);
            if (!string.IsNullOrEmpty(description))
            {
                HelpIcon.Visibility = Visibility.Visible;
                TextBlockToolTip.Text = description;
            }

            // bind to value
            var bind = new Binding(propName)
            {
                Source = source,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            // The order of the checks picks the editor. A bool always gets the check box, even
            // when itemsSource is given. An enum, or any property with an itemsSource, gets the
            // combo box. A double gets the slider only when both min and max are set, so a double
            // with min 0 and max NaN falls through to the text box.
            if (prop.PropertyType == typeof(bool))
            {
                CheckBoxEdit.Visibility = Visibility.Visible;
                CheckBoxEdit.IsEnabled = canEdit;
                CheckBoxEdit.SetBinding(CheckBox.IsCheckedProperty, bind);
            }
            else if (prop.PropertyType.IsEnum || itemsSource != null)
            {
                // A supplied itemsSource takes precedence over the enum's own values.
                ComboBoxEdit.ItemsSource = itemsSource ?? Enum.GetValues(prop.PropertyType);
                ComboBoxEdit.Visibility = Visibility.Visible;
                ComboBoxEdit.IsEnabled = canEdit;
                ComboBoxEdit.SetBinding(ComboBox.SelectedItemProperty, bind);
            }
            else if (prop.PropertyType == typeof(double) && !double.IsNaN(min) && !double.IsNaN(max))
            {
                SliderGrid.Visibility = Visibility.Visible;
                Slider.Minimum = min;
                Slider.Maximum = max;
                Slider.IsEnabled = canEdit;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                Slider.SetBinding(Slider.ValueProperty, bind);

                // The numeric box gets its own binding to the same property, wired to both Value
                // and IntermediateValue, so values pass to the source while typing and the slider
                // follows through the source.
                var editBoxBind = new Binding(propName)
                {
                    Source = source,
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };
                SliderDoubleBox.Minimum = min;
                SliderDoubleBox.Maximum = max;
                SliderDoubleBox.IsEnabled = canEdit;
                // G8 keeps up to eight significant digits, so 0.123456789 shows as 0.12345679.
                SliderDoubleBox.Format = "G8";
                SliderDoubleBox.SetBinding(DoubleEditBox.ValueProperty, editBoxBind);
                SliderDoubleBox.SetBinding(DoubleEditBox.IntermediateValueProperty, editBoxBind);
            }
            else
            {
                TextBoxEdit.Visibility = Visibility.Visible;
                TextBoxEdit.IsEnabled = canEdit;
                TextBoxEdit.SetBinding(TextBox.TextProperty, bind);
            }
        }

        /// <summary>
        /// Sets all five editors, hidden ones included, so callers need not know which editor
        /// BindToProperty showed.
        /// </summary>
        public void SetCanEdit(bool canEdit)
        {
            CheckBoxEdit.IsEnabled = canEdit;
            ComboBoxEdit.IsEnabled = canEdit;
            Slider.IsEnabled = canEdit;
            SliderDoubleBox.IsEnabled = canEdit;
            TextBoxEdit.IsEnabled = canEdit;
        }

    }
}
