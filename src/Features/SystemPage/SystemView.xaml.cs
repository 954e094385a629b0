using System.Windows;

namespace brataVia.Features.SystemPage
{
    /// <summary>
    ///     Interaction logic for SystemView.xaml
    /// </summary>
    public partial class SystemView : Window
    {
        public SystemView()
        {
            // Builds the window content declared in SystemView.xaml; named elements stay null
            // until then.
            InitializeComponent();
        }
    }
}
