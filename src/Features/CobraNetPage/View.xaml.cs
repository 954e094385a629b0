/*
 * Window that stops its view model's timer when closing and commits a text box's bound text when
 * Return is pressed.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace brataVia.Features.CobraNetPage
{
    public partial class View
    {
        public View()
        {
            InitializeComponent();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            ((ViewModel)DataContext).DisableTimer();
            base.OnClosing(e);
        }

        private void HandleKeyDownEvent(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;

            if (e.Key != Key.Return)
                return;

            // Return is marked handled before the sender check, so it stops here even when the
            // sender is not a text box.
            e.Handled = true;

            if (textBox == null)
                return;

            var expresion = textBox.GetBindingExpression(TextBox.TextProperty);
            
            if (expresion != null) 
                expresion.UpdateSource();
        }
    }
}
