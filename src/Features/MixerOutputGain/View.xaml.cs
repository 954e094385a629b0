using System.Windows.Controls;

namespace brataVia.Features.MixerOutputGain
{
    /// <summary>
    ///     Interaction logic for View.xaml
    /// </summary>
    public partial class View : UserControl
    {
        public View()
        {
            // Builds the controls declared in View.xaml; named elements stay null until then.
            InitializeComponent();
        }
    }
}
