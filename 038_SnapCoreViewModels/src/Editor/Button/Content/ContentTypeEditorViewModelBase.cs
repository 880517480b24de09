using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using static Snap.Core.EntityModel.Button;

namespace Snap.Core.ViewModels.Editor.Button.Content
{
    /// <summary>
    /// The base ViewModel for the editing of a content type of <see cref="Snap.Core.EntityModel.Button.ContentTypeHandlerBase"/>
    /// </summary>
    public abstract class ContentTypeEditorViewModelBase : BaseButtonEditorControlViewModel, IContentTypeHandlerOwner
    {
        private static readonly SimpleOneWayBindingDescription<ContentTypeEditorViewModelBase, ButtonSelections>
            ButtonSelectionsBindingDescription;
        private SimpleOneWayBindingContext<ContentTypeEditorViewModelBase, ButtonSelections>
            _buttonSelectionsBinding;

        private ContentTypeHandlerBase _contentTypeHandler;

        /// <summary>
        /// Constructor - registers for <see cref="OnUpdateModelContentTypeHandler"/> to update the model as needed
        /// </summary>
        /// <param name="editor">The editor that launched this editing experience.</param>
        /// <param name="buttonSelections">The list of currently selected buttons</param>
        /// <param name="parentEditorViewModel">The parent editor to get a localized heading for the common ones.</param>
        protected ContentTypeEditorViewModelBase(IPageSetEditor editor, ButtonSelections buttonSelections,
            IParentEditorViewModel parentEditorViewModel)
            : base(editor, buttonSelections, parentEditorViewModel)
        {
            // With null selections no updater is registered, so handler changes here are not
            // turned into edit operations.
            if (buttonSelections != null)
                buttonSelections.RegisterModelUpdater("ContentTypeHandler", OnUpdateModelContentTypeHandler);
            
            // Copies ContentTypeHandler from the selections. The value is null when the selected
            // buttons have conflicting content types.
            _buttonSelectionsBinding = new SimpleOneWayBindingContext<ContentTypeEditorViewModelBase, ButtonSelections>(this, buttonSelections, ButtonSelectionsBindingDescription);
        }

        /// <summary>
        /// The content type being edited.
        /// </summary>
        public virtual ContentTypeHandlerBase ContentTypeHandler
        {
            get => _contentTypeHandler;
            set
            {
                if (Equals(_contentTypeHandler, value)) return;
                _contentTypeHandler = value;
                RaisePropertyChanged(nameof(ContentTypeHandler));

                // The write to the selections triggers OnUpdateModelContentTypeHandler, which
                // records the edit.
                if (ButtonSelections != null)
                    ButtonSelections.ContentTypeHandler = value;
            }
        }

        /// <summary>
        /// If the handler type matches - returns the value of the property defined by the <paramref name="propertyInfo"/> otherwise null.
        /// Note that if <see cref="ContentTypeHandler"/> is null (ie. the selected buttons have conflicting content types, the result will be null)
        /// </summary>
        /// <param name="propertyInfo">The <see cref="PropertyInfo"/> of the <see cref="ContentTypeHandler"/></param>
        /// <returns>The value of the <paramref name="propertyInfo"/> or null if it cannot be decoded</returns>
        public object GetContentTypeHandlerValue(PropertyInfo propertyInfo)
        {
            if (ContentTypeHandler == null) return null;

            var type = ContentTypeHandler.GetType();
            // Accepts the property's declaring type or any subclass of it. A handler of an
            // unrelated type yields null, so callers fall back to their defaults.
            if (type != propertyInfo.DeclaringType && !type.IsSubclassOf(propertyInfo.DeclaringType))
                return null;

            return propertyInfo.GetValue(ContentTypeHandler);
        }

        /// <summary>
        /// Helper method to make a new ContentType handler instance, changing 
        /// </summary>
        /// <param name="propertyInfo">The <see cref="PropertyInfo"/> of the <see cref="ContentTypeHandler"/></param>
        /// <param name="newValue">The new value of the property</param>
        /// <returns>A copy of the <see cref="ContentTypeHandler"/> with the property modified or null</returns>
        public ContentTypeHandlerBase MakeModifiedContentTypeHandler(PropertyInfo propertyInfo, object newValue)
        {
            if (ContentTypeHandler == null) return null;

            var type = ContentTypeHandler.GetType();
            if (type != propertyInfo.DeclaringType && !type.IsSubclassOf(propertyInfo.DeclaringType))
                return null;

            // The change is made on a copy tied to the same owner button. The current handler is
            // left as is, so the change reaches the buttons only once the copy is assigned back to
            // the selections.
            var newContentType = ContentTypeHandler.FactoryCopy(ContentTypeHandler.OwnerButton);
            propertyInfo.SetValue(newContentType, newValue);

            return newContentType;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _buttonSelectionsBinding?.Dispose();
                _buttonSelectionsBinding = null;

                // Disposed in reverse of construction: the binding goes first, then the updater is
                // unregistered.
                ButtonSelections?.UnRegisterModelUpdater(OnUpdateModelContentTypeHandler);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called as a result of <see cref="ButtonSelections.ModelUpdateDelegate"/> to handle model updates of the <see cref="ContentTypeHandler"/>
        /// </summary>
        /// <param name="source">The current list of <see cref="ButtonSelections.ButtonSelection"/> objects.</param>
        /// <param name="propertyChangedEventArgs">The <see cref="PropertyChangedEventArgs"/> describing the property being changed for this call.</param>
        /// <param name="newValue">The new value of the property that is being updated..</param>
        /// <param name="isElementPlacement">True if setting of a property of <see cref="ButtonSelections.ButtonSelection.ElementPlacement"/> otherwise if a property of <see cref="ButtonSelections.ButtonSelection.Button"/>.</param>
        protected void OnUpdateModelContentTypeHandler(List<ButtonSelections.ButtonSelection> source,
            PropertyChangedEventArgs propertyChangedEventArgs, object newValue, bool isElementPlacement)
        {
            // An empty selection produces no operations.
            if (source.Count <= 0) return;

            var incomingContentPage = newValue as ContentTypeHandlerBase;
            // Values that are not content type handlers, including null, are ignored.
            if (incomingContentPage == null) return;

            // The whole batch is handled against the page layout of the first selection.
            var pageLayout = source[0].ElementPlacement.PageLayout;

            var editingOps = new List<IEditOperation>(source.Count);

            foreach (var buttonSelection in source)
            {
                //make a copy for all buttons - either the currently selected one or the same pageType as the original (might be button 0).
                var newContentType = ReferenceEquals(incomingContentPage.OwnerButton, buttonSelection.Button)
                    ? incomingContentPage
                    : incomingContentPage.FactoryCopy(buttonSelection.Button);

                editingOps.Add(buttonSelection.Button.FactoryChangeButtonContentTypeHandlerOperation(newContentType,
                    "PageContentTypeHandlerChangeDescription"));
            }

            // All per-button operations are passed together under one description key, along with
            // the grid position of each selection.
            HandleEditingOperations(editingOps, "PageContentTypeHandlerChangeDescription", pageLayout,
                source.Select(bs => bs.ElementPlacement.GridPosition));
        }

        /// <summary>
        /// Built once for the type. Only ContentTypeHandler is bound here; subclasses add their own
        /// descriptions.
        /// </summary>
        static ContentTypeEditorViewModelBase()
        {
            var description = new SimpleOneWayBindingDescription<ContentTypeEditorViewModelBase, ButtonSelections>();
            description.Add(vm => vm.ContentTypeHandler, m => m.ContentTypeHandler);
            ButtonSelectionsBindingDescription = description;
        }
    }
}
