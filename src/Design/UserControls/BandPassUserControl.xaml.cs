/*
 * Connects a band-pass control's bypass toggle and gain and frequency sliders to bindings supplied
 * from outside, applying them once when the control first loads. Gain and frequency are set to
 * two-way with explicit source updates. Their sources change only when the left mouse button or a
 * key is released on a slider, or when Return is pressed in a text box bound to a slider.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace brataVia.Design.UserControls
{
    public partial class BandPassUserControl
    {
        /// <summary>
        /// All three bindings must be assigned before the control loads, since they are used
        /// without null checks.
        /// </summary>
        public Binding BypassBinding { get; set; }
        public Binding GainBinding { get; set; }
        public Binding FrequencyBinding { get; set; }
        public bool InitCalled { get; private set; }

        public BandPassUserControl()
        {
            InitializeComponent();

            Loaded += ControlLoaded;
        }

        void ControlLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, and this flag
            // keeps the bindings from being applied twice.
            if (InitCalled)
                return;

            // Modes must be set before SetBinding, because WPF rejects changes to a Binding once
            // it is in use.
            CreateBindingModes();
            CreateBindings();

            InitCalled = true;
        }

        void CreateBindingModes()
        {
            GainBinding.Mode = BindingMode.TwoWay;
            GainBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            FrequencyBinding.Mode = BindingMode.TwoWay;
            FrequencyBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
        }

        void CreateBindings()
        {
            bypass.SetBinding(ToggleButton.IsCheckedProperty, BypassBinding);
            gain.SetBinding(RangeBase.ValueProperty, GainBinding);
            frequency.SetBinding(RangeBase.ValueProperty, FrequencyBinding);
        }

        void KeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;

            if (textBox == null)
                return;

            if (e.Key != Key.Return)
                return;

            e.Handled = true;

            var expression = textBox.GetBindingExpression(TextBox.TextProperty);

            if (expression == null)
                return;

            expression.UpdateSource();

            // The text box is bound to a slider, so once its text reaches the slider, the slider's
            // own binding is pushed too.
            var slider = expression.DataItem as Slider;

            if (slider == null)
                return;

            UpdateSliderValue(slider);
        }

        void OnLeftMouseButtonReleased(object sender, MouseButtonEventArgs e)
        {
            UpdateSliderValue(sender);
        }

        void OnPreviewKeyReleased(object sender, KeyEventArgs e)
        {
            UpdateSliderValue(sender);
        }

        /// <summary>
        /// Throws if the sender is not a Slider or its Value has no binding.
        /// </summary>
        static void UpdateSliderValue(object sender)
        {
            ((Slider)sender).GetBindingExpression(RangeBase.ValueProperty).UpdateSource();
        }
    }
}
