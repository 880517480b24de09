/*
 * Drives the access-method page of the new-user wizard. It builds one item per access method known
 * to an inner AccessMethodTypeViewModel and tracks a single chosen item, mirroring that choice
 * into SelectedAccessMethodType, NextEnabled and a description line. The list is rebuilt whenever
 * the inner view model raises AccessMethodsPopulated, and the current type is reapplied by
 * matching it against the new items. Every effective selection change ends by invoking the
 * callback passed to the constructor. Instruction and description texts are recomputed on
 * Localize, and also when the user name or the selection changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.UserSettings.Access;
using Snap.Core.ViewModels.Common;
using Snap.Core.Services;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Briteza.Access;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
	public class NewUserWizardAccessMethodViewModel : NewUserWizardPageViewModelBase
	{
		private readonly AccessMethodTypeViewModel _accessMethodViewModel;
		private readonly Action _onSelectionChanged;
		private NewUserWizardAccessMethodItem _selectedAccessMethodItem;
		private string _userName;
		private string _promptText;
		private string _instructionText;
		private IEnumerable<NewUserWizardAccessMethodItem> _accessMethodOptions;
		private AccessMethodType _selectedAccessMethodType;
		private string _descriptionText;

		public NewUserWizardAccessMethodViewModel (NewUserWizardViewModel parentViewModel,
		                                           AccessMethodType selectedAccessMethod,
		                                           string userName,
		                                           Action onSelectionChanged)
				: base(parentViewModel, null, null)
		{
			_userName = userName;
			_onSelectionChanged = onSelectionChanged;
			var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
			CheckmarkImage = resourceService.GetImage("checkmark_green.emf");
			// The type must be set before PopulateAccessMethodOptions runs, because that method
			// preselects the item whose type matches it.
			SelectedAccessMethodType = selectedAccessMethod;
			_accessMethodViewModel = new AccessMethodTypeViewModel(this, nameof(SelectedAccessMethodType), null, null);
			_accessMethodViewModel.AccessMethodsPopulated += OnAccessMethodsPopulated;
			// Builds the list once now. Later populations rebuild it through
			// OnAccessMethodsPopulated.
			PopulateAccessMethodOptions();
			Localize();
		}

		public override NewUserWizardPageType PageType => NewUserWizardPageType.AccessMethod;

		public string PromptText
		{
			get => _promptText;
			private set
			{
				if (string.Equals(_promptText, value, StringComparison.Ordinal))
					return;
				_promptText = value;
				RaisePropertyChanged(() => PromptText);
			}
		}

		[SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "Accessed indirectly through binding.")]
		public string InstructionText
		{
			get => _instructionText;
			private set
			{
				if (string.Equals(_instructionText, value, StringComparison.Ordinal))
					return;
				_instructionText = value;
				RaisePropertyChanged(() => InstructionText);
			}
		}

		public string UserName
		{
			get => _userName;
			set
			{
				if (string.Equals(_userName, value, StringComparison.Ordinal))
					return;
				_userName = value;
				RaisePropertyChanged(() => UserName);
				UpdateInstructionText();
			}
		}

		public IEnumerable<NewUserWizardAccessMethodItem> AccessMethodOptions
		{
			get => _accessMethodOptions;
			private set
			{
				if (Equals(_accessMethodOptions, value))
					return;
				_accessMethodOptions = value;
				RaisePropertyChanged(() => AccessMethodOptions);
			}
		}

		public NewUserWizardAccessMethodItem SelectedAccessMethodItem
		{
			get => _selectedAccessMethodItem;
			private set
			{
				// The comparison is by reference, so assigning the current item again does nothing
				// and does not invoke the callback.
				if (ReferenceEquals(_selectedAccessMethodItem, value))
					return;
				// The old item's flag is cleared before the new one is set, so this setter leaves
				// at most one of its items flagged.
				if (_selectedAccessMethodItem != null)
					_selectedAccessMethodItem.IsSelected = false;
				_selectedAccessMethodItem = value;
				RaisePropertyChanged(() => SelectedAccessMethodItem);
				if (_selectedAccessMethodItem != null)
					_selectedAccessMethodItem.IsSelected = true;
				// When no item is chosen, the type falls back to Touch. For example, if a rebuilt
				// list lacks the previous type, FirstOrDefault yields null, Next is disabled and
				// the type becomes Touch, so a later rebuild searches for Touch.
				SelectedAccessMethodType = _selectedAccessMethodItem?.AccessMethod ?? AccessMethodType.Touch;
				NextEnabled = _selectedAccessMethodItem != null;
				UpdateDescriptionText();
				// The callback runs last, so the parent already sees the updated type, Next state
				// and description.
				_onSelectionChanged?.Invoke();
			}
		}

		public AccessMethodType SelectedAccessMethodType
		{
			get => _selectedAccessMethodType;
			private set
			{
				if (_selectedAccessMethodType == value)
					return;
				_selectedAccessMethodType = value;
				RaisePropertyChanged(() => SelectedAccessMethodType);
			}
		}

		public string DescriptionText
		{
			get => _descriptionText;
			private set
			{
				if (string.Equals(_descriptionText, value, StringComparison.Ordinal))
					return;
				_descriptionText = value;
				RaisePropertyChanged(() => DescriptionText);
			}
		}

		public IBritezaImage CheckmarkImage { get; }

		public override void Localize ()
		{
			base.Localize();
			PromptText = Strings.NewUserWizardSelectAccessMethodTitle;
			UpdateInstructionText();
			UpdateDescriptionText();
		}

		/// <summary>
		/// The handler is detached before the inner view model is disposed, so the disposed object
		/// keeps no reference back to this page.
		/// </summary>
		protected override void UnconventionalDispose (bool disposing)
		{
			if (disposing && _accessMethodViewModel != null)
			{
				_accessMethodViewModel.AccessMethodsPopulated -= OnAccessMethodsPopulated;
				_accessMethodViewModel.Dispose();
			}
			base.UnconventionalDispose(disposing);
		}

		private void UpdateInstructionText ()
		{
			// The format string receives the user name as its only argument, which is why the
			// UserName setter calls this method again.
			InstructionText = string.Format(Strings.NewUserWizardAccessMethodPromptFormat, _userName);
		}

		private void UpdateDescriptionText ()
		{
			// With no selection the description is cleared. Otherwise it reads "Title:
			// Description" from the chosen item.
			if (_selectedAccessMethodItem == null)
				DescriptionText = null;
			else
				DescriptionText = $"{_selectedAccessMethodItem.TitleText}: {_selectedAccessMethodItem.DescriptionText}";
		}

		private void OnAccessMethodsPopulated (object sender, EventArgs e) => PopulateAccessMethodOptions();

		private void PopulateAccessMethodOptions ()
		{
			// ToList creates the items once. Without it, every enumeration would create fresh
			// instances, and the reference checks in SelectedAccessMethodItem would never match
			// the items the view holds. Each item's callback routes back into the
			// SelectedAccessMethodItem setter.
			AccessMethodOptions = _accessMethodViewModel.AccessMethods.Select(a => new NewUserWizardAccessMethodItem(a, item => SelectedAccessMethodItem = item)).ToList();
			// The rebuilt items are new instances, so this assignment passes the reference check
			// unless both the old and new values are null, and it invokes the selection callback
			// again.
			SelectedAccessMethodItem = AccessMethodOptions.FirstOrDefault(a => a.AccessMethod == SelectedAccessMethodType);
		}
	}
}
