/*
 * A channel row for the gated automixer whose bindings come from outside through four Binding
 * properties and are attached to the named child elements when the control loads. The bindings
 * must therefore be assigned before Loaded fires, or they are not applied. KeyDown commits a text
 * box's edited text to its source when Return is pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using brataVia.Design.UserControls;

namespace brataVia.Features.Automixer
{
    /// <summary>
    /// Interaction logic for GatedAutoMixerChannelUserControl.xaml
    /// </summary>
    public partial class GatedAutoMixerChannelUserControl : UserControl
    {
        public GatedAutoMixerChannelUserControl()
        {
            InitializeComponent();
            Loaded += ControlLoaded;
        }

        public Binding ChannelNameBinding { get; set; }

        public Binding PriorityBinding { get; set; }

        public Binding BypassBinding { get; set; }

        public Binding LedBinding { get; set; }

        /// <summary>
        /// Loaded can fire again when the control is removed and re-added to the tree, and each
        /// time it fires the current Binding properties are applied again.
        /// </summary>
        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            channelName.SetBinding(TextBlock.TextProperty, ChannelNameBinding);
            priority.SetBinding(TextBox.TextProperty, PriorityBinding);
            bypass.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, BypassBinding);
            led.SetBinding(LedControl.StateProperty, LedBinding);
        }

        private void KeyDown(object sender, KeyEventArgs e)
        {
            var target = sender as TextBox;

            if (target == null)
            {
                return;
            }

            if (e.Key != Key.Return)
            {
                return;
            }

            // Marking Return handled stops it from reaching other handlers. UpdateSource then
            // commits the text at once instead of waiting for the binding's own trigger, which for
            // TextBox.Text defaults to losing focus.
            e.Handled = true;

            var item = target.GetBindingExpression(TextBox.TextProperty);

            if (item != null)
            {
                item.UpdateSource();
            }
        }
    }
}
