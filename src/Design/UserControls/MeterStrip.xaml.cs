/*
 * Attaches the host-supplied level and channel-name bindings to the meter and its label when the
 * control loads. Both bindings must be set beforehand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace brataVia.Design.UserControls
{
    public partial class MeterStrip
    {
        public MeterStrip()
        {
            InitializeComponent();
            Loaded += ControlLoaded;
        }

        public Binding ChannelNameBinding { get; set; }
        public Binding LevelBinding { get; set; }

        /// <summary>
        /// Runs on every Loaded event, so the bindings are applied again each time the control is
        /// re-added.
        /// </summary>
        void ControlLoaded(object sender, RoutedEventArgs e)
        {
            meterLevel.SetBinding(MeterControl.LevelProperty, LevelBinding);
            channelName.SetBinding(TextBlock.TextProperty, ChannelNameBinding);
        }
    }
}
