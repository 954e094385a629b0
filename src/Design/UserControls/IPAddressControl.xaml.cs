/*
 * Filters an address box on every text change. The text is split on dots and at most four parts
 * are kept. A part that is not a number from 0 to 255 loses its last character. The rebuilt string
 * is stored in the Text dependency property, and the caret moves back by however many characters
 * were removed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace brataVia.Design.UserControls
{
    /// <summary>
    /// Interaction logic for IPAddressControl.xaml
    /// </summary>
    public partial class IPAddressControl : UserControl
    {
        public static DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(IPAddressControl));

        public IPAddressControl()
        {
            InitializeComponent();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private void IPBox1TextChanged(object sender, TextChangedEventArgs e)
        {
            string toparse = "";
            string input_string = (sender as TextBox).Text;
            int caret = (sender as TextBox).CaretIndex;

            string[] items = input_string.Split('.');

            if (input_string.Length == 0)
            {
                // Empty input returns early and leaves Text unchanged.
                return;
            }

            int item_count = 0;
            
            foreach (string item in items)
            {
                item_count++;

                if (item.Length!=0 && item_count <= 4)
                {
                    int b = 0;

                    if (int.TryParse(item, out b))
                    {
                        if (b < 0 || b > 255)
                        {
                            // Example: typing "1.300" splits into "1" and "300". Since 300 is over
                            // 255, "30" is kept, Text becomes "1.30", and a caret at 5 moves to 5
                            // - (5 - 4) = 4.
                            toparse += item.Substring(0, item.Length - 1);
                        }
                        else
                        {
                            toparse += item;
                        }
                    }
                    else
                    {
                        toparse += item.Substring(0, item.Length - 1);
                    }
                }

                if (item_count <= 4)
                    toparse += ".";
            }

            this.Text = toparse.Substring(0, toparse.Length - 1);

            (sender as TextBox).CaretIndex = Math.Max(0, caret - (input_string.Length - this.Text.Length));
        }
       
    }
}
