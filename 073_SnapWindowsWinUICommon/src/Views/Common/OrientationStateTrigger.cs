using System;
using Windows.System;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Snap.Windows.WinUI.Common.Views.Common;

/// <summary>
/// Represents a trigger that activates when the trigger value matches the trigger setting.
/// </summary>
public class OrientationStateTrigger : StateTriggerBase
{
    /// <summary>
    /// <see cref="DependencyProperty"/> for <see cref="OrientationValue"/>.
    /// </summary>
    public static readonly DependencyProperty OrientationProperty =
        DependencyPropertyHelper.CreateDependencyProperty<OrientationStateTrigger>("OrientationValue", new Action<OrientationStateTrigger, DependencyPropertyChangedEventArgs>(OnStateChanged));

    /// <summary>
    /// <see cref="DependencyProperty"/> for <see cref="TriggerValue"/>.
    /// </summary>
    public static readonly DependencyProperty TriggerValueProperty =
        DependencyPropertyHelper.CreateDependencyProperty<OrientationStateTrigger>("TriggerValue", new Action<OrientationStateTrigger, DependencyPropertyChangedEventArgs>(OnTriggerValueChanged));

    /// <summary>
    /// Initializes a new instance of the <see cref="OrientationStateTrigger"/> class.
    /// </summary>
    public OrientationStateTrigger() => base.SetActive(this.OrientationValue == this.TriggerValue);

    /// <summary>
    /// Gets/sets the value to compare the <see cref="TriggerValue"/> against.
    /// </summary>
    public Orientation OrientationValue
    {
        // This unboxes the stored value, so the cast throws if anything other than an Orientation
        // is stored in this property.
        get => (Orientation)base.GetValue(OrientationProperty);
        set => base.SetValue(OrientationProperty, value);
    }

    /// <summary>
    /// Gets/sets the value that activates the trigger when
    /// <see cref="OrientationValue"/> matches it.
    /// </summary>
    public Orientation TriggerValue
    {
        get => (Orientation)base.GetValue(TriggerValueProperty);
        set => base.SetValue(TriggerValueProperty, value);
    }

    /// <summary>
    /// Represents the method that will perform an action when the changed property has a different value.
    /// </summary>
    /// <param name="trigger">The instance of <see cref="OrientationStateTrigger"/>.</param>
    /// <param name="args">The instance of <see cref="DependencyPropertyChangedEventArgs"/>.</param>
    static void OnStateChanged(OrientationStateTrigger trigger, DependencyPropertyChangedEventArgs args)
    {
        // Either property changing re-runs this comparison, so the active state follows the
        // current pair whichever was set last. The constructor applies the same rule to the
        // initial values.
        trigger.SetActive(trigger.OrientationValue == trigger.TriggerValue);
    }

    /// <summary>
    /// Represents the method that will perform an action when the changed property has a different value.
    /// </summary>
    /// <param name="trigger">The instance of <see cref="OrientationStateTrigger"/>.</param>
    /// <param name="args">The instance of <see cref="DependencyPropertyChangedEventArgs"/>.</param>
    static void OnTriggerValueChanged(OrientationStateTrigger trigger, DependencyPropertyChangedEventArgs args)
    {
        // This must stay identical to OnStateChanged, or the state would depend on which property
        // changed last.
        trigger.SetActive(trigger.OrientationValue == trigger.TriggerValue);
    }
}
