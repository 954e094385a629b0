#region Using Directives

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

#endregion

namespace brataVia.Design.UserControls
{
    /// <summary>
    /// Interaktionslogik für DoubleNumericEntryControl.xaml
    /// </summary>
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public partial class DoubleNumericEntryControl
    {
        private bool mIsIncrementing;
        private double mPreviousValue;
        private readonly DispatcherTimer mTimer = new DispatcherTimer();

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof (double), typeof (DoubleNumericEntryControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty UpdateValueProperty = DependencyProperty.Register(
            "UpdateValue", typeof (double), typeof (DoubleNumericEntryControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue", typeof (double), typeof (DoubleNumericEntryControl), new PropertyMetadata(100.0));

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue", typeof (double), typeof (DoubleNumericEntryControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment", typeof (double), typeof (DoubleNumericEntryControl), new PropertyMetadata(1.0));

        public static readonly DependencyProperty LargeIncrementProperty = DependencyProperty.Register(
            "LargeIncrement", typeof (double), typeof (DoubleNumericEntryControl), new PropertyMetadata(5.0));

        private static readonly int DelayRate = SystemParameters.KeyboardDelay;
        private static readonly int RepeatSpeed = Math.Max(1, SystemParameters.KeyboardSpeed);

        public DoubleNumericEntryControl()
        {
            InitializeComponent();
            input.PreviewTextInput += InputPreviewTextInput;
            input.PreviewKeyDown += InputPreviewKeyDown;
            input.GotFocus += InputGotFocus;
            input.LostFocus += InputLostFocus;

            buttonIncrement.PreviewMouseLeftButtonDown += ButtonIncrementPreviewMouseLeftButtonDown;
            buttonIncrement.PreviewMouseLeftButtonUp += ButtonIncrementPreviewMouseLeftButtonUp;

            buttonDecrement.PreviewMouseLeftButtonDown += ButtonDecrementPreviewMouseLeftButtonDown;
            buttonDecrement.PreviewMouseLeftButtonUp += ButtonDecrementPreviewMouseLeftButtonUp;

            mTimer.Tick += TimerTick;
        }

        public double Value
        {
            get { return (double) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double UpdateValue
        {
            get { return (double) GetValue(UpdateValueProperty); }
            set { SetValue(UpdateValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double) GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public double MinValue
        {
            get { return (double) GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double Increment
        {
            get { return (double) GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public double LargeIncrement
        {
            get { return (double) GetValue(LargeIncrementProperty); }
            set { SetValue(LargeIncrementProperty, value); }
        }

        private void ButtonIncrementPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            buttonIncrement.CaptureMouse();
            mTimer.Interval = TimeSpan.FromMilliseconds((DelayRate + 1)*250);
            //initial delay follows the system keyboard delay setting
            mTimer.Start();
            mIsIncrementing = true;
        }

        private void ButtonIncrementPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mTimer.Stop();
            buttonIncrement.ReleaseMouseCapture();
            IncrementValue();
            SetUpdateValue();
        }

        private void ButtonDecrementPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            buttonDecrement.CaptureMouse();
            mTimer.Interval = TimeSpan.FromMilliseconds((DelayRate + 1)*250);
            //initial delay follows the system keyboard delay setting
            mTimer.Start();
            mIsIncrementing = false;
        }

        private void ButtonDecrementPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mTimer.Stop();
            buttonDecrement.ReleaseMouseCapture();
            DecrementValue();
            SetUpdateValue();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            if (mIsIncrementing)
                IncrementValue();
            else
                DecrementValue();
            mTimer.Interval = TimeSpan.FromMilliseconds(1000.0/RepeatSpeed);
        }

        private void InputGotFocus(object sender, RoutedEventArgs e)
        {
            mPreviousValue = Value;
        }

        private void InputLostFocus(object sender, RoutedEventArgs e)
        {
            double result;
            if (Double.TryParse(input.Text, out result))
            {
                if (result > MaxValue)
                    result = MaxValue;
                else if (result < MinValue)
                    result = MinValue;
            }
            else
                result = mPreviousValue;
            input.Text = result.ToString();
        }

        private static void InputPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //restrict non-numeric values
            if (!IsNumericInput(e.Text))
                e.Handled = true;
        }

        private static bool IsNumericInput(IEnumerable<char> text)
        {
            foreach (char c in text)
            {
                if (c == '.')
                    continue;
                if (c == '-')
                    continue;
                if (!Char.IsDigit(c))
                    return false;
            }
            return true;
        }

        private void InputPreviewKeyDown(object sender, KeyEventArgs e)
        {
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
                case Key.Enter:
                {
                    var textBox = sender as TextBox;
                    e.Handled = true;
                    BindingExpression bindingExp = textBox.GetBindingExpression(TextBox.TextProperty);
                    bindingExp.UpdateSource();
                    break;
                }
                case Key.Right:
                    break;
            }
            SetUpdateValue();
        }

        private void SetUpdateValue()
        {
            if (Value != UpdateValue)
            {
                UpdateValue = Math.Round(Value, 1);
            }
        }

        private void IncrementValue()
        {
            Value = Math.Round(Math.Min(Value + Increment, MaxValue), 1);
        }

        private void DecrementValue()
        {
            Value = Math.Round(Math.Max(Value - Increment, MinValue), 1);
        }
    }
}
