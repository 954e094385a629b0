/*
 * Connects the bandwidth, amplitude and gain sliders to bindings supplied by the owner of the
 * control. Each binding is made two-way with explicit source updates, so a bound source changes
 * only when a slider is released by mouse or key, or when Return is pressed in a text box. Setup
 * runs on the first Loaded event, so all three binding properties must be assigned before the
 * control loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace brataVia.Design.UserControls
{
    public partial class ParametricFilterUserControl
    {
        public ParametricFilterUserControl()
        {
            InitializeComponent();
            // Loaded can fire more than once, for example after the control is removed and
            // re-added; InitCalled limits setup to the first time.
            Loaded += ControlLoaded;
        }

        /// <summary>
        /// These must be non-null by the time Loaded fires, or CreateBindingModes throws.
        /// </summary>
        public Binding BandwidthBinding { get; set; }
        public Binding AmplitudeBinding { get; set; }
        public Binding GainBinding { get; set; }

        #region Control Load

        public bool InitCalled { get; private set; }

        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            if (InitCalled)
                return;
            CreateBindingModes();
            // Modes must be set before SetBinding, because WPF rejects changes to a Binding once
            // it has been used.
            CreateBindings();

            InitCalled = true;
        }

        private void CreateBindingModes()
        {
            BandwidthBinding.Mode = BindingMode.TwoWay;
            BandwidthBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;

            AmplitudeBinding.Mode = BindingMode.TwoWay;
            AmplitudeBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;

            GainBinding.Mode = BindingMode.TwoWay;
            GainBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
        }
        
        private void CreateBindings()
        {
            bandwidth.SetBinding(RangeBase.ValueProperty, BandwidthBinding);
            amplitude.SetBinding(RangeBase.ValueProperty, AmplitudeBinding);
            gain.SetBinding(RangeBase.ValueProperty, GainBinding);
        }

        #endregion

        /// <summary>
        /// On Return, pushes the text box's Text binding to its source. If that source is a Slider,
        /// the slider's own Value binding is pushed on as well, so the typed value reaches the
        /// bound data. Marking the key handled stops further processing of the Return press.
        /// </summary>
        private void KeyDown(object sender, KeyEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb == null)
                return;
            if (e.Key != Key.Return)
            {
                return;
            }
            e.Handled = true;

            var bindingExpression = tb.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression == null)
                return;

            bindingExpression.UpdateSource();
            var sliderInBindingExpression = bindingExpression.DataItem as Slider;
            if (sliderInBindingExpression == null)
                return;
            UpdateSliderValue(sliderInBindingExpression);
        }

        /// <summary>
        /// Pushing only on release keeps a drag from sending every intermediate value.
        /// </summary>
        private void OnLeftMouseButtonReleased(object sender, MouseButtonEventArgs e)
        {
            UpdateSliderValue(sender);
        }

        private void OnPreviewKeyReleased(object sender, KeyEventArgs e)
        {
            UpdateSliderValue(sender);
        }

        /// <summary>
        /// The sender must be a Slider with a binding on Value; otherwise the cast or the
        /// UpdateSource call throws.
        /// </summary>
        private static void UpdateSliderValue(object sender)
        {
            var slider = (Slider)sender;
            slider.GetBindingExpression(RangeBase.ValueProperty).UpdateSource();
        }

    }
}
