/*
 * Shows a modal dialog for one page conflict found while pre-processing a page import, where the
 * user keeps their own page or takes the incoming one, optionally for every conflict at once. The
 * chosen option lives in Resolution, starting from the conflict's current resolution. The two
 * choice commands change it and make the OK command re-check whether it can run. OK passes the
 * choice to the shared pre-processing info, either for this conflict or for all of them, and then
 * closes the dialog with an OK result. Localize fills every label from the conflict's page names
 * and timestamps.
 */
using Snap.Core.ViewModels.Common;
using Snap.Core.Locale;
using Snap.Core.Services;
using System;
using MvvmCross.Commands;

namespace Snap.Core.ViewModels.Editor.Page;

public class ImportPagesResolveConflictViewModel : ModalViewModel, ILocalizable
{
	private readonly IPackagePreProcessingInfo _preProcessingInfo;

	public ImportPagesResolveConflictViewModel(IPackagePreProcessingInfo preProcessingInfo,
		ImportedPageInfo conflictedPageInfo,
		Action<ModalResult> resultAction)
		: base(resultAction)
	{
		_preProcessingInfo = preProcessingInfo;
		ConflictedPageInfo = conflictedPageInfo;

		// When the conflict is still Unresolved, OK stays disabled until one of the two choice
		// commands runs.
		Resolution = conflictedPageInfo.Conflict.Resolution;

		UseMineCommand = new MvxCommand(() =>
		{
			Resolution = ConflictResolutionOption.UseMine;
			// OK's can-execute predicate reads Resolution, so it must be told to re-check or the
			// button would stay disabled after the first choice; the lambda only runs later, by
			// which time OkCommand has been assigned.
			OkCommand.RaiseCanExecuteChanged();
		});
		UseTheirsCommand = new MvxCommand(() =>
		{
			Resolution = ConflictResolutionOption.UseTheirs;
			OkCommand.RaiseCanExecuteChanged();
		});
		ToggleApplyToAllCommand = new MvxCommand(() =>
		{
			// The flag is read only when OK executes, so toggling it does not change whether OK is
			// enabled.
			ApplyToAll = !ApplyToAll;
		});
		OkCommand = new MvxCommand(
			() => {
				// The Unresolved case returns without closing the dialog; the can-execute
				// predicate normally keeps OK from running in that state.
				switch(Resolution) {
				case ConflictResolutionOption.UseMine:
					if (ApplyToAll) {
						_preProcessingInfo.ResolveAllConflictsUsingMine();
					} else {
						_preProcessingInfo.ResolveConflictUsingMine(conflictedPageInfo.Conflict);
					}
					break;

				case ConflictResolutionOption.UseTheirs:
					if (ApplyToAll) {
						_preProcessingInfo.ResolveAllConflictsUsingTheirs();
					} else {
						_preProcessingInfo.ResolveConflictUsingTheirs(conflictedPageInfo.Conflict);
					}
					break;

				case ConflictResolutionOption.Unresolved:
					return;
				}
				Close(ModalResult.Ok);
			},
			() => Resolution != ConflictResolutionOption.Unresolved);
		// Cancel closes without calling the pre-processing info, so every conflict keeps the
		// resolution it already had.
		CancelCommand = new MvxCommand(() => Close(ModalResult.Cancel));
		Localize();
	}


	public string Title {
		get => _Title;
		private set {
			if (string.Equals(_Title, value, StringComparison.Ordinal)) {
				return;
			}
			_Title = value;
			RaisePropertyChanged(() => Title);
		}
	}
	private string _Title;

	public string PromptLabel {
		get => _PromptLabel;
		private set {
			if (string.Equals(_PromptLabel, value, StringComparison.Ordinal)) {
				return;
			}
			_PromptLabel = value;
			RaisePropertyChanged(() => PromptLabel);
		}
	}
	private string _PromptLabel;


	public ImportedPageInfo ConflictedPageInfo { get; }


	public ConflictResolutionOption Resolution {
		get => _Mine;
		private set {
			if (_Mine == value) {
				return;
			}
			_Mine = value;
			RaisePropertyChanged(() => Resolution);
		}
	}
	private ConflictResolutionOption _Mine;


	public string UseMineLabel {
		get => _UseMineLabel;
		private set {
			if (string.Equals(_UseMineLabel, value, StringComparison.Ordinal)) {
				return;
			}
			_UseMineLabel = value;
			RaisePropertyChanged(() => UseMineLabel);
		}
	}
	private string _UseMineLabel;

	public string UseTheirsLabel {
		get => _UseTheirsLabel;
		private set {
			if (string.Equals(_UseTheirsLabel, value, StringComparison.Ordinal)) {
				return;
			}
			_UseTheirsLabel = value;
			RaisePropertyChanged(() => UseTheirsLabel);
		}
	}
	private string _UseTheirsLabel;

	public IMvxCommand UseMineCommand { get; }
	public IMvxCommand UseTheirsCommand { get; }
	/// <summary>
	/// Computed on every read with no change notification; with exactly one conflict it is false,
	/// with two or more it is true.
	/// </summary>
	public bool ShowApplyToAll => _preProcessingInfo.Conflicts.Count > 1;
	public IMvxCommand ToggleApplyToAllCommand { get; }
	public string ApplyToAllLabel {
		get => _ApplyToAllLabel;
		private set {
			if (string.Equals(_ApplyToAllLabel, value, StringComparison.Ordinal)) {
				return;
			}
			_ApplyToAllLabel = value;
			RaisePropertyChanged(() => ApplyToAllLabel);
		}
	}
	private string _ApplyToAllLabel;

	/// <summary>
	/// Unlike the label properties the setter is public, so a view can bind it directly as well as
	/// through the toggle command.
	/// </summary>
	public bool ApplyToAll {
		get => _ApplyToAll;
		set {
			if (_ApplyToAll == value) {
				return;
			}
			_ApplyToAll = value;
			RaisePropertyChanged(() => ApplyToAll);
		}
	}
	private bool _ApplyToAll;

	public string OkLabel {
		get => _OkLabel;
		private set {
			if (string.Equals(_OkLabel, value, StringComparison.Ordinal)) {
				return;
			}
			_OkLabel = value;
			RaisePropertyChanged(() => OkLabel);
		}
	}
	private string _OkLabel;

	public string CancelLabel {
		get => _CancelLabel;
		private set {
			if (string.Equals(_CancelLabel, value, StringComparison.Ordinal)) {
				return;
			}
			_CancelLabel = value;
			RaisePropertyChanged(() => CancelLabel);
		}
	}
	private string _CancelLabel;
	public IMvxCommand OkCommand { get; }
	public IMvxCommand CancelCommand { get; }


	/// <summary>
	/// Safe to call again after a language change, because each setter raises a notification only
	/// when the text actually differs under ordinal comparison.
	/// </summary>
	public void Localize()
	{
		Title = Strings.ResolvePageConflictTitle;
		var conflict = ConflictedPageInfo.Conflict;
		// The format gets the incoming page's name first and the user's own page name second.
		PromptLabel = string.Format(Strings.ResolvePageConflictPromptFormat,
			conflict.TheirPage.PageName, conflict.MyPage.PageName);
		// Timestamps are converted to local time before formatting, and the localized
		// last-modified caption is passed as the first format argument.
		UseMineLabel = string.Format(Strings.ImportPageConflictUseMineFormat,
			Strings.LastModified, conflict.MyPage.Timestamp.ToLocalTime());
		UseTheirsLabel = string.Format(Strings.ImportPageConflictUseTheirsFormat,
			Strings.LastModified, conflict.TheirPage.Timestamp.ToLocalTime());
		ApplyToAllLabel = Strings.ApplyConflictResolutionToAll;
		OkLabel = Strings.GenericOK;
		CancelLabel = Strings.GenericCancel;
	}
}
