using System.Windows.Controls;

namespace brataVia.Features.OutputChannel
{
    /// <summary>
    ///     Interaction logic for View05.xaml
    /// </summary>
    public partial class View05 : UserControl
    {
        public View05()
        {
            // Builds the controls declared in View05.xaml; named elements stay null until then.
            InitializeComponent();
        }
    }
}
