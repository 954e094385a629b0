/*
 * Connects the delay and gain sliders to bindings supplied by the host, and sets those bindings to
 * two-way with explicit source updates. The bound source therefore changes only when the user
 * releases the mouse or a key on a slider, or presses Enter in a text box bound to a slider. All
 * wiring happens on the first Loaded event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace brataVia.Design.UserControls
{
    public partial class DelayUserControl
    {
        /// <summary>
        /// Set after the first Loaded is handled, because Loaded fires again each time the control
        /// is re-added to the visual tree.
        /// </summary>
        public bool InitCalled { get; private set; }

        public DelayUserControl()
        {
            InitializeComponent();
            Loaded += ControlLoaded;
        }

        /// <summary>
        /// The host must assign DelayBinding and GainBinding before the control loads, because
        /// CreateBindingModes dereferences them. MaximumBinding keeps whatever mode the host gave
        /// it.
        /// </summary>
        public Binding DelayBinding { get; set; }
        public Binding MaximumBinding { get; set; }
        public Binding GainBinding { get; set; }

        void ControlLoaded(object sender, RoutedEventArgs e)
        {
            if (InitCalled) return;
            // Modes must be set before CreateBindings, because WPF refuses to change a Binding
            // once it is in use.
            CreateBindingModes();
            CreateBindings();
            InitCalled = true;
        }

        void CreateBindingModes()
        {
            DelayBinding.Mode = BindingMode.TwoWay;
            DelayBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            GainBinding.Mode = BindingMode.TwoWay;
            GainBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
        }

        void CreateBindings()
        {
            delay.SetBinding(Slider.ValueProperty, DelayBinding);
            delay.SetBinding(Slider.MaximumProperty, MaximumBinding);
            gain.SetBinding(Slider.ValueProperty, GainBinding);
        }

        /// <summary>
        /// Enter first commits the text box's own binding. If that binding's source is a slider, it
        /// then commits the slider's value to its source.
        /// </summary>
        void KeyDown(object sender, KeyEventArgs e)
        {
            var sliderText = sender as TextBox;
            if (sliderText == null) return;
            if (e.Key != Key.Return) return;
            e.Handled = true;

            var bindingExpression = sliderText.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression == null) return;
            bindingExpression.UpdateSource();
            var slider = bindingExpression.DataItem as Slider;
            if (slider == null) return;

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
            ((Slider)sender).GetBindingExpression(Slider.ValueProperty).UpdateSource();
        }
    }
}
