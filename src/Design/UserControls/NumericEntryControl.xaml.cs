/*
 * Implements a spin box over an integer Value bounded by MinValue and MaxValue. Pressing an arrow
 * button captures the mouse and starts a timer. Each tick steps Value by Increment in the held
 * direction, first after the keyboard repeat delay and then at the keyboard repeat rate. Releasing
 * the button stops the timer and applies one more step. Typed characters are limited to digits,
 * dots and minus signs. On focus loss the text is parsed and clamped, falling back to the value
 * held when focus arrived.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace brataVia.Design.UserControls
{
    /// <summary>
    /// Interaction logic for NumericEntryControl.xaml
    /// </summary>
    public partial class NumericEntryControl : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int),
            typeof(NumericEntryControl), new PropertyMetadata(0));

        /// <summary>
        /// Lags behind Value: only SetUpdateValue writes it, after a button release or a key press.
        /// Timer ticks change Value alone, so UpdateValue stays put during a held press.
        /// </summary>
        public static readonly DependencyProperty UpdateValueProperty =
            DependencyProperty.Register("UpdateValue", typeof(int),
            typeof(NumericEntryControl), new PropertyMetadata(0));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(int),
            typeof(NumericEntryControl), new PropertyMetadata(100));

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(int),
            typeof(NumericEntryControl), new PropertyMetadata(0));

        public static readonly DependencyProperty IncrementProperty =
            DependencyProperty.Register("Increment", typeof(int),
            typeof(NumericEntryControl), new PropertyMetadata(1));

        public static readonly DependencyProperty LargeIncrementProperty =
            DependencyProperty.Register("LargeIncrement", typeof(int),
            typeof(NumericEntryControl), new PropertyMetadata(5));


        /// <summary>
        /// Drives auto-repeat while a button is held. Its Interval is reset on each press and again
        /// on each tick.
        /// </summary>
        readonly DispatcherTimer mTimer = new DispatcherTimer();
        /// <summary>
        /// Direction for timer ticks, set by whichever button was pressed last.
        /// </summary>
        bool mIsIncrementing;
        /// <summary>
        /// Value at the moment the text box gained focus. It is restored on focus loss when the
        /// typed text does not parse.
        /// </summary>
        int mPreviousValue;

        // time between first incrementation and beginning fast repeat
        static readonly int DelayRate = SystemParameters.KeyboardDelay;

        // max number of repetitions per second
        static readonly int RepeatSpeed = Math.Max(1, SystemParameters.KeyboardSpeed); 


        public NumericEntryControl()
        {
            InitializeComponent();

            input.PreviewTextInput += input_PreviewTextInput;
            input.GotFocus += input_GotFocus;
            input.LostFocus += input_LostFocus;

            buttonIncrement.PreviewMouseLeftButtonDown += buttonIncrement_PreviewMouseLeftButtonDown;
            buttonIncrement.PreviewMouseLeftButtonUp += buttonIncrement_PreviewMouseLeftButtonUp;

            buttonDecrement.PreviewMouseLeftButtonDown += buttonDecrement_PreviewMouseLeftButtonDown;
            buttonDecrement.PreviewMouseLeftButtonUp += buttonDecrement_PreviewMouseLeftButtonUp;

            mTimer.Tick += _timer_Tick;
        }

        #region Properties

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int UpdateValue
        {
            get { return (int)GetValue(UpdateValueProperty); }
            set { SetValue(UpdateValueProperty, value); }
        }

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public int Increment
        {
            get { return (int)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public int LargeIncrement
        {
            get { return (int)GetValue(LargeIncrementProperty); }
            set { SetValue(LargeIncrementProperty, value); }
        }

        #endregion

        #region Events

        private void buttonIncrement_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps the button-up event coming to this button even if the
            // pointer leaves it, and that event is what stops the timer.
            buttonIncrement.CaptureMouse();
            // The first tick waits for the keyboard delay setting: a setting of 1 gives (1 + 1) *
            // 250 = 500 ms.
            mTimer.Interval = TimeSpan.FromMilliseconds((DelayRate + 1) * 250);
            mTimer.Start();
            mIsIncrementing = true;
        }

        private void buttonIncrement_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release always applies one step. A quick click, released before the first tick,
            // therefore moves Value by exactly one Increment.
            mTimer.Stop();
            buttonIncrement.ReleaseMouseCapture();
            IncrementValue();
            SetUpdateValue();
        }

        private void buttonDecrement_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            buttonDecrement.CaptureMouse();
            mTimer.Interval = TimeSpan.FromMilliseconds((DelayRate + 1) * 250);
            mTimer.Start();
            mIsIncrementing = false;
        }

        private void buttonDecrement_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mTimer.Stop();
            buttonDecrement.ReleaseMouseCapture();
            DecrementValue();
            SetUpdateValue();
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            if (mIsIncrementing)
                IncrementValue();
            else
                DecrementValue();

            // Later ticks come at the repeat rate: a RepeatSpeed of 20 gives 1000 / 20 = 50 ms per
            // step. RepeatSpeed is at least 1, so this never divides by zero.
            mTimer.Interval = TimeSpan.FromMilliseconds(1000.0 / RepeatSpeed);
        }

        private void input_GotFocus(object sender, RoutedEventArgs e)
        {
            mPreviousValue = Value;
        }

        private void input_LostFocus(object sender, RoutedEventArgs e)
        {
            int value = 0;
            // Parsed text is clamped to the range. With the default 0 to 100, "250" becomes "100".
            // Text that fails to parse, such as "-" or "1.5", reverts to the value saved on focus.
            if (Int32.TryParse(input.Text, out value))
            {
                if (value > MaxValue)
                    value = MaxValue;
                else if (value < MinValue)
                    value = MinValue;
            }
            else
                value = mPreviousValue;

            // Only the text is rewritten here; this handler does not assign Value.
            input.Text = value.ToString();
        }

        private void input_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed characters before they reach the text box.
            if (!IsNumericInput(e.Text))
                e.Handled = true;
        }

        private static bool IsNumericInput(string text)
        {
            // Dots and minus signs pass anywhere in the text, so "1-2" can be typed; the parse on
            // focus loss then reverts it.
            foreach (char ch in text)
                if (ch == '.' || ch == '-')
                    continue;
                else if (!Char.IsDigit(ch))
                    return false;

            return true;
        }

        private void input_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down step by Increment, and PageUp and PageDown by LargeIncrement, each
            // clamped to MinValue..MaxValue.
            switch (e.Key)
            {
                case Key.Up:
                    IncrementValue();
                    break;
                case Key.Down:
                    DecrementValue();
                    break;
                case Key.PageUp:
                    Value = Math.Min(Value + LargeIncrement, MaxValue);
                    break;
                case Key.PageDown:
                    Value = Math.Max(Value - LargeIncrement, MinValue);
                    break;
                case Key.Return:    // make new text persistant
                    TextBox source = sender as TextBox;
                    e.Handled = true;
                    // Pushing the text binding to its source commits the typed text. Marking e
                    // handled keeps Return from going further.
                    BindingExpression be = source.GetBindingExpression(TextBox.TextProperty);
                    be.UpdateSource();
                    break;
                case Key.Right:
                    break;
            }

            // Runs after every key, including unlisted ones, so UpdateValue catches up with Value
            // whatever changed it.
            SetUpdateValue();
        }
        #endregion

        private void SetUpdateValue()
        {
            if (Value != UpdateValue)
                UpdateValue = Value;
        }

        private void IncrementValue()
        {
            // Math.Min caps the step: Value 98, Increment 5 and MaxValue 100 give 100.
            Value = Math.Min(Value + Increment, MaxValue);
        }

        private void DecrementValue()
        {
            Value = Math.Max(Value - Increment, MinValue);
        }
    }
}
