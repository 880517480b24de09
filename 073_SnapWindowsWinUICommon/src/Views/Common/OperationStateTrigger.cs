/*
 * A visual state trigger that is active only while its bound State equals its configured
 * TriggerValue. A change to either property recomputes the comparison, so the order in which the
 * two are set has no effect on the result.
 */
using Microsoft.UI.Xaml;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Views.Common;

public class OperationStateTrigger : StateTriggerBase
{
    public static readonly DependencyProperty StateProperty = DependencyPropertyHelper.CreateDependencyProperty<OperationStateTrigger>(nameof(State), OnStateChanged);
    public static readonly DependencyProperty TriggerValueProperty = DependencyPropertyHelper.CreateDependencyProperty<OperationStateTrigger>(nameof(TriggerValue), OnTriggerValueChanged);

    public OperationState State
    {
        get => (OperationState)GetValue(StateProperty);
        set => SetValue(StateProperty, value);
    }

    public OperationState TriggerValue
    {
        get => (OperationState)GetValue(TriggerValueProperty);
        set => SetValue(TriggerValueProperty, value);
    }

    /// <summary>
    /// For example, if TriggerValue is set first and State later changes to the same value, this
    /// callback activates the trigger. When State moves away again, the same callback deactivates
    /// it.
    /// </summary>
    private static void OnStateChanged(OperationStateTrigger trigger, DependencyPropertyChangedEventArgs args)
    {
        trigger.SetActive(trigger.State == trigger.TriggerValue);
    }

    private static void OnTriggerValueChanged(OperationStateTrigger trigger, DependencyPropertyChangedEventArgs args)
    {
        trigger.SetActive(trigger.State == trigger.TriggerValue);
    }
}
