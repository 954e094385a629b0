using System.Windows.Controls;

namespace brataVia.Features.OutputChannel
{
    /// <summary>
    ///     Interaction logic for View04.xaml
    /// </summary>
    public partial class View04 : UserControl
    {
        public View04()
        {
            // Builds the controls declared in View04.xaml; named elements stay null until then.
            InitializeComponent();
        }
    }
}
