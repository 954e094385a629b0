using System.Windows;

namespace brataVia
{
    /// <summary>
    ///     Interaction logic for ShellView.xaml
    /// </summary>
    public partial class ShellView
    {
        /// <summary>
        /// No base type is declared here, so it comes from ShellView.xaml's root element.
        /// </summary>
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
