/*
 * Shows a modal dialog that asks which source to import pages from. Each source command sets
 * Source and closes with an OK result, while cancelling closes with Source left at None. An
 * optional predicate decides which sources are enabled; without one, both are.
 */
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using System;
using System.Windows.Input;

namespace Snap.Core.ViewModels.Editor.Page;

public class ImportPagesSourceChooserViewModel : ModalViewModel, ILocalizable
{
	/// <summary>
	/// Passing a null predicate means every source can be chosen.
	/// </summary>
	public ImportPagesSourceChooserViewModel(Action<ModalResult> resultAction)
		: this(null, resultAction)
	{
	}

	public ImportPagesSourceChooserViewModel(Func<ImportSource, bool> canChoose,
		Action<ModalResult> resultAction)
		: base(resultAction)
	{
		_canChoose = canChoose;
		// Starting at None means a cancelled dialog reports no source.
		Source = ImportSource.None;
		Localize();
	}


	public string MyTobiiPeltemexLabel {
		get => _MyTobiiPeltemex;
		private set {
			if (string.Equals(_MyTobiiPeltemex, value, StringComparison.Ordinal)) {
				return;
			}
			_MyTobiiPeltemex = value;
			RaisePropertyChanged(() => MyTobiiPeltemexLabel);
		}
	}
	private string _MyTobiiPeltemex;

	public string LocalLabel {
		get => _Local;
		private set {
			if (string.Equals(_Local, value, StringComparison.Ordinal)) {
				return;
			}
			_Local = value;
			RaisePropertyChanged(() => LocalLabel);
		}
	}
	private string _Local;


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


	public ImportSource Source {
		get => _Source;
		set {
			if (_Source == value) {
				return;
			}
			_Source = value;
			RaisePropertyChanged(() => Source);
		}
	}
	private ImportSource _Source;


	/// <summary>
	/// The can-execute delegate calls CanChoose, so a predicate that returns false for this source
	/// disables its button.
	/// </summary>
	public ICommand MyTobiiPeltemexCommand => Commands.Get(
		() => {
			Source = ImportSource.MyTobiiPeltemex;
			Close(ModalResult.Ok);
		},
		() => CanChoose(ImportSource.MyTobiiPeltemex));

	public ICommand LocalCommand => Commands.Get(
		() => {
			Source = ImportSource.Local;
			Close(ModalResult.Ok);
		},
		() => CanChoose(ImportSource.Local));

	public ICommand CancelCmd => Commands.Get(() => Close(ModalResult.Cancel));



	public void Localize()
	{
		MyTobiiPeltemexLabel = Strings.ImportPagesMyTobiiPeltemex;
		LocalLabel = Strings.ImportPagesLocal;
		CancelLabel = Strings.GenericCancel;
	}


	/// <summary>
	/// A null predicate yields true; for example, a predicate returning false only for Local
	/// disables LocalCommand and leaves the other command enabled.
	/// </summary>
	private bool CanChoose(ImportSource choice) => _canChoose?.Invoke(choice) ?? true;
	private readonly Func<ImportSource, bool> _canChoose;
}
