/*
 * Code-behind that pushes edited values from the automixer's text boxes and sliders into their
 * bindings at chosen moments. Pressing Enter in a text box commits its Text binding and, when that
 * binding's data item is a Slider, commits the slider's Value binding too. Releasing the mouse
 * button or a key on a slider commits its Value binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace brataVia.Features.Automixer
{
    /// <summary>
    /// Interaction logic for AutomixerView.xaml
    /// </summary>
    public partial class AutomixerView
    {
        public AutomixerView()
        {
            InitializeComponent();
        }

        private void KeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            if(textBox == null) { return;}
            if (e.Key != Key.Return) { return; }
            
            e.Handled = true;
            var bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression == null) { return; }

            bindingExpression.UpdateSource();
            var slider = bindingExpression.DataItem as Slider;
            if(slider== null) { return;}
            UpdateSliderValue(slider);
        }

        private void OnLeftMouseButtonReleased(Object sender,MouseButtonEventArgs e)
        {
            UpdateSliderValue(sender);
        }

        private void OnPreviewKeyReleased(Object sender, KeyEventArgs e)
        {
            UpdateSliderValue(sender);
        }

        private static void UpdateSliderValue(Object sender)
        {
            // sender must be a Slider with a binding on Value; otherwise the cast or UpdateSource
            // throws.
            var be = ((Slider)sender).GetBindingExpression(Slider.ValueProperty);
            be.UpdateSource();
        }
    }
}
