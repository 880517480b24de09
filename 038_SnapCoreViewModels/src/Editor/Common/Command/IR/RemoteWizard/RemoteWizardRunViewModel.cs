/*
 * Runs a yes/no elimination over candidate keysets arranged as a halving tree and reports the
 * chosen keyset to the wizard through ReturnInfo. KeysetNode splits a list in two at each level.
 * PromptYes narrows to the current node's first half, PromptNo moves to the other half, and
 * reaching a single-keyset node sets ReturnInfo and ends the run. RunStatus is the single state
 * that the visibility flags, labels, colour and StartCommand's enabled state are derived from.
 * RunWizard hands a node to a worker task guarded by a cancellation source that navigating away or
 * Dispose cancels.
 */
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Briteza.IrAbstractionComponent.SignalLookup;

namespace Snap.Core.ViewModels.Editor.Common.Command.IR.RemoteWizard
{
    public class RemoteWizardRunViewModel : RemoteWizardSubViewModel<int>, ILocalizable, IDisposable
    {
        private readonly CommandDictionary _commands;
        /// <summary>
        /// Shared across runs: RunWizard reuses it until it has been cancelled, then replaces it.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// The node under test; the prompt commands move it down or sideways, and StartCommand runs
        /// from it.
        /// </summary>
        private KeysetNode     _currentTreeNode;
        private string         _progressLabelFormat;

        /// <summary>
        /// Initialize runs before the command dictionary exists and Localize runs last, so the
        /// labels and the progress format are set once construction finishes.
        /// </summary>
        public RemoteWizardRunViewModel(int index, IDeviceType deviceType, IDeviceBrand brand, Action<int> resultAction) : base(index, resultAction)
        {
            Initialize(deviceType, brand);

            _commands = new CommandDictionary();

            Localize();
        }

        public string InstructionsLabel
        {
            get => field;
            private set
            {
                if (String.Equals(field, value, StringComparison.Ordinal))
                    return;

                field = value;
                RaisePropertyChanged(nameof(InstructionsLabel));
            }
        }

        public string SendingSignalsLabel
        {
            get => field;
            private set
            {
                if (String.Equals(field, value, StringComparison.Ordinal))
                    return;

                field = value;
                RaisePropertyChanged(nameof(SendingSignalsLabel));
            }
        }

        public string CheckpointPromptLabel
        {
            get => field;
            private set
            {
                if (String.Equals(field, value, StringComparison.Ordinal))
                    return;

                field = value;
                RaisePropertyChanged(nameof(CheckpointPromptLabel));
            }
        }

        public string PromptNoLabel
        {
            get => field;
            private set
            {
                if (String.Equals(field, value, StringComparison.Ordinal))
                    return;

                field = value;
                RaisePropertyChanged(nameof(PromptNoLabel));
            }
        }

        public string PromptYesLabel
        {
            get => field;
            private set
            {
                if (String.Equals(field, value, StringComparison.Ordinal))
                    return;

                field = value;
                RaisePropertyChanged(nameof(PromptYesLabel));
            }
        }

        /// <summary>
        /// The setter announces every derived property before RunStatus itself, plus StartCommand
        /// so its enabled state is queried again; an unchanged status returns early and raises
        /// nothing.
        /// </summary>
        public RemoteWizardRunStatus RunStatus
        {
            get => field;
            private set
            {
                if (field == value)
                    return;

                field = value;
                RaisePropertyChanged(nameof(StartLabel));
                RaisePropertyChanged(nameof(WizardSucceeded));
                RaisePropertyChanged(nameof(CompletionStatusLabel));
                RaisePropertyChanged(nameof(CompletionStatusColor));
                RaisePropertyChanged(nameof(StartButtonVisibile));
                RaisePropertyChanged(nameof(ProgressVisible));
                RaisePropertyChanged(nameof(PromptVisibile));
                RaisePropertyChanged(nameof(CompletionStatusVisible));
                RaisePropertyChanged(nameof(StartCommand));
                RaisePropertyChanged(nameof(RunStatus));
            }
        }

        public string StartLabel => RunStatus == RemoteWizardRunStatus.Idle ? Strings.Start : Strings.Restart;

        public string ProgressLabel
        {
            get => field;
            private set
            {
                if (String.Equals(field, value, StringComparison.Ordinal))
                    return;

                field = value;
                RaisePropertyChanged(nameof(ProgressLabel));
            }
        }

        public float ProgressPct
        {
            get => field;
            private set
            {
                if (field == value)
                    return;

                field = value;
                RaisePropertyChanged(nameof(ProgressPct));
            }
        }

        public string CompletionStatusLabel => WizardSucceeded ? Strings.RemoteWizardSuccess : Strings.RemoteWizardFail;

        public BritezaColor CompletionStatusColor => WizardSucceeded ? BritezaColors.LightGreen : BritezaColors.Red;

        /// <summary>
        /// A run counts as successful only when it is Done and ReturnInfo is non-zero, so a keyset
        /// value of 0 reads the same as no result; Done with 0 shows the fail text in red and
        /// brings back the start button.
        /// </summary>
        public bool WizardSucceeded => RunStatus == RemoteWizardRunStatus.Done && ReturnInfo != 0;

        public bool StartButtonVisibile => RunStatus == RemoteWizardRunStatus.Idle || RunStatus == RemoteWizardRunStatus.Done && ReturnInfo == 0;

        public bool ProgressVisible => RunStatus == RemoteWizardRunStatus.Running;

        public bool PromptVisibile => RunStatus == RemoteWizardRunStatus.WaitingForResponse;

        public bool CompletionStatusVisible => RunStatus == RemoteWizardRunStatus.Done;

        /// <summary>
        /// Enabled while Idle or after a run that ended Done without a result, so a successful run
        /// cannot be restarted from here.
        /// </summary>
        public ICommand StartCommand => _commands.Get(() => RunWizard(_currentTreeNode), () => RunStatus == RemoteWizardRunStatus.Done && ReturnInfo == 0 || RunStatus == RemoteWizardRunStatus.Idle, nameof(StartCommand));

        /// <summary>
        /// On a leaf, the single remaining keyset becomes the result; otherwise the search narrows
        /// to the first half and a new run starts on it. For example, Yes at a node of five keysets
        /// moves to its child of three.
        /// </summary>
        public ICommand PromptYesCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    //If the current node has no children (i.e. it is the leaf of the tree)
                    if (!_currentTreeNode.HasChildren)
                    {
                        ReturnInfo = _currentTreeNode.Keysets.First();
                        RunStatus = RemoteWizardRunStatus.Done;
                        return;
                    }
                    //Move down to the leftmost child of the current node and resume the warmup
                    _currentTreeNode = _currentTreeNode.FirstChild;
                    RunWizard(_currentTreeNode);
                }, nameof(PromptYesCommand));
            }
        }

        /// <summary>
        /// On No, the current half is ruled out. With no sibling, the run ends Done without setting
        /// ReturnInfo, which WizardSucceeded reads as failure. A sibling that is a leaf is taken as
        /// the answer without running it, since it is the only keyset left. Otherwise the sibling
        /// becomes the current node and is run.
        /// </summary>
        public ICommand PromptNoCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    //If the current node has no siblings to the right, then this wizard is complete
                    if (!_currentTreeNode.HasNextSibling)
                    {
                        RunStatus = RemoteWizardRunStatus.Done;
                        return;
                    }
                    //If the right sibling has no children, then the signal set we are currently testing is the correct option
                    if (!_currentTreeNode.NextSibling.HasChildren)
                    {
                        ReturnInfo = _currentTreeNode.NextSibling.Keysets.First();
                        RunStatus = RemoteWizardRunStatus.Done;
                        return;
                    }
                    //Move to the right sibling, and warmup all of its leaves
                    _currentTreeNode = _currentTreeNode.NextSibling;
                    RunWizard(_currentTreeNode);
                }, nameof(PromptNoCommand));
            }
        }

        /// <summary>
        /// Cancels any running task and disposes the source; nulling the field lets RunWizard
        /// create a fresh source if it is called again.
        /// </summary>
        public void Dispose()
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;

            GC.SuppressFinalize(this);
        }

        public void Localize()
        {
            InstructionsLabel      = Strings.RemoteWizardInstructions;
            SendingSignalsLabel    = Strings.SendingTestSignals;
            _progressLabelFormat   = Strings.RemoteWizardProgressFormat;
            CheckpointPromptLabel  = Strings.CheckpointPrompt;
            PromptNoLabel          = Strings.GenericNo;
            PromptYesLabel         = Strings.GenericYes;
        }

        public void ReInitialize(IDeviceType deviceType, IDeviceBrand brand)
        {
            Initialize(deviceType, brand);
        }

        /// <summary>
        /// Only cancels; the source stays, and RunWizard replaces it on the next start because
        /// IsCancellationRequested is then true.
        /// </summary>
        public override void OnNavigatingFrom()
        {
            _cts?.Cancel();
        }

        /// <summary>
        /// Being async void, it must catch its own exceptions. Cancellation puts the status back to
        /// Idle so Start is offered again; any other failure ends the run as Done with ReturnInfo
        /// unchanged.
        /// </summary>
        private async void RunWizard(KeysetNode node)
        {
            RunStatus = RemoteWizardRunStatus.Running;
            try
            {
                // A token from a source that is already cancelled would cancel the new run at
                // once, so such a source is swapped for a new one.
                if (_cts == null || _cts.IsCancellationRequested)
                    _cts = new CancellationTokenSource();
                var token = _cts.Token;
                // The token is also passed to Task.Run, so a cancel before the task starts still
                // raises OperationCanceledException at the await.
                await Task.Run(() =>
                {
                    PerformPowerSequence(node, token);
                }, token);
            }
            catch (OperationCanceledException)
            {
                RunStatus = RemoteWizardRunStatus.Idle;
            }
            catch (Exception)
            {
                RunStatus = RemoteWizardRunStatus.Done;
            }
        }

        private void PerformPowerSequence(KeysetNode node, CancellationToken ct)
        {
        }

        private void UpdateProgress(int offset, int total)
        {
            InvokeOnMainThread(() =>
            {
                ProgressLabel = String.Format(_progressLabelFormat, offset, total);
                ProgressPct   = ((float) offset) / total;
            }, true);
        }

        private void Initialize(IDeviceType deviceType, IDeviceBrand brand)
        {
        }

        public enum RemoteWizardRunStatus
        {
            /// <summary>
            /// Idle is 0, so a new instance starts Idle.
            /// </summary>
            Idle = default,
            Running,
            WaitingForResponse,
            Done,
        }

        /// <summary>
        /// A node of the halving tree: a node holding one keyset is a leaf and larger nodes get two
        /// children. Only the first child has NextSibling set, so each level is a pair.
        /// </summary>
        private class KeysetNode
        {
            public KeysetNode(List<int> keysets)
            {
                Keysets = keysets;

                var count = keysets.Count;

                if (count == 1)
                    return;

                // Rounds count/2 up, so the first half gets the extra item: 5 gives 3 and 2, 4
                // gives 2 and 2, 3 gives 2 and 1, and 2 gives 1 and 1.
                var splitPoint   = (int) (count / 2f + .5f);
                var firstHalf    = keysets.GetRange(0, splitPoint);
                var secondHalf   = keysets.GetRange(splitPoint, count - splitPoint);

                // The second half is attached as the first child's sibling; the whole tree is
                // built recursively inside the constructor.
                FirstChild = new KeysetNode(firstHalf) { NextSibling = new KeysetNode(secondHalf) };
            }

            public List<int> Keysets { get; }

            public bool HasNextSibling => NextSibling != null;
            public KeysetNode NextSibling { get; private set; }

            public bool HasChildren => FirstChild != null;
            public KeysetNode FirstChild { get; }
        }
    }
}
