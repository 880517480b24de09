using Microsoft.UI.Xaml;
using Snap.Core.Services;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload
{
    /// <summary>
    /// A state trigger that is active while InstallState equals a recorded value in the trigger.
    /// </summary>
    public class InstallStateTrigger : StateTriggerBase
    {
        #region Public Properties

        /// <summary>
        /// Reflects the current install state in play
        /// </summary>
        public static readonly DependencyProperty InstallStateProperty =
            DependencyPropertyHelper
                .CreateDependencyProperty<InstallStateTrigger>(
                    nameof(InstallState),
                    OnStateChanged);

        /// <summary>
        /// Use this to record the value to trigger on.
        /// </summary>
        public static readonly DependencyProperty TriggerValueProperty =
            DependencyPropertyHelper
                .CreateDependencyProperty<InstallStateTrigger>(
                    nameof(TriggerValue),
                    OnTriggerValueChanged);

        /// <summary>
        /// Reflects the current install state in play
        /// </summary>
        public InstallState InstallState
        {
            get => (InstallState)GetValue(InstallStateProperty);
            set => SetValue(InstallStateProperty, value);
        }

        /// <summary>
        /// Use this to record the value to trigger on.
        /// </summary>
        public InstallState TriggerValue
        {
            get => (InstallState)GetValue(TriggerValueProperty);
            set => SetValue(TriggerValueProperty, value);
        }

        /// <summary>
        /// Handles the install state changed event.
        /// </summary>
        /// <param name="trigger"></param>
        /// <param name="args"></param>
        private static void OnStateChanged(
            InstallStateTrigger trigger,
            DependencyPropertyChangedEventArgs args)
        {
            // Both change handlers evaluate the same equality, so the trigger state is correct
            // whichever property is set or bound first. Each later change to either property
            // re-evaluates it.
            trigger.SetActive(trigger.InstallState == trigger.TriggerValue);
        }

        /// <summary>
        /// Handles the on triggervalue changed event.
        /// />
        /// </summary>
        /// <param name="trigger">The trigger.</param>
        /// <param name="args">The arguments.</param>
        private static void OnTriggerValueChanged(
            InstallStateTrigger trigger,
            DependencyPropertyChangedEventArgs args)
        {
            // Same comparison as OnStateChanged with the operands swapped. Equality is symmetric,
            // so both handlers always agree.
            trigger.SetActive(trigger.TriggerValue == trigger.InstallState);
        }
        #endregion
    }
}
