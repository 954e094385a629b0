using System.Windows;

namespace brataVia.Features.MainDspPage
{
    /// <summary>
    /// Interaction logic for MainDspView
    /// </summary>
    public partial class MainDspView : Window
    {
        /// <summary>
        /// InitializeComponent loads the XAML, so it must run before named elements are used.
        /// </summary>
        public MainDspView()
        {
            this.InitializeComponent();
        }
    }
}
