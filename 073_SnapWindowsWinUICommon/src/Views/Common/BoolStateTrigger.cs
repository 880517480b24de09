/*
 * Drives a visual state from a boolean: the trigger is active exactly when BoolValue equals
 * TriggerValue, and the change callbacks of both properties rerun that comparison, so the state
 * follows a change on either side.
 */
using Microsoft.UI.Xaml;

namespace Snap.Windows.WinUI.Common.Views.Common
{
	public class BoolStateTrigger : StateTriggerBase
	{
		public BoolStateTrigger()
		{
			// Sets the first active state from the properties' starting values, because no change
			// callback has run yet.
			SetActive(BoolValue == TriggerValue);
		}

		public bool BoolValue
		{
			get => (bool)GetValue(BoolProperty);
			set => SetValue(BoolProperty, value);
		}

		public bool TriggerValue
		{
			get => (bool)GetValue(TriggerValueProperty);
			set => SetValue(TriggerValueProperty, value);
		}

		public static readonly DependencyProperty BoolProperty = DependencyPropertyHelper.CreateDependencyProperty<BoolStateTrigger>(
			nameof(BoolValue),
			OnStateChanged);

		private static void OnStateChanged(BoolStateTrigger trigger, DependencyPropertyChangedEventArgs args)
		{
			trigger.SetActive(trigger.BoolValue == trigger.TriggerValue);
		}

		public static readonly DependencyProperty TriggerValueProperty = DependencyPropertyHelper.CreateDependencyProperty<BoolStateTrigger>(
			nameof(TriggerValue),
			OnTriggerValueChanged);

		private static void OnTriggerValueChanged(BoolStateTrigger trigger, DependencyPropertyChangedEventArgs args)
		{
			trigger.SetActive(trigger.BoolValue == trigger.TriggerValue);
		}
	}
}
