/*
 * A WPF user control that exposes four string dependency properties, DisplayName, Maximum, Value
 * and Minimum, so they can be data-bound, styled or animated. Each CLR property is a thin wrapper
 * over GetValue and SetValue on its registered property, and no value is kept in a backing field.
 * Until something sets them, DisplayName reads "N/A" and the other three read "---", taken from
 * their metadata defaults.
 */
using System.Windows;
using System.Windows.Controls;

namespace brataVia.Design.UserControls
{
    /// <summary>
    /// Interaction logic for DisplayControl.xaml
    /// </summary>
    public partial class DisplayControl : UserControl
    {
        /// <summary>
        /// The registered name must match the CLR wrapper's name, and the owner type ties the
        /// property to this control, so XAML can resolve DisplayName as a dependency property of
        /// DisplayControl.
        /// </summary>
        public static readonly DependencyProperty DisplayNameProperty =
                DependencyProperty.Register("DisplayName", typeof(string), typeof(DisplayControl), new UIPropertyMetadata("N/A"));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(string), typeof(DisplayControl), new UIPropertyMetadata("---"));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(DisplayControl), new UIPropertyMetadata("---"));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(string), typeof(DisplayControl), new UIPropertyMetadata("---"));

        public DisplayControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keep the wrappers to GetValue and SetValue alone, because XAML and bindings set the
        /// dependency property directly and bypass these setters.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return (string)GetValue(DisplayNameProperty);
            }
            set
            {
                SetValue(DisplayNameProperty, value);
            }
        }

        public string Maximum
        {
            get
            {
                return (string)GetValue(MaximumProperty);
            }
            set
            {
                SetValue(MaximumProperty, value);
            }
        }

        public string Value
        {
            get
            {
                return (string)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public string Minimum
        {
            get
            {
                return (string)GetValue(MinimumProperty);
            }
            set
            {
                SetValue(MinimumProperty, value);
            }
        }
    }
}
