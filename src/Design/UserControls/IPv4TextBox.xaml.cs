/*
 * Edits an IPv4 address as four text boxes, one per octet, and lets the keyboard move between them
 * as if they were one field. PreviewTextInput drops keystrokes that are not digits. TextChanged
 * rolls a box back to its last accepted text when its value stops being a number from 0 to 255,
 * and the arrow-key and auto-advance logic moves focus between boxes. The mTmp field holds that
 * last accepted text and is shared by all four boxes, so GotFocus refreshes it before editing
 * starts. Address joins the boxes with dots to read a value and splits on dots to write one.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace brataVia.Design.UserControls
{
    public partial class IPv4TextBox
    {
        #region Delegates

        /// <summary>
        /// Lets SetIPAddress call itself again through Dispatcher.Invoke when it is called from a
        /// thread that does not own the control.
        /// </summary>
        private delegate void SetIPAddressDelegate(IPAddress value);

        #endregion

        private string mTmp;

        public IPv4TextBox()
        {
            InitializeComponent();
            mTmp = string.Empty;
        }

        [System.ComponentModel.Browsable(false)]
        public IPAddress Address
        {
            get
            {
                // Throws a FormatException when the joined text is not a valid address, for
                // example when an octet was left empty during editing.
                return IPAddress.Parse(tB_Octet0.Text + "." +
                                       tB_Octet1.Text + "." +
                                       tB_Octet2.Text + "." +
                                       tB_Octet3.Text);
            }
            set { SetIPAddress(value); }
        }

        public event IPv4AddressChangedEventHandler AddressChanged;

        private void SetIPAddress(IPAddress value)
        {
            // Text boxes may only be touched on their dispatcher thread, so other callers are
            // marshalled there, and Dispatcher.Invoke blocks until the update finishes.
            if (Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                // Expects an IPv4 address: a value that prints as fewer than four dotted parts
                // makes the index reads below throw.
                var tmp = value.ToString().Split(new[] {'.'}, 4);
                tB_Octet0.Text = tmp[0];
                tB_Octet1.Text = tmp[1];
                tB_Octet2.Text = tmp[2];
                tB_Octet3.Text = tmp[3];
                UpdateLayout();
            }
            else
            {
                var set = new SetIPAddressDelegate(SetIPAddress);
                Dispatcher.Invoke(DispatcherPriority.Normal, set, value);
            }
        }

        private void TbOctetGotFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox) sender;
            mTmp = tb.Text;
            tb.SelectAll();
        }

        private void TbOctetLostFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox) sender;
            if (string.IsNullOrEmpty(tb.Text))
            {
                tb.Text = "0";
                tb.Focus();
            }
        }

        private void TbOctetTextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = (TextBox) sender;
            if (string.IsNullOrEmpty(tb.Text))
            {
                // An empty box is allowed while typing and becomes the new rollback value;
                // LostFocus later fills it with 0.
                mTmp = tb.Text;
                return;
            }

            var result = tb.Text.Aggregate(true, (current, t) => current && char.IsDigit(t));
            byte val;
            // Check is text is a valid IP. If not, return text to previous value
            if (byte.TryParse(tb.Text, out val) == false || result == false)
            {
                // Example: typing 6 after 25 gives 256, which fails byte.TryParse, so the box
                // returns to 25 with the caret at the end.
                tb.Text = mTmp;
                tb.CaretIndex = tb.Text.Length;
            }
            else
            {
                mTmp = tb.Text; // Sets last value to current value

                // Three characters is the longest valid octet, so a caret at index 3 means the box
                // is full and focus advances; the last box has nowhere to go.
                if (tb.CaretIndex == 3 && tb.Name != "tB_Octet3")
                {
                    tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                }
                
                if (AddressChanged != null)
                {
                    // Raised with null event args on every accepted edit, not only when the parsed
                    // address differs.
                    AddressChanged(this, null);
                }
            }
        }

        private void TbOctetPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var tb = (TextBox) sender;
            // Left at the left edge jumps to the end of the previous box, and Right at the right
            // edge jumps to the start of the next. Handled stops the key from also acting in the
            // new box.
            if ((e.Key == Key.Left) && (tb.CaretIndex == 0) && (tb.Name != "tB_Octet0"))
            {
                tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                if (Keyboard.FocusedElement is TextBox)
                {
                    tb = (TextBox) Keyboard.FocusedElement;
                    tb.CaretIndex = tb.Text.Length;
                }
                e.Handled = true;
            }
            else if ((e.Key == Key.Right) && (tb.CaretIndex == tb.Text.Length) && (tb.Name != "tB_Octet3"))
            {
                tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                if (Keyboard.FocusedElement is TextBox)
                {
                    tb = (TextBox) Keyboard.FocusedElement;
                    tb.CaretIndex = 0;
                }
                e.Handled = true;
            }
        }

        private void TbOctetPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // ReSharper disable UnusedVariable
            var tb = (TextBox) sender;
            // ReSharper restore UnusedVariable
            var result = e.Text.Aggregate(true, (current, t) => current && char.IsDigit(t));
            byte val;
            // Any single digit parses as a byte, so this only filters characters; the 0 to 255
            // range is enforced in TbOctetTextChanged.
            if (byte.TryParse(e.Text, out val) == false)
            {
                result = false;
            }
            if (result == false) { e.Handled = true; }
            
            base.OnPreviewTextInput(e);
        }
    }
}
