/*
 * A user control pairing a channel label with a slider. The host supplies the label's text through
 * ChannelNameBinding, and the control attaches it once it has loaded. The release handlers
 * explicitly push the slider's bound Value to its source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace brataVia.Design.UserControls
{
    public partial class GainStrip : UserControl
    {
        /// <summary>
        /// The default is cast to double because the metadata default must match the registered
        /// property type.
        /// </summary>
        public static readonly DependencyProperty ChannelLevelProperty = DependencyProperty.Register("ChannelLevel", typeof (double), typeof (GainStrip), new UIPropertyMetadata((double) 0));
        public GainStrip()
        {
            InitializeComponent();
            // ChannelNameBinding is an ordinary property that a host sets after construction, so
            // the binding can only be applied later, on Loaded.
            Loaded += ControlLoaded;
        }

        public Binding ChannelNameBinding { get; set; }

        public double ChannelLevel
        {
            get { return (double) GetValue(ChannelLevelProperty); }
            set { SetValue(ChannelLevelProperty, value); }
        }

        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            channelName.SetBinding(TextBlock.TextProperty, ChannelNameBinding);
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
            var slider = (Slider) sender;
            // Commits the slider's current Value to its binding source. The sender must be a
            // Slider whose Value is bound, or the cast or the UpdateSource call throws.
            slider.GetBindingExpression(RangeBase.ValueProperty).UpdateSource();
        }
    }
}
