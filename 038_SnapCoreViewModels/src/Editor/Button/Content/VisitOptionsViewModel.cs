/*
 * Exposes the extend-visit option of the button content being edited, along with its localized
 * captions. A one-way binding, described once in the static constructor, copies the owner's
 * ContentTypeHandler into this view model. Each change to that handler also raises
 * ExtendsVisitMode, because the flag is read from the owner through a cached PropertyInfo. Setting
 * the flag gives the owner a handler built by MakeModifiedContentTypeHandler, and Dispose releases
 * the binding.
 */
using System;
using System.Reflection;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using static Snap.Core.EntityModel.Button;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Button.Content
{
    public class VisitOptionsViewModel : MvxViewModel, ILocalizable, IDisposable
    {
        /// <summary>
        /// Looked up once with GetRuntimeProperty and reused for every read and write of the flag.
        /// </summary>
        private static readonly PropertyInfo ExtendsVisitModePropertyInfo;

        private static readonly SimpleOneWayBindingDescription<VisitOptionsViewModel, IContentTypeHandlerOwner>
            ContentTyperHandlerBindingDescription;

        private readonly IContentTypeHandlerOwner _contentTypeHandlerOwner;
        private SimpleOneWayBindingContext<VisitOptionsViewModel, IContentTypeHandlerOwner> _contentTypeHandlerBinding;

        private ContentTypeHandlerBase contentTypeHandler;
        private string visitOptionsTitle;
        private string extendVisitTitle;
        private string extendVisitDescription;

        static VisitOptionsViewModel()
        {
            ExtendsVisitModePropertyInfo =
                typeof(ContentTypeHandlerBase).GetRuntimeProperty(nameof(ContentTypeHandlerBase.ExtendsVisitMode));

            // Maps the owner's ContentTypeHandler to this view model's property of the same name.
            // The description is built once and shared by every instance.
            var description = new SimpleOneWayBindingDescription<VisitOptionsViewModel, IContentTypeHandlerOwner>();
            description.Add(vm => vm.ContentTypeHandler, m => m.ContentTypeHandler);
            ContentTyperHandlerBindingDescription = description;
        }

        public VisitOptionsViewModel(IContentTypeHandlerOwner contentTypeHandlerOwner)
        {
            _contentTypeHandlerOwner = contentTypeHandlerOwner;
            // Ties this instance to the owner through the shared description. The context is kept
            // in a field so Dispose can release it.
            _contentTypeHandlerBinding = new SimpleOneWayBindingContext<VisitOptionsViewModel, IContentTypeHandlerOwner>(
                this, _contentTypeHandlerOwner, ContentTyperHandlerBindingDescription, true);

            Localize();
        }

        public ContentTypeHandlerBase ContentTypeHandler
        {
            get => contentTypeHandler;
            set
            {
                // Equals skips both notifications when the same handler, or one equal to it, is
                // assigned again.
                if (Equals(contentTypeHandler, value))
                {
                    return;
                }

                contentTypeHandler = value;
                // ExtendsVisitMode is raised too, because its value depends on the handler that
                // just changed.
                RaisePropertyChanged(() => ExtendsVisitMode);
                RaisePropertyChanged(() => ContentTypeHandler);
            }
        }

        public bool ExtendsVisitMode
        {
            // The owner returns the property value as an object. A null result reads as false, and
            // any other result is unboxed to bool.
            get => (bool) (_contentTypeHandlerOwner.GetContentTypeHandlerValue(ExtendsVisitModePropertyInfo) ?? false);
            set
            {
                // Writing the value that is already current does nothing, so no new handler is
                // built.
                if (ExtendsVisitMode == value)
                {
                    return;
                }

                // The new value reaches the model only when the handler returned by
                // MakeModifiedContentTypeHandler is assigned back to the owner.
                _contentTypeHandlerOwner.ContentTypeHandler =
                    _contentTypeHandlerOwner.MakeModifiedContentTypeHandler(ExtendsVisitModePropertyInfo, value);
                RaisePropertyChanged(() => ExtendsVisitMode);
            }
        }

        public string VisitOptionsTitle
        {
            get => visitOptionsTitle;
            private set
            {
                if (string.Equals(visitOptionsTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                visitOptionsTitle = value;
                RaisePropertyChanged(() => VisitOptionsTitle);
            }
        }

        public string ExtendVisitTitle
        {
            get => extendVisitTitle;
            private set
            {
                if (string.Equals(extendVisitTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                extendVisitTitle = value;
                RaisePropertyChanged(() => ExtendVisitTitle);
            }
        }

        public string ExtendVisitDescription
        {
            get => extendVisitDescription;
            private set
            {
                if (string.Equals(extendVisitDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                extendVisitDescription = value;
                RaisePropertyChanged(() => ExtendVisitDescription);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The tuple assignment runs the three private setters, and each one compares and notifies
        /// on its own.
        /// </summary>
        public void Localize() =>
            (VisitOptionsTitle, ExtendVisitTitle, ExtendVisitDescription) = (
                Strings.VisitOptionsTitle,
                Strings.ExtendVisitCmdNameKey,
                Strings.ExtendVisitCmdDescKey);

        private void Dispose(bool disposing)
        {
            // Called with false, this releases nothing. Called with true, it disposes the binding
            // and clears the field, so a second Dispose finds null and does nothing.
            if (!disposing)
            {
                return;
            }

            _contentTypeHandlerBinding?.Dispose();
            _contentTypeHandlerBinding = null;
        }
    }
}
