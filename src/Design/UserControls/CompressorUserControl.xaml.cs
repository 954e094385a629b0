#region #using Directives

using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

#endregion

namespace brataVia.Design.UserControls
{
    /// <summary>
    /// Interaktionslogik für CompressorUserControl.xaml
    /// </summary>
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public partial class CompressorUserControl
    {
        public CompressorUserControl()
        {
            InitializeComponent();
            Loaded += ControlLoaded;
        }

        public bool InitCalled { get; private set; }

        public Binding BypassBinding { get; set; }
        public Binding RegionBinding { get; set; }
        public Binding ReductionBinding { get; set; }
        public Binding ThresholdBinding { get; set; }
        public Binding RatioBinding { get; set; }
        public Binding AttackBinding { get; set; }
        public Binding ReleaseBinding { get; set; }
        public Binding SoftKneeBinding { get; set; }

        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            if (InitCalled)
                return;
            CreateBindingModes();
            CreateBindings();
            InitCalled = true;
        }

        private void CreateBindingModes()
        {
            ThresholdBinding.Mode = BindingMode.TwoWay;
            ThresholdBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            RatioBinding.Mode = BindingMode.TwoWay;
            RatioBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            AttackBinding.Mode = BindingMode.TwoWay;
            AttackBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            ReleaseBinding.Mode = BindingMode.TwoWay;
            ReleaseBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            SoftKneeBinding.Mode = BindingMode.TwoWay;
            SoftKneeBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
        }

        private void CreateBindings()
        {
            bypass.SetBinding(ToggleButton.IsCheckedProperty, BypassBinding);
            region.SetBinding(TextBlock.TextProperty, RegionBinding);
            reduction.SetBinding(TextBlock.TextProperty, ReductionBinding);
            threshold.SetBinding(Slider.ValueProperty, ThresholdBinding);
            ratio.SetBinding(Slider.ValueProperty, RatioBinding);
            attack.SetBinding(Slider.ValueProperty, AttackBinding);
            release.SetBinding(Slider.ValueProperty, ReleaseBinding);
            softKnee.SetBinding(Slider.ValueProperty, SoftKneeBinding);
        }

        private void KeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
                return;

            if (e.Key != Key.Return)
                return;

            e.Handled = true;
            var bindingExp = textBox.GetBindingExpression(TextBox.TextProperty);
            if (bindingExp == null)
                return;

            bindingExp.UpdateSource();

            var slider = bindingExp.DataItem as Slider;
            if (slider == null)
                return;

            UpdateSliderValue(slider);
        }

        private void OnLeftMouseButtonReleased(object sender, MouseButtonEventArgs e)
        {
            UpdateSliderValue(sender);
        }

        private void OnPreviewKeyReleased(object sender, KeyEventArgs e)
        {
            UpdateSliderValue(sender);
        }

        private static void UpdateSliderValue(object sender)
        {
            var slider = (Slider)sender;
            slider.GetBindingExpression(Slider.ValueProperty).UpdateSource();
        }
    }
}
