/*
 * Code-behind for the preset window: the constructor loads the layout defined in PresetView.xaml
 * through InitializeComponent and adds no logic of its own.
 */
using System.Windows;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace brataVia.Features.Preset
{
    /// <summary>
    ///     Interaction logic for PresetView.xaml
    /// </summary>
    public partial class PresetView : Window
    {
        public PresetView()
        {
            InitializeComponent();
        }
    }
}
