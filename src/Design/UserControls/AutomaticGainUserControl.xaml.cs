/*
 * Attaches host-supplied bindings to the named toggle buttons, sliders and gain text block once
 * the control first loads. It commits slider values to their sources only on explicit user
 * actions. The host sets the eight Binding properties after construction. ControlLoaded then makes
 * the five slider bindings two-way with explicit updates and applies all eight. After that,
 * mouse-button release, key release and Return in a bound text box each call UpdateSource, so a
 * drag pushes one final value rather than every intermediate one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace brataVia.Design.UserControls
{
	public partial class AutomaticGainUserControl
	{
		public AutomaticGainUserControl()
		{
			InitializeComponent();
			// Deferred to Loaded because the Binding properties are still unset while the
			// constructor runs.
			Loaded += ControlLoaded;
		}

		public Binding BypassBinding { get; set; }

		public Binding ResponseTimeBinding { get; set; }

		public Binding RecoveryTimeBinding { get; set; }

		public Binding ThresholdLevelBinding { get; set; }

		public Binding MaxGainBinding { get; set; }

		public Binding TargetLevelBinding { get; set; }

		public Binding GainBinding { get; set; }

		public Binding GainRecoveryEnableBinding { get; set; }

		public bool InitCalled { get; private set; }

		private void ControlLoaded(object sender, RoutedEventArgs e)
		{
			// Loaded can fire again when the control re-enters a visual tree, and WPF rejects
			// changes to a Binding already in use, so setup runs only once.
			if (InitCalled)
			{
				return;
			}

			CreateBindingModes();
			CreateBindings();
			InitCalled = true;
		}

		/// <summary>
		/// All five slider bindings must be non-null here; the bypass, gain and gain-recovery
		/// bindings keep whatever mode the host gave them.
		/// </summary>
		private void CreateBindingModes()
		{
			ResponseTimeBinding.Mode = BindingMode.TwoWay;
			ResponseTimeBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
			RecoveryTimeBinding.Mode = BindingMode.TwoWay;
			RecoveryTimeBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
			ThresholdLevelBinding.Mode = BindingMode.TwoWay;
			ThresholdLevelBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
			MaxGainBinding.Mode = BindingMode.TwoWay;
			MaxGainBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
			TargetLevelBinding.Mode = BindingMode.TwoWay;
			TargetLevelBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
		}

		private void CreateBindings()
		{
			bypass.SetBinding(ToggleButton.IsCheckedProperty, BypassBinding);
			response_time.SetBinding(Slider.ValueProperty, ResponseTimeBinding);
			recovery_time.SetBinding(Slider.ValueProperty, RecoveryTimeBinding);
			threshold_level.SetBinding(Slider.ValueProperty, ThresholdLevelBinding);
			max_gain.SetBinding(Slider.ValueProperty, MaxGainBinding);
			target_level.SetBinding(Slider.ValueProperty, TargetLevelBinding);
			gain.SetBinding(TextBlock.TextProperty, GainBinding);
			gain_recovery_enable.SetBinding(ToggleButton.IsCheckedProperty, GainRecoveryEnableBinding);
		}

		private void KeyDown(object sender, KeyEventArgs e)
		{
			TextBox textBox = sender as TextBox;

			if (textBox == null)
			{
				return;
			}

			if (e.Key != Key.Return)
			{
				return;
			}

			e.Handled = true;

			BindingExpression bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);

			if (bindingExpression == null)
			{
				return;
			}

			// Commits the typed text; if that text box is bound to a slider, the slider's own
			// binding is then committed as well.
			bindingExpression.UpdateSource();
			Slider slider = bindingExpression.DataItem as Slider;

			if (slider == null)
			{
				return;
			}

			UpdateSliderValue(slider);
		}

		private void OnLeftMouseButtonReleased(object sender, MouseButtonEventArgs e)
		{
			UpdateSliderValue(sender);
		}

		private void OnPreviewKeyReleased(object sender, KeyEventArgs e)
		{
			UpdateSliderValue(sender);
		}

		private static void UpdateSliderValue(object sender)
		{
			((Slider)sender).GetBindingExpression(RangeBase.ValueProperty).UpdateSource();
		}
	}
}
