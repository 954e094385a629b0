using System.Windows;

namespace brataVia.Features.OutputChannel
{
    /// <summary>
    /// Interaction logic for View03
    /// </summary>
    public partial class View03 
    {
        /// <summary>
        /// InitializeComponent loads the XAML, so it must run before named elements are used.
        /// </summary>
        public View03()
        {
            this.InitializeComponent();
        }

        
    }
}
