/*
 * Represents one page row in the import list, adding conflict display to the lockable page base.
 * The colour and image are not computed here. They are requested from the owning callback at
 * construction and again whenever the conflict raises an IsResolved change, so the display rules
 * stay in one place. Dispose ends that subscription. The resolution command can execute only when
 * the page has a conflict.
 */
using System;
using System.ComponentModel;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Utilities;

namespace Snap.Core.ViewModels.Editor.Page
{
	public class ImportedPageInfo : LockablePageInfo, IDisposable
	{
		private readonly IImportedPageInfoCallback _importedCallback;

		/// <summary>
		/// Null when the page has no conflict, and again after Dispose.
		/// </summary>
		private IDisposable? _isResolvedSubscription;

		private BritezaColor? _conflictBackgroundColor;

		private IBritezaImage? _conflictImage;

		public IPageConflict? Conflict { get; }

		public bool HasConflict => Conflict != null;

		public BritezaColor? ConflictBackgroundColor
		{
			get
			{
				return _conflictBackgroundColor;
			}
			private set
			{
				if (!object.Equals(_conflictBackgroundColor, value))
				{
					_conflictBackgroundColor = value;
					OnPropertyChanged(nameof(ConflictBackgroundColor));
				}
			}
		}

		public IBritezaImage? ConflictImage
		{
			get
			{
				return _conflictImage;
			}
			private set
			{
				if (!object.Equals(_conflictImage, value))
				{
					_conflictImage = value;
					OnPropertyChanged(nameof(ConflictImage));
				}
			}
		}

		public IMvxCommand OpenConflictResolutionCommand { get; }

		public ImportedPageInfo(PageInfo pageInfo, IPageConflict? conflict, IImportedPageInfoCallback importedCallback, ILockablePageInfoCallback lockableCallback, bool isSelectable = true)
			: base(pageInfo, lockableCallback, isSelectable)
		{
			Conflict = conflict;
			_importedCallback = importedCallback;
			if (conflict != null)
			{
				_isResolvedSubscription = Conflict.SafeWeakSubscribe<bool>("IsResolved", delegate
				{
					UpdateConflictInfo();
				});
			}
			OpenConflictResolutionCommand = new MvxCommand(delegate
			{
				_importedCallback.OpenConflictResolution(this);
			}, () => HasConflict);
			// Runs inside the constructor, so the callback must already be able to answer for this
			// not-yet-returned object.
			UpdateConflictInfo();
		}

		public void Dispose()
		{
			_isResolvedSubscription?.Dispose();
			// Clearing the field makes a second Dispose call a no-op.
			_isResolvedSubscription = null;
			GC.SuppressFinalize(this);
		}

		private void UpdateConflictInfo()
		{
			ConflictBackgroundColor = _importedCallback.GetConflictBackgroundColor(this);
			ConflictImage = _importedCallback.GetConflictImage(this);
		}
	}
}
