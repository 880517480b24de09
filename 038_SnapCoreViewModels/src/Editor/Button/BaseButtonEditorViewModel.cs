/*
 * Serves as the shared base for button editor view models. It watches the current page set editor
 * and its selection, and turns edits on the selected buttons into undoable edit operations.
 * Property changes, per-button operations and command sequence changes are each turned into
 * per-button sub-operations. These are grouped into one batch per page, wrapped in a
 * ViewModelEditElementPlacementsOperation and added to the editor's editing context. Multi-select
 * batches can merge with a later batch of the same shape. OnPropertyConflictResolution supplies
 * per-type placeholder values when selected buttons disagree, and subclasses hook selection,
 * clearing and localization through the virtual methods.
 */
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using Snap.Core.Commands;
using Snap.Core.Commands.MessageWindow;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Converters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;

namespace Snap.Core.ViewModels.Editor.Button
{
	public abstract class BaseButtonEditorViewModel : SnapViewModelBase, IDisposable, IEditorViewModel
	{
		/// <summary>
		/// Copied from the editor's EditingContext each time Editor is set; when it is null, the
		/// handlers still build operations but add them nowhere.
		/// </summary>
		protected IEditingContext _editingContext;
		protected IPageSetEditor _editor;

		/// <summary>
		/// Builds a single edit operation for one button; AddOperationForEachButton calls it once
		/// per selected button with the same description key.
		/// </summary>
		protected delegate IEditOperation ButtonEditingOperation(EntityModel.Button button, string descriptionKey);

		/// <summary>
		/// Weak subscription to the editor's Selection collection changes; it is replaced whenever
		/// Editor changes and disposed in Dispose.
		/// </summary>
		private MvxNotifyCollectionChangedEventSubscription _selectionChangedEventSubscription;

		protected BaseButtonEditorViewModel(IPageSetEditor editor, ButtonSelections buttonSelections) : base()
		{
			ButtonSelections = buttonSelections;
			// Goes through the virtual Editor setter, so the selection and clear-selection hooks
			// are wired at construction, and a subclass override of the setter runs before that
			// subclass's constructor body.
			Editor = editor;
		}

		public ButtonSelections ButtonSelections { get; }

		/// <summary>
		/// Clean up resources held if this view model
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void Localize()
		{
			OnLocalize();
		}

		public virtual IPageSetEditor Editor
		{
			get => _editor;
			set
			{
				// Setting the same editor again returns here and keeps the existing subscriptions
				// instead of stacking a second handler.
				if (Equals(_editor, value))
				{
					return;
				}

				// The old editor is unhooked before the swap so it no longer calls into this view
				// model.
				if (_editor != null)
				{
					_editor.WillClearSelection -= OnEditorClearingSelections;
				}

				_editor = value;
				RaisePropertyChanged(() => Editor);
				_editingContext = _editor?.EditingContext;

				// The previous selection subscription is disposed first; with a null editor the
				// field ends up null and no selection changes arrive.
				_selectionChangedEventSubscription?.Dispose();
				_selectionChangedEventSubscription = _editor?.Selection.WeakSubscribe(OnSelectionChanged);

				if (_editor != null)
				{
					_editor.WillClearSelection += OnEditorClearingSelections;
				}
			}
		}

		/// <summary>
		/// Derives from IDisposable
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Only the managed hooks are released; _editor itself is left assigned.
			if (disposing)
			{
				if (_editor != null)
				{
					_editor.WillClearSelection -= OnEditorClearingSelections;
				}
				_selectionChangedEventSubscription?.Dispose();
				_selectionChangedEventSubscription = null;
			}
		}

		/// <summary>
		/// Derived classes can Localize view model properties inside this overridden function
		/// </summary>
		protected virtual void OnLocalize()
		{
			// Left Blank to be overridden
		}

		/// <summary>
		/// Updates the given properties for the given selection.
		/// </summary>
		/// <param name="source">ButtonSelection that contains the property to update.</param>
		/// <param name="propertyChangedEventArgs">Contains the name of the property to update.</param>
		/// <param name="newValue">The value to set to the property.</param>
		/// <param name="isElementPlacement">If true, update the element placement object, else the button object</param>
		protected virtual void OnModelUpdate(List<ButtonSelections.ButtonSelection> source, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs, object newValue, bool isElementPlacement)
		{
			// The property is looked up by name at runtime on either ElementPlacement or Button;
			// an unknown or read-only name ends the update with no operation.
			var type = isElementPlacement ? typeof(ElementPlacement) : typeof(EntityModel.Button);
			var property = type.GetRuntimeProperty(propertyChangedEventArgs.PropertyName);
			if (property is null || !property.CanWrite)
			{
				return;
			}

			PageLayout pageLayout = null;
			// Inserts a space before each capital letter that is not at a word start, e.g.
			// "BorderColor" becomes "Border Color" and the key "Change Button Border Color".
			var description = System.Text.RegularExpressions.Regex.Replace(property.Name, @"(\B[A-Z])", " $1");
			var descriptionKey = $"Change Button {description}";
			// Sub-operations carry an empty description; only the batch gets descriptionKey.
			var operations = new List<IEditOperation>(source.Count);

			foreach (var selection in source)
			{
				if (pageLayout is null)
				{
					// Only the first selection's page layout is kept and used for the whole batch.
					pageLayout = selection.ElementPlacement.PageLayout;
				}

				if (isElementPlacement)
				{
					operations.Add(new PropertyEditOperation<ElementPlacement>(selection.ElementPlacement, property, newValue, string.Empty));
				}
				else
				{
					operations.Add(new PropertyEditOperation<EntityModel.Button>(selection.Button, property, newValue, string.Empty));
				}
			}

			// With an empty source the list is empty, so the handler returns before the still-null
			// pageLayout is used.
			HandleMultiSelectEditingOperations(operations, descriptionKey, pageLayout,
				source.Select(bs => bs.ElementPlacement.GridPosition));
		}

		/// <summary>
		/// Resolves the button properties conflict.
		/// </summary>
		/// <param name="currentValue">The current value of the property.</param>
		/// <param name="newValue">The new value to update with.</param>
		/// <param name="property">The property the values are for.</param>
		/// <param name="resolvedValue">Out parameter to be used for differing values.</param>
		protected virtual bool OnPropertyConflictResolution(object currentValue, object newValue, System.Reflection.PropertyInfo property, out object resolvedValue)
		{
			// Returns true when the two values differ, with resolvedValue set to a per-type
			// placeholder. It returns false, with resolvedValue null, when they match.
			resolvedValue = null;

			if (property.PropertyType == typeof(string))
			{
				if (!string.Equals((string)currentValue, (string)newValue, StringComparison.Ordinal))
				{
					resolvedValue = Strings.ConflictedValue;
					return true;
				}
			}
			else if (property.PropertyType == typeof(int))
			{
				if ((int)currentValue != (int)newValue)
				{
					resolvedValue = default(int);
					return true;
				}
			}
			else if (property.PropertyType == typeof(int?))
			{
				if ((int?)currentValue != (int?)newValue)
				{
					// A differing nullable int resolves to null, since resolvedValue keeps its
					// initial value.
					return true;
				}
			}
			else if (property.PropertyType == typeof(bool))
			{
				if ((bool)currentValue != (bool)newValue)
				{
					resolvedValue = default(bool);
					return true;
				}
			}
			else if (property.PropertyType == typeof(BritezaColor))
			{
				// Two null colors count as equal; otherwise colors differ if only one is null or
				// their ARGB values differ.
				var isDifferent = false;
				if (currentValue is null && !(newValue is null))
				{
					isDifferent = true;
				}
				else if (!(currentValue is null) && (newValue is null))
				{
					isDifferent = true;
				}
				else if (!(currentValue is null))
				{
					isDifferent = ((BritezaColor)currentValue).ARGB != ((BritezaColor)newValue).ARGB;
				}

				if (isDifferent)
				{
					// Conflicting colors resolve to a color built from four 255 components.
					resolvedValue = new BritezaColor(255, 255, 255, 255);
					return true;
				}
			}
			else if (property.PropertyType == typeof(ButtonContentType))
			{
				if ((ButtonContentType)currentValue != (ButtonContentType)newValue)
				{
					resolvedValue = ButtonContentType.None;
					return true;
				}
			}
			else if (property.PropertyType == typeof(IBritezaImage))
			{
				string currentImageIdentifier = null;
				// Images are compared by Identifier, so two image objects with the same identifier
				// are not a conflict; a null image has a null identifier.
				if (currentValue is IBritezaImage britezaImage)
				{
					currentImageIdentifier = britezaImage.Identifier;
				}

				string newImageIdentifier = null;
				if (newValue is IBritezaImage image)
				{
					newImageIdentifier = image.Identifier;
				}

				if (!string.Equals(currentImageIdentifier, newImageIdentifier, StringComparison.Ordinal))
				{
					var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
					// The placeholder image is fetched from the resource service resolved at call
					// time.
					resolvedValue = resourceService.GetImage("no_symbol.emf");
					return true;
				}
			}
			else if (property.PropertyType == typeof(Briteza.LanguageModel.Core.ILanguageModel))
			{
				// Language models are compared by reference, and a conflict keeps the current
				// value.
				if (!ReferenceEquals(currentValue, newValue))
				{
					resolvedValue = currentValue;
					return true;
				}
			}
			else if (property.PropertyType == typeof(ActiveContentType))
			{
				if ((ActiveContentType)currentValue != (ActiveContentType)newValue)
				{
					resolvedValue = ActiveContentType.Mixed;
					return true;
				}
			}
			else
			{
				// Falls back to Equals; a null currentValue never counts as a conflict.
				if (currentValue != null && !currentValue.Equals(newValue))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Helper method that will iterate through the given buttons and perform the given op
		/// </summary>
		protected void AddOperationForEachButton(List<ButtonSelections.ButtonSelection> source, ButtonEditingOperation op, string opDescKey)
		{
			// A null or empty selection list, or a null op, produces no operation.
			if (source == null || source.Count == 0 || op == null)
			{
				return;
			}

			if (!(op is ButtonEditingOperation buttonOp))
			{
				return;
			}

			PageLayout pageLayout = null;
			var operations = new List<IEditOperation>(source.Count);
			foreach (var selection in source)
			{
				if (pageLayout is null)
				{
					pageLayout = selection.ElementPlacement.PageLayout;
				}

				// opDescKey is passed to each per-button operation and also used as the batch
				// description.
				operations.Add(buttonOp(selection.Button, opDescKey));
			}

			HandleMultiSelectEditingOperations(operations, opDescKey, pageLayout,
				source.Select(bs => bs.ElementPlacement.GridPosition));
		}

		protected virtual void OnSelectionChanged(object sender,
			NotifyCollectionChangedEventArgs propertyChangedEventArgs)
		{
		}

		protected virtual void OnClearingSelections(object sender, EventArgs args)
		{
		}

		private void OnEditorClearingSelections(object sender, EventArgs args)
		{
			OnClearingSelections(sender, args);
		}

		protected virtual void CommandSequenceUpdateHandler(List<ButtonSelections.ButtonSelection> source,
			CommandEditOperation editOperation, CommandHandler command, int oldIndex, int newIndex)
		{
			if (source.Count <= 0)
			{
				return;
			}

			// The first selection's page layout serves the whole batch and gives the page used for
			// auto-populating.
			var pageLayout = source[0].ElementPlacement.PageLayout;
			var ops = new List<IEditOperation>(source.Count);
			foreach (var selection in source)
			{
				// A separate DeepCopy is made for each selection rather than passing the same
				// command to every button; a null command stays null.
				var cmdCopy = command?.DeepCopy();
				ops.Add(selection.Button.CommandSequence.FactoryCommandSequenceEditOperation(editOperation, cmdCopy,
					oldIndex, newIndex, nameof(Strings.ChangeActionsOperationDescription)));

				// For adds and other non-remove operations, each button gets one follow-up
				// operation: an active content change on keyboard buttons, or else an
				// auto-populate operation when the helper returns one.
				if (!ButtonAutoPopulateHelper.IsRemoveOperation(editOperation))
				{
					if (AddedCommandShouldSetActiveContent(selection, cmdCopy, out var toType))
					{
						ops.Add(selection.Button.FactoryChangeButtonActiveContentTypeOperation(toType,
							"PageActiveContentTypeChangeDescription", false));
					}
					else
					{
						var propertyOwnership = ButtonPropertyOwnership.Command;
						if (cmdCopy is IButtonPropertyOwnershipSource ownershipSource)
						{
							// Ownership defaults to Command unless the command itself supplies
							// one.
							propertyOwnership = ownershipSource.PropertyOwnership;
						}

						// ActiveContentType won't be enforced on adding a button AutoPopulator
						var addAutopopOp = ButtonAutoPopulateHelper.AutoPopulateButtonIfNecessary(
							selection.Button,
							cmdCopy as IButtonAutoPopulator,
							pageLayout.Page,
							propertyOwnership);
						if (addAutopopOp != null)
						{
							ops.Add(addAutopopOp);
						}
					}
				}
			}

			// Uses the plain batch path, so these batches are not MultiSelectBatchEditOperation
			// and do not merge through its TryCombine.
			HandleEditingOperations(ops, nameof(Strings.ChangeActionsOperationDescription), pageLayout,
				source.Select(bs => bs.ElementPlacement.GridPosition));
		}

		protected virtual void HandleEditingOperations(List<IEditOperation> ops, string opsDescKey,
			PageLayout pageLayout, IEnumerable<GridPosition> gridPositions)
		{
			if (ops == null || ops.Count == 0)
			{
				return;
			}

			// The batch comes from the page's factory. The wrapper receives the editor and a
			// callback that brings the affected grid positions into view.
			var opGen = new ViewModelEditElementPlacementsOperation(
				pageLayout.Page.FactoryBatchEditOperation(ops, opsDescKey),
				pageLayout,
				() => gridPositions,
				Editor,
				MakeGridPositionsVisible);
			_editingContext?.AddOperation(opGen, pageLayout.Page);
		}

		protected virtual void HandleMultiSelectEditingOperations(List<IEditOperation> ops, string opsDescKey,
			PageLayout pageLayout, IEnumerable<GridPosition> gridPositions)
		{
			if (ops == null || ops.Count == 0)
			{
				return;
			}

			// Same as HandleEditingOperations except for the multi-select wrapper, which lets
			// later batches of matching operations merge into this one.
			var opGen = new ViewModelEditElementPlacementsOperation(
				new MultiSelectBatchEditOperation(pageLayout, ops, opsDescKey),
				pageLayout,
				() => gridPositions,
				Editor,
				MakeGridPositionsVisible);
			_editingContext?.AddOperation(opGen, pageLayout.Page);
		}

		private static void MakeGridPositionsVisible(PageLayout pageLayout, IEnumerable<GridPosition> gridPositions)
		{
			// SnapViewModel is resolved from the container on every call.
			CoreIoc.Provider.Resolve<SnapViewModel>().MakeGridPositionsVisible(pageLayout, gridPositions);
		}

		private static bool AddedCommandShouldSetActiveContent(IButton button, CommandHandler addedCommand, out ActiveContentType toType)
		{
			// toType starts as the button's current active content type and is returned unchanged
			// when the method returns false.
			toType = button.ActiveContentType;
			// Only buttons whose content type is Keyboard take an active content type from an
			// added command.
			if (button.ContentType != ButtonContentType.Keyboard)
			{
				return false;
			}

			// Matches by runtime type, so derived command types also match; e.g. adding a
			// VolumeMute gives SpeechMuteUnmute and returns true.
			switch (addedCommand)
			{
				case PauseAccessMethod _:
					toType = ActiveContentType.AccessMethodPauseState;
					break;
				case ToggleChatMode _:
					toType = ActiveContentType.ChatMode;
					break;
				case VolumeMute _:
					toType = ActiveContentType.SpeechMuteUnmute;
					break;
				case FeedbackVolumeMute _:
					toType = ActiveContentType.FeedbackMuteUnmute;
					break;
				case SpeakMessageWindow _:
					toType = ActiveContentType.SpeakingState;
					break;
				case PartnerWindowTogglePower _:
					toType = ActiveContentType.PartnerWindowPowerState;
					break;
				case OpenCurrentAtlasActivity _:
					toType = ActiveContentType.CurrentBoardmakerActivity;
					break;
				case ToggleDesktopAccess _:
					toType = ActiveContentType.DesktopAccessState;
					break;
				case UndoMessageWindow _:
					toType = ActiveContentType.MessageWindowUndoState;
					break;
				case RedoMessageWindow _:
					toType = ActiveContentType.MessageWindowRedoState;
					break;
				case ToggleVocabularyPlanner _:
					toType = ActiveContentType.VocabularyPlannerState;
					break;
				case ChangeAccessMethod _:
					toType = ActiveContentType.AccessMethod;
					break;
				default:
					return false;
			}

			return true;
		}

		/// <summary>
		/// Combines multiple operations of the same type, on separate buttons,
		/// into a single operation group.
		/// </summary>
		private class MultiSelectBatchEditOperation : IEditOperation
		{
			/// <summary>
			/// Built from the page's batch factory; its sub-operations are enumerated and counted
			/// in TryCombine.
			/// </summary>
			private readonly IBatchEditOperation _batchEditOperation;

			public MultiSelectBatchEditOperation(PageLayout pageLayout, List<IEditOperation> subOperations,
				string descriptionKey)
			{
				_batchEditOperation = pageLayout.Page.FactoryBatchEditOperation(subOperations, descriptionKey);
			}

			/// <inheritdoc />
			public string DescriptionKey => _batchEditOperation.DescriptionKey;

			/// <inheritdoc />
			public void ExecuteAndInvert()
			{
				_batchEditOperation.ExecuteAndInvert();
			}

			/// <inheritdoc />
			public void Persist()
			{
				_batchEditOperation.Persist();
			}

			/// <inheritdoc />
			public bool TryCombine(IEditOperation with, bool simulate = false)
			{
				if (!(with is MultiSelectBatchEditOperation subOpGroupOp))
				{
					return false;
				}

				// Batches only merge when they hold the same number of sub-operations.
				if (subOpGroupOp._batchEditOperation.Count() != _batchEditOperation.Count())
				{
					return false;
				}

				var matches = new List<Tuple<IEditOperation, IEditOperation>>();
				var remainingOps = new List<IEditOperation>(subOpGroupOp._batchEditOperation);

				foreach (var op in _batchEditOperation)
				{
					var foundMatch = false;
					// Each sub-operation here is paired greedily with the first remaining one that
					// reports, in simulate mode, that it can combine. A matched one is removed so
					// it pairs only once.
					foreach (var otherOp in remainingOps)
					{
						if (op.TryCombine(otherOp, true))
						{
							matches.Add(new Tuple<IEditOperation, IEditOperation>(op, otherOp));
							remainingOps.Remove(otherOp);
							foundMatch = true;
							break;
						}
					}

					if (!foundMatch)
					{
						// One unpaired sub-operation rejects the whole merge, and no real combine
						// has run yet.
						return false;
					}
				}

				// In simulate mode the pairing alone decides the result. Otherwise each pair is
				// combined for real, and All stops at the first false, leaving earlier pairs
				// already combined.
				return simulate || matches.All(match => match.Item1.TryCombine(match.Item2, false));
			}
		}
	}
}
