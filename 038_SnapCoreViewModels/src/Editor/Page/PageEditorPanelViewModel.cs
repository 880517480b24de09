/*
 * Two view models for editing a page. The panel view model keeps a list of editor categories and
 * builds a matching child editor view model for the current page whenever the selected category
 * changes. It disposes the previous child after the new one is built. When its page set editor is
 * replaced, it rebuilds the categories; some categories depend on page set capabilities or the
 * power user setting. The power user view model edits a page's content tag string by adding tags,
 * adding attributes, popping tags or attributes, or clearing the tag. When an editing context is
 * available, each new tag value is submitted to it as an operation, and the tag and attribute
 * choices are then rebuilt. One-way binding contexts carry values from the editor to its page set,
 * to its navigator and then to the current page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Page;

namespace Snap.Core.ViewModels.Editor.Page
{
    /// <summary>
    /// Hosts the page editor categories and exposes the child editor view model for the selected
    /// category through EditorViewModel.
    /// </summary>
    public class PageEditorPanelViewModel : EditorPanelViewModelBase<PageEditorCategory>, IEditorViewModel
    {
        private IPageSetEditor _editor;

        private IEditorViewModel _editorViewModel;

        public PageEditorPanelViewModel(IPageSetEditor editor)
            : base(null, "SelectedCategory")
        {
            // Editor is set first because its setter fills the categories that
            // SelectPrimaryCategory searches. Selecting a category also reads
            // Editor.PageSet.Navigator.CurrentPage.
            Editor = editor;
            // Selecting Page here builds the initial child view model through the SelectedCategory
            // setter.
            SelectPrimaryCategory();
            Localize();
        }

        private EntityModel.IGlobalSettings GlobalSettings
        {
            // Resolved from the container on every access rather than cached.
            get { return Ioc.CoreIoc.Provider.Resolve<EntityModel.IGlobalSettings>(); }
        }

        public IEditorViewModel EditorViewModel
        {
            get { return _editorViewModel; }
            private set
            {
                if (Equals(_editorViewModel, value)) return;
                _editorViewModel = value;
                RaisePropertyChanged(() => EditorViewModel);
            }
        }

        /// <summary>
        /// Hides the base SelectedCategory. The setter clears IsSelected on the previous item and
        /// sets it on the new one. It then builds the new child view model before raising the
        /// change, so listeners already see the matching EditorViewModel.
        /// </summary>
        public new EnumItem<PageEditorCategory> SelectedCategory
        {
            get { return _selectedCategory; }
            set
            {
                if (Equals(SelectedCategory, value)) return;
                if (_selectedCategory != null) _selectedCategory.IsSelected = false;
                _selectedCategory = value;
                if (_selectedCategory != null) _selectedCategory.IsSelected = true;
                UpdateEditorViewModel(_selectedCategory);
                RaisePropertyChanged(() => SelectedCategory);
            }
        }

        public void Localize()
        {
            // Raising Categories lets bound views re-read the category items, and the current
            // child is localized after that.
            RaisePropertyChanged(() => Categories);
            if (EditorViewModel == null) return;
            EditorViewModel.TryLocalize();
        }

        public IPageSetEditor Editor
        {
            get { return _editor; }
            set
            {
                if (Equals(_editor, value)) return;
                _editor = value;
                RaisePropertyChanged(() => Editor);

                // The existing child is handed the new editor rather than rebuilt; categories are
                // then recomputed for the new page set.
                if (EditorViewModel != null)
                    EditorViewModel.TrySetPageSetEditor(_editor);
                UpdateCategories();
            }
        }

        /// <summary>
        /// The editing context service is told about the category change before the new child
        /// exists. The switch then builds a child for the current page. A category with no case
        /// leaves result null, so EditorViewModel becomes null.
        /// </summary>
        private void UpdateEditorViewModel(EnumItem<PageEditorCategory> item)
        {
            var category = item.Value;
            IEditorViewModel result = null;
            Ioc.CoreIoc.Provider.Resolve<Services.IEditingContextService>()
                .RaiseEditingContextAboutToChange(
                    new Services.EditingContextPageSettingsCategoryChangedArgs(category));
            switch (category)
            {
                case PageEditorCategory.Page:
                    result = new PageEditorNameViewModel(Editor, Editor.PageSet.Navigator.CurrentPage);
                    break;
                case PageEditorCategory.Style:
                    result = new PageEditorAppearanceViewModel(Editor, Editor.PageSet.Navigator.CurrentPage);
                    break;
                case PageEditorCategory.Preferences:
                    result = new PageEditorMessageBarViewModel(Editor, Editor.PageSet.Navigator.CurrentPage);
                    break;
                case PageEditorCategory.GridSize:
                    result = new PageEditorGridSizeViewModel(Editor, Editor.PageSet.Navigator.CurrentPage);
                    break;
                case PageEditorCategory.ImportExport:
                    result = new PageImportExportViewModel(Editor, Editor.PageSet.Navigator.CurrentPage);
                    break;
                case PageEditorCategory.PrintPages:
                    // The printing editor takes only the editor and no page.
                    result = new PageEditorPrintingViewModel(Editor);
                    break;
                case PageEditorCategory.PowerUser:
                    result = new PageEditorPowerUserViewModel(Editor, Editor.PageSet.Navigator.CurrentPage);
                    break;
            }

            (EditorViewModel as IDisposable)?.Dispose();
            EditorViewModel = result;
        }

        /// <summary>
        /// Categories are visited in a fixed order, with toAdd starting at zero and shared by
        /// reference across the calls. Page, Style, ImportExport and PrintPages always pass true
        /// and a null callback. GridSize, Preferences and PowerUser pass a capability or setting
        /// flag and SelectPrimaryCategory as the callback.
        /// </summary>
        private void UpdateCategories()
        {
            var ps = _editor?.PageSet;
            // Without an editor or a page set, the current categories are left as they are.
            if (ps == null) return;
            var toAdd = 0;
            UpdateCategory(ref toAdd, PageEditorCategory.Page, true, null);
            UpdateCategory(
                ref toAdd,
                PageEditorCategory.GridSize,
                ps.HasDynamicGridCapability,
                SelectPrimaryCategory);
            UpdateCategory(ref toAdd, PageEditorCategory.Style, true, null);
            UpdateCategory(
                ref toAdd,
                PageEditorCategory.Preferences,
                ps.HasPageMessageBarToggleOverrideCapability,
                SelectPrimaryCategory);
            UpdateCategory(ref toAdd, PageEditorCategory.ImportExport, true, null);
            UpdateCategory(ref toAdd, PageEditorCategory.PrintPages, true, null);
            UpdateCategory(
                ref toAdd,
                PageEditorCategory.PowerUser,
                GlobalSettings.PowerUser.IsEnabled, SelectPrimaryCategory);
        }

        private void SelectPrimaryCategory()
        {
            // First throws if Categories holds no Page item.
            SelectedCategory = Categories.First(i => i.Value == PageEditorCategory.Page);
        }
    }

    /// <summary>
    /// Edits a page's content tag, which is built from tags joined by dots and attributes joined by
    /// commas, with optional delimited parameters.
    /// </summary>
    public sealed class PageEditorPowerUserViewModel
        : SnapViewModelBase,
          IDisposable,
          IEditorViewModel
    {
        /// <summary>
        /// Each command property asks this dictionary for its command under its own name.
        /// </summary>
        private readonly CommandDictionary _commands = new CommandDictionary();
        /// <summary>
        /// Close and open delimiters that wrap an attribute parameter are taken from the two items
        /// of a shared tuple.
        /// </summary>
        private readonly string _paramDelimClose = ContentGeneration.Impl.SnapContentTagUtils.ContentAttributeParamDelimiters.Item2;
        private readonly string _paramDelimOpen = ContentGeneration.Impl.SnapContentTagUtils.ContentAttributeParamDelimiters.Item1;
        private List<string> _availTagAttributes = new List<string>();
        /// <summary>
        /// Shared binding descriptions are built once by the static constructor.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<PageEditorPowerUserViewModel, IPageSetEditor> EditorBindingDescription;
        private static readonly SimpleOneWayBindingDescription<PageEditorPowerUserViewModel, EntityModel.PageSet> PageSetBindingDescription;
        private static readonly SimpleOneWayBindingDescription<PageEditorPowerUserViewModel, IPageSetNavigator> PageSetNavigatorBindingDescription;
        private readonly IDialogPresenter _dialogPresenter;
        private string _contentTag;
        private DataModel.IEditingContext _editingContext;
        private IPageSetEditor _editor;
        private SimpleOneWayBindingContext<PageEditorPowerUserViewModel, IPageSetEditor> _editorBindingContext;
        private ExportScanGroupsViewModel _exportScanGroupsViewModel;
        private List<ContentGeneration.IContentTag> _knownChildrenTags;
        private EntityModel.Page _page;
        private EntityModel.PageSet _pageSet;
        private SimpleOneWayBindingContext<PageEditorPowerUserViewModel, EntityModel.PageSet> _pageSetBindingContext;
        private IPageSetNavigator _pageSetNavigator;
        private SimpleOneWayBindingContext<PageEditorPowerUserViewModel, IPageSetNavigator> _pageSetNavigatorBindingContext;
        private object _selectredTagAttribute;

        private string _tagAttributeParameterLabel;

        private string _tagAttributeParameter;

        private bool _currentAttributeTakesParameters;

        private object _selectedTag;

        /// <summary>
        /// Each description maps a model property, on the right, to a view model property, on the
        /// left. Editor.PageSet feeds PageSet, PageSet.Navigator feeds PageSetNavigator, and the
        /// navigator's CurrentPage feeds Page.
        /// </summary>
        static PageEditorPowerUserViewModel()
        {
            var editorBindingDescription = new SimpleOneWayBindingDescription<PageEditorPowerUserViewModel, IPageSetEditor>();
            editorBindingDescription.Add(vm => vm.PageSet, m => m.PageSet);
            EditorBindingDescription = editorBindingDescription;
            var pageSetBindingDescription = new SimpleOneWayBindingDescription<PageEditorPowerUserViewModel, EntityModel.PageSet>();
            pageSetBindingDescription.Add(vm => vm.PageSetNavigator, m => m.Navigator);
            PageSetBindingDescription = pageSetBindingDescription;
            var pageSetNavigatorBindingDescription = new SimpleOneWayBindingDescription<PageEditorPowerUserViewModel, IPageSetNavigator>();
            pageSetNavigatorBindingDescription.Add(vm => vm.Page, m => m.CurrentPage);
            PageSetNavigatorBindingDescription = pageSetNavigatorBindingDescription;
        }

        public PageEditorPowerUserViewModel(
            IPageSetEditor editor,
            EntityModel.Page page)
        {
            // Setting Editor first also captures the editing context used by the ContentTag setter
            // that runs when Page is set.
            Editor = editor;
            // If the stored tag differs from the current field, loading the page also submits a
            // tag operation through the ContentTag setter.
            Page = page;
            _dialogPresenter = Ioc.CoreIoc.Provider.Resolve<IDialogPresenter>();
            Localize();

            // Attribute choices are filled from the helper; tag choices are rebuilt from the tag
            // just loaded.
            RebuildAttributeChoices();
            RebuildTagChoices();
        }

        /// <summary>
        /// One helper instance per view model supplies the available page attributes and
        /// deserializes single tags.
        /// </summary>
        private ContentGeneration.Impl.SnapContentTagHelper Provider { get; } = new ContentGeneration.Impl.SnapContentTagHelper();

        /// <summary>
        /// Computed on each read. When the tag is empty, the parent tag is offered first, followed
        /// by the known children. With an empty tag after RebuildTagChoices, this gives the parent
        /// tag and then the root tag.
        /// </summary>
        public List<string> AvailContentTags
        {
            get
            {
                var tags = new List<string>();

                if (string.IsNullOrEmpty(ContentTag))
                {
                    tags.Add(new ContentGeneration.Impl.SnapTagParent().SerializedTag);
                }
                if (KnownChildrenTags != null)
                    tags.AddRange(KnownChildrenTags.Select(tag => tag.SerializedTag).ToList());

                return tags;
            }
        }

        public List<string> AvailTagAttributes
        {
            get { return _availTagAttributes; }
            // A new list also notifies AddTagAttributeCommand and raises TagOptionsChanged with
            // null event args.
            set
            {
                if (Equals(_availTagAttributes, value)) return;
                _availTagAttributes = value;
                RaisePropertyChanged(() => AddTagAttributeCommand);
                RaisePropertyChanged(() => AvailTagAttributes);
                TagOptionsChanged?.Invoke(this, null);
                RaisePropertyChanged(() => AvailTagAttributes);
            }
        }

        public string ContentTag
        {
            // The getter returns an empty string for a null field. The setter compares against the
            // raw field, so setting an empty string over null counts as a change.
            get { return _contentTag ?? string.Empty; }
            set
            {
                if (value == _contentTag) return;
                _contentTag = value;
                // Every command whose state depends on the tag is notified.
                RaisePropertyChanged(() => AvailContentTags);
                RaisePropertyChanged(() => AddTagCommand);
                RaisePropertyChanged(() => PopTagCommand);
                RaisePropertyChanged(() => AddTagAttributeCommand);
                RaisePropertyChanged(() => RemoveTagAttributeCommand);
                RaisePropertyChanged(() => ContentTag);

                var description = "PageContentTagChangeDescription";

                // Nothing is recorded when there is no editing context.
                _editingContext?.AddOperation(Page.FactoryPageContentTagOperation(value, description), Page, true);

                // The tag choices always follow the last tag in the new value.
                RebuildTagChoices();
            }
        }

        public string TagAttributeParameterLabel
        {
            get { return _tagAttributeParameterLabel; }
            set
            {
                if (string.Equals(_tagAttributeParameterLabel, value, System.StringComparison.Ordinal)) return;
                _tagAttributeParameterLabel = value;
                RaisePropertyChanged(() => TagAttributeParameterLabel);
            }
        }

        public string TagAttributeParameter
        {
            get { return _tagAttributeParameter; }
            set
            {
                if (string.Equals(_tagAttributeParameter, value, System.StringComparison.Ordinal)) return;
                _tagAttributeParameter = value;
                RaisePropertyChanged(() => AddTagAttributeCommand);
                RaisePropertyChanged(() => TagAttributeParameter);
            }
        }

        public bool CurrentAttributeTakesParameters
        {
            get { return _currentAttributeTakesParameters; }
            set
            {
                if (_currentAttributeTakesParameters == value) return;
                _currentAttributeTakesParameters = value;
                RaisePropertyChanged(() => CurrentAttributeTakesParameters);
            }
        }

        public object SelectedTagAttribute
        {
            get { return _selectredTagAttribute; }
            set
            {
                if (Equals(_selectredTagAttribute, value)) return;
                // Only the CultureCode attribute takes a parameter, matched by its ToString text.
                // Choosing any other attribute clears the parameter before the selection is
                // stored.
                CurrentAttributeTakesParameters = value != null && value.ToString().Equals(nameof(ContentGeneration.Impl.BtnAttribute.CultureCode)) ? true : false;
                if (!CurrentAttributeTakesParameters)
                    TagAttributeParameter = string.Empty;
                _selectredTagAttribute = value;
                RaisePropertyChanged(() => AddTagAttributeCommand);
                RaisePropertyChanged(() => SelectedTagAttribute);
            }
        }

        public object SelectedTag
        {
            get { return _selectedTag; }
            set
            {
                if (Equals(_selectedTag, value)) return;
                _selectedTag = value;
                RaisePropertyChanged(() => AddTagCommand);
                RaisePropertyChanged(() => SelectedTag);
            }
        }

        public MvvmCross.Commands.IMvxCommand AddTagCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    var nextTag = SelectedTag?.ToString() ?? string.Empty;
                    // The dot is added only when a tag already exists. For example, "A" with "B"
                    // selected becomes "A.B", while an empty tag becomes "B".
                    var delimiter = !string.IsNullOrEmpty(_contentTag) ? "." : string.Empty;

                    ContentTag = ContentTag + delimiter + nextTag;
                    RebuildAttributeChoices();
                    ContentTagChanged?.Invoke(this, null);
                }, nameof(AddTagCommand));
            }
        }

        public MvvmCross.Commands.IMvxCommand PopTagCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    ContentTag = ContentGeneration.Impl.SnapContentTagUtils.PopLastTag(_contentTag);
                    RebuildAttributeChoices();
                    ContentTagChanged?.Invoke(this, null);
                }, nameof(PopTagCommand));
            }
        }

        public MvvmCross.Commands.IMvxCommand ClearTagCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    ContentTag = string.Empty;
                    RebuildAttributeChoices();
                    ContentTagChanged?.Invoke(this, null);
                }, nameof(ClearTagCommand));
            }
        }

        public MvvmCross.Commands.IMvxCommand AddTagAttributeCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    // An attribute is appended only after an existing tag, joined by a comma. For
                    // example, tag "A", attribute CultureCode and parameter p give "A,CultureCode"
                    // followed by the open delimiter, p and the close delimiter. With an empty
                    // tag, ContentTag does not change.
                    var prependPipe = !string.IsNullOrEmpty(_contentTag);
                    var attributeSpecified = !string.IsNullOrEmpty(SelectedTagAttribute?.ToString());
                    var param = !string.IsNullOrEmpty(TagAttributeParameter)
                        ? _paramDelimOpen + TagAttributeParameter + _paramDelimClose
                        : string.Empty;
                    var attribute = attributeSpecified ? SelectedTagAttribute?.ToString() + param : string.Empty;

                    var delimiter = prependPipe ? "," : string.Empty;
                    ContentTag += prependPipe ? delimiter + attribute : string.Empty;

                    var attribs = new List<string>(AvailTagAttributes);
                    // Remove matches the whole string, so an attribute added with a parameter is
                    // compared including its delimiters.
                    attribs.Remove(attribute);
                    AvailTagAttributes = attribs.Distinct().ToList();
                    // The parameter is cleared after every add, and the attribute list is not
                    // rebuilt here.
                    TagAttributeParameter = string.Empty;
                    ContentTagChanged?.Invoke(this, null);
                }, nameof(AddTagAttributeCommand));
            }
        }

        public MvvmCross.Commands.IMvxCommand RemoveTagAttributeCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    // The remaining attributes are recomputed from the helper rather than restored
                    // one at a time.
                    ContentTag = ContentGeneration.Impl.SnapContentTagUtils.PopLastTagAttributes(_contentTag);
                    RebuildAttributeChoices();
                    ContentTagChanged?.Invoke(this, null);
                }, nameof(RemoveTagAttributeCommand));
            }
        }

        public MvvmCross.Commands.IMvxCommand ExportCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    // The dialog view model is kept in a field so the confirmation callback can
                    // close that same instance.
                    _exportScanGroupsViewModel = new ExportScanGroupsViewModel(_editor, OnExportConfirmed);
                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_exportScanGroupsViewModel, null));
                }, "ExportCommand");
            }
        }

        public EntityModel.Page Page
        {
            get { return _page; }
            set
            {
                if (Equals(_page, value)) return;
                _page = value;
                RaisePropertyChanged(() => Page);
                ContentTag = value.ContentTag;
            }
        }

        public EntityModel.PageSet PageSet
        {
            get { return _pageSet; }
            set
            {
                if (Equals(_pageSet, value)) return;
                // The old binding context is disposed before the new source is stored. A null page
                // set leaves no context.
                _pageSetBindingContext?.Dispose();
                _pageSetBindingContext = null;
                _pageSet = value;
                RaisePropertyChanged(() => PageSet);

                if (_pageSet == null) return;
                _pageSetBindingContext = new SimpleOneWayBindingContext<PageEditorPowerUserViewModel, EntityModel.PageSet>(this,
                    _pageSet,
                    PageSetBindingDescription);
            }
        }

        public IPageSetNavigator PageSetNavigator
        {
            get { return _pageSetNavigator; }
            set
            {
                if (Equals(_pageSetNavigator, value)) return;
                // Same replace-and-dispose order as PageSet, one step further down the chain.
                _pageSetNavigatorBindingContext?.Dispose();
                _pageSetNavigatorBindingContext = null;
                _pageSetNavigator = value;
                RaisePropertyChanged(() => PageSetNavigator);

                if (_pageSetNavigator == null) return;
                _pageSetNavigatorBindingContext = new SimpleOneWayBindingContext<PageEditorPowerUserViewModel, IPageSetNavigator>(this,
                    _pageSetNavigator,
                    PageSetNavigatorBindingDescription);
            }
        }

        private List<ContentGeneration.IContentTag> KnownChildrenTags
        {
            get { return _knownChildrenTags; }
            set
            {
                if (Equals(_knownChildrenTags, value)) return;
                _knownChildrenTags = value;
                RaisePropertyChanged(() => AvailContentTags);
                RaisePropertyChanged(() => KnownChildrenTags);

                // A null or empty list is replaced with a root-only list. The field is set
                // directly, so the setter does not run again.
                if (_knownChildrenTags == null || _knownChildrenTags.Count == 0)
                {
                    _knownChildrenTags = new List<ContentGeneration.IContentTag> {new ContentGeneration.Impl.SnapTagRoot()};
                    RaisePropertyChanged(() => AvailContentTags);
                    RaisePropertyChanged(() => KnownChildrenTags);
                }

                RaisePropertyChanged(() => AvailContentTags);
                // TagOptionsChanged is raised once per assignment, after the choices are final.
                TagOptionsChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public IPageSetEditor Editor
        {
            get { return _editor; }
            set
            {
                if (Equals(_editor, value)) return;
                _editorBindingContext?.Dispose();
                _editorBindingContext = null;
                _editor = value;
                RaisePropertyChanged(() => ExportCommand);
                RaisePropertyChanged(() => Editor);
                // The editing context follows the editor; a null editor leaves it null, so tag
                // changes are not recorded.
                _editingContext = _editor?.EditingContext;

                if (_editor == null) return;
                _editorBindingContext = new SimpleOneWayBindingContext<PageEditorPowerUserViewModel, IPageSetEditor>(this,
                    _editor,
                    EditorBindingDescription);
            }
        }

        public void Localize()
        {
        }

        public event EventHandler TagOptionsChanged;

        public event EventHandler ContentTagChanged;

        /// <summary>
        /// Disposing the binding contexts and clearing both events keeps subscribers from being
        /// invoked or held after disposal.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _editorBindingContext?.Dispose();
                _editorBindingContext = null;

                _pageSetBindingContext?.Dispose();
                _pageSetBindingContext = null;

                _pageSetNavigatorBindingContext?.Dispose();
                _pageSetNavigatorBindingContext = null;

                TagOptionsChanged = null;
                ContentTagChanged = null;
            }
        }

        /// <summary>
        /// The choices are reset to the root tag first, so an empty or unparsed tag still offers
        /// the root. If the tag deserializes to any elements, the children of the last element are
        /// used instead.
        /// </summary>
        private void RebuildTagChoices()
        {
            KnownChildrenTags = new List<ContentGeneration.IContentTag> {new ContentGeneration.Impl.SnapTagRoot()};
            var tagCollection = ContentGeneration.Impl.SnapContentTagUtils.DeserializeTagCollection(_contentTag);

            if (tagCollection.Count > 0)
            {
                KnownChildrenTags = HandleChildTagSelection(tagCollection[tagCollection.Count - 1]);
            }
        }

        /// <summary>
        /// Builds the list from the helper's page attribute enum names, removing duplicates. This
        /// brings back attributes that AddTagAttributeCommand took off the list.
        /// </summary>
        private void RebuildAttributeChoices()
        {
            var list = new List<string>();
            foreach (var attr in Provider.AvailablePageAttributes)
            {
                list.Add(attr.Enum.ToString());
            }
            AvailTagAttributes = list.Distinct().ToList();
        }

        /// <summary>
        /// An unrecognised tag yields a root-only list. Parent tags are always removed, because
        /// AvailContentTags adds the parent itself when the tag is empty.
        /// </summary>
        private List<ContentGeneration.IContentTag> HandleChildTagSelection(string selectedTag)
        {
            var tag = Provider.DeserializeContentTag(selectedTag);
            var residual = tag?.KnownChildrenTags().ToList();

            if (residual == null)
            {
                residual = new List<ContentGeneration.IContentTag>();
                residual.Add(new ContentGeneration.Impl.SnapTagRoot());
            }

            residual.RemoveAll(tag => tag is ContentGeneration.Impl.SnapTagParent);
            return residual;
        }

        private void OnExportConfirmed(ModalResult result)
        {
            // The dialog is closed whatever the modal result is.
            _dialogPresenter.CloseDialog(_exportScanGroupsViewModel);
            _exportScanGroupsViewModel = null;
        }
    }
}
