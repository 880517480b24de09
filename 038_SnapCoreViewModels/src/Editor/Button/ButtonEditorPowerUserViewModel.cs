/*
 * Lets a power user build a button's content tag string by hand. Tags are joined with '.', and
 * attributes follow a ','. An attribute's parameter is wrapped in the delimiters from
 * SnapContentTagUtils. Every edit goes through the ContentTag setter, which writes the string to
 * ButtonSelections, re-reads the first selected button's page tag and replays the string to work
 * out which child tags to offer next. Attribute choices come from SnapContentTagHelper and are
 * reset by most tag commands. When the selections report a new ContentTag, OnModelUpdateContentTag
 * turns it into one batched edit operation per page layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.ContentGeneration;
using Snap.Core.ContentGeneration.Impl;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;

namespace Snap.Core.ViewModels.Editor.Button
{
    public class ButtonEditorPowerUserViewModel : BaseButtonEditorViewModel
    {
        /// <summary>
        /// Built once in the static constructor and shared by every instance; it pairs the view
        /// model's ContentTag with ButtonSelections.ContentTag for the one-way binding context.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ButtonEditorPowerUserViewModel, ButtonSelections> BindingDescription;

        private readonly IGlobalSettings _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();
        /// <summary>
        /// Every command property below gets its command from this dictionary by passing its own
        /// lambda.
        /// </summary>
        private readonly CommandDictionary _commands = new CommandDictionary();
        private List<string> _availTagAttributes = [];
        private readonly SnapViewModel _snapViewModel;
        private SimpleOneWayBindingContext<ButtonEditorPowerUserViewModel, ButtonSelections> _bindingContext;
        private string _contentTag;
        private List<IContentTag> _knownChildrenTags;
        private List<IContentTag> _knownParentTags;
        /// <summary>
        /// Item1 opens and Item2 closes the brackets put around an attribute parameter, so
        /// attribute A with parameter p is written as A, open, p, close.
        /// </summary>
        private readonly string _paramDelimClose = SnapContentTagUtils.ContentAttributeParamDelimiters.Item2;
        private readonly string _paramDelimOpen = SnapContentTagUtils.ContentAttributeParamDelimiters.Item1;
        private EntityModel.Page _page;
        private object _selectredTagAttribute;
        private object _selectredTag;
        private string _tagAttributeParameterLabel;
        private string _tagAttributeParameter;
        private string _useInflectorKeysAsLabelsTitle;
        private bool _currentAttributeTakesParameters;
        private IContentTag _pageTag;

        static ButtonEditorPowerUserViewModel()
        {
            var bind = new SimpleOneWayBindingDescription<ButtonEditorPowerUserViewModel, ButtonSelections>();
            bind.Add(vm => vm.ContentTag, m => m.ContentTag);

            BindingDescription = bind;
        }

        /// <summary>
        /// Handlers are registered only when buttonSelections is not null, and Dispose removes the
        /// same three. The page is null when the first selected item is not an ElementPlacement or
        /// has no button, and PageTag is then deserialized from a null content tag.
        /// </summary>
        public ButtonEditorPowerUserViewModel(IPageSetEditor editor, ButtonSelections buttonSelections) : base(editor,
            buttonSelections)
        {
            buttonSelections?.RegisterModelUpdater(OnModelUpdate);
            buttonSelections?.RegisterConflictResolver(OnPropertyConflictResolution);
            buttonSelections?.RegisterModelUpdater(nameof(buttonSelections.ContentTag), OnModelUpdateContentTag);

            // Figure out what tags are applicable for the item
            _page = (Editor.Selection[0] as ElementPlacement)?.GetButton()?.Page;
            _snapViewModel = CoreIoc.Provider.Resolve<SnapViewModel>();

            Localize();

            // The page's own content tag is the starting level that RebuildTagChoices walks from.
            PageTag = Provider.DeserializeContentTag(_page?.ContentTag);
            _bindingContext =
                new SimpleOneWayBindingContext<ButtonEditorPowerUserViewModel, ButtonSelections>(
                    this, buttonSelections, BindingDescription);

            RebuildAttributeChoices();
        }

        private SnapContentTagHelper Provider { get; } = new SnapContentTagHelper();

        /// <summary>
        /// Built fresh on every read. The parent tag leads the list only while ContentTag is empty;
        /// after that only KnownChildrenTags are offered. For an empty tag with children A and B
        /// the list is parent, A, B.
        /// </summary>
        public List<string> AvailContentTags
        {
            get
            {
                var tagList = new List<string>();

                // Add the parent tag so the root tag shows in the list at all times
                if (string.IsNullOrEmpty(ContentTag))
                {
                    tagList.Add(new SnapTagParent().SerializedTag);
                }

                // Add all children of the parent tag
                if (KnownChildrenTags != null)
                {
                    tagList.AddRange(KnownChildrenTags.Select(tag => tag.SerializedTag).ToList());
                }

                return tagList;
            }
        }

        /// <summary>
        /// Tag attributes available for the current tag
        /// </summary>
        public List<string> AvailTagAttributes
        {
            get => _availTagAttributes;
            set
            {
                // Equals on a List compares references, so every newly built list passes this
                // check even when its contents are identical.
                if (Equals(_availTagAttributes, value))
                {
                    return;
                }

                _availTagAttributes = value;
                RaisePropertyChanged(() => AddTagAttributeCommand);
                RaisePropertyChanged(() => AvailTagAttributes);
                TagOptionsChanged?.Invoke(this, null);
                RaisePropertyChanged(() => AvailTagAttributes);
            }
        }

        public string ContentTag
        {
            get => _contentTag;
            // Setting the same string returns early and skips everything below. Otherwise the
            // command properties are notified, the string is written to ButtonSelections, the page
            // and PageTag are re-read from the current selection, and RebuildTagChoices replays
            // the whole string.
            set
            {
                if (value == _contentTag)
                {
                    return;
                }

                _contentTag = value;
                RaisePropertyChanged(() => AvailContentTags);
                RaisePropertyChanged(() => AddTagCommand);
                RaisePropertyChanged(() => PopTagCommand);
                RaisePropertyChanged(() => AddTagAttributeCommand);
                RaisePropertyChanged(() => RemoveTagAttributeCommand);
                RaisePropertyChanged(() => ContentTag);
                ButtonSelections.ContentTag = _contentTag;

                _page = (Editor.Selection[0] as ElementPlacement)?.GetButton()?.Page;
                PageTag = Provider.DeserializeContentTag(_page?.ContentTag);
                RebuildTagChoices();
            }
        }

        private IContentTag PageTag
        {
            get => _pageTag;
            set
            {
                if (Equals(_pageTag, value))
                {
                    return;
                }

                _pageTag = value;
                RaisePropertyChanged(() => PageTag);
            }
        }

        public string TagAttributeParameterLabel
        {
            get => _tagAttributeParameterLabel;
            set
            {
                if (value == _tagAttributeParameterLabel)
                {
                    return;
                }

                _tagAttributeParameterLabel = value;
                RaisePropertyChanged(() => TagAttributeParameterLabel);
            }
        }

        public string TagAttributeParameter
        {
            get => _tagAttributeParameter;
            set
            {
                if (value == _tagAttributeParameter)
                {
                    return;
                }

                _tagAttributeParameter = value;
                RaisePropertyChanged(() => AddTagAttributeCommand);
                RaisePropertyChanged(() => TagAttributeParameter);
            }
        }

        public string UseInflectorKeysAsLabelsTitle
        {
            get => _useInflectorKeysAsLabelsTitle;
            private set
            {
                if (value == _useInflectorKeysAsLabelsTitle)
                {
                    return;
                }

                _useInflectorKeysAsLabelsTitle = value;
                RaisePropertyChanged(() => UseInflectorKeysAsLabelsTitle);
            }
        }

        public bool CurrentAttributeTakesParameters
        {
            get => _currentAttributeTakesParameters;
            set
            {
                if (_currentAttributeTakesParameters == value)
                {
                    return;
                }

                _currentAttributeTakesParameters = value;
                RaisePropertyChanged(() => CurrentAttributeTakesParameters);
            }
        }

        public bool UseInflectorKeysAsLabels
        {
            // The value lives in the global power-user settings, not in this view model, so it is
            // shared with every other reader of IGlobalSettings.
            get => _globalSettings.PowerUser.UseInflectorKeysAsLabels;
            set
            {
                if (UseInflectorKeysAsLabels == value)
                {
                    return;
                }

                _globalSettings.PowerUser.UseInflectorKeysAsLabels = value;
                RaisePropertyChanged(() => UseInflectorKeysAsLabels);
            }
        }

        public object SelectedTagAttribute
        {
            get => _selectredTagAttribute;
            set
            {
                if (Equals(_selectredTagAttribute, value))
                {
                    return;
                }

                // Only LclId takes a parameter. This is decided before the value is
                // stored, and any parameter typed for another attribute is discarded.
                CurrentAttributeTakesParameters = value != null &&
                                                  value.ToString().Equals(nameof(BtnAttribute.LclId));

                if (!CurrentAttributeTakesParameters)
                {
                    TagAttributeParameter = string.Empty;
                }

                _selectredTagAttribute = value;
                RaisePropertyChanged(() => AddTagAttributeCommand);
                RaisePropertyChanged(() => SelectedTagAttribute);
            }
        }

        private List<IContentTag> KnownChildrenTags
        {
            get => _knownChildrenTags;
            set
            {
                if (Equals(_knownChildrenTags, value))
                {
                    return;
                }

                _knownChildrenTags = value;
                RaisePropertyChanged(() => AvailContentTags);
                RaisePropertyChanged(() => KnownChildrenTags);

                // A null or empty value that gets past the equality check is replaced by a list
                // holding only SnapTagRoot. A null value while the field is still null returns
                // early above, and the field stays null.
                if (_knownChildrenTags == null || _knownChildrenTags.Count == 0)
                {
                    _knownChildrenTags = new List<IContentTag> {new SnapTagRoot()};
                    RaisePropertyChanged(() => AvailContentTags);
                    RaisePropertyChanged(() => KnownChildrenTags);
                }

                RaisePropertyChanged(() => AvailContentTags);
                TagOptionsChanged?.Invoke(this, null);
            }
        }

        public object SelectedTag
        {
            get => _selectredTag;
            set
            {
                if (Equals(_selectredTag, value))
                {
                    return;
                }

                _selectredTag = value;
                RaisePropertyChanged(() => AddTagCommand);
                RaisePropertyChanged(() => SelectedTag);
            }
        }

        /// <summary>
        /// The user has asked for another tag to be added to the tag list at the current position
        /// </summary>
        public IMvxCommand AddTagCommand =>
            _commands.Get(() =>
            {
                var tag = SelectedTag?.ToString() ?? string.Empty;
                // The '.' separator is added only when the string already has content. 'a' plus
                // selected 'b' gives 'a.b', and an empty string plus 'b' gives 'b'. With no
                // selected tag an empty string is appended.
                var spacer = string.IsNullOrEmpty(_contentTag) ? string.Empty : ".";
                ContentTag = ContentTag + spacer + tag;
                // The ContentTag assignment above has already rebuilt the tag choices; this resets
                // the attribute choices to the full list.
                RebuildAttributeChoices();
                ContentTagChanged?.Invoke(this, null);
            });

        public IMvxCommand PopTagCommand =>
            _commands.Get(() =>
            {
                ContentTag = SnapContentTagUtils.PopLastTag(_contentTag);
                RebuildAttributeChoices();
                ContentTagChanged?.Invoke(this, null);
            });

        public IMvxCommand ClearTagCommand =>
            _commands.Get(() =>
            {
                ContentTag = string.Empty;
                RebuildAttributeChoices();
                ContentTagChanged?.Invoke(this, null);
            });

        public IMvxCommand AddTagAttributeCommand =>
            _commands.Get(() =>
            {
                // While ContentTag is empty, firstTag makes sAttrib empty, so nothing is appended.
                // Otherwise a comma, the attribute and its bracketed parameter are appended:
                // ContentTag 'a' with attribute 'X' and no parameter gives 'a,X'.
                var firstTag = string.IsNullOrEmpty(_contentTag);
                var attribSelected = !string.IsNullOrEmpty(SelectedTagAttribute?.ToString());
                var sTagAttribParameter = string.IsNullOrEmpty(TagAttributeParameter)
                    ? string.Empty
                    : _paramDelimOpen + TagAttributeParameter + _paramDelimClose;
                var attrib = attribSelected ? SelectedTagAttribute + sTagAttribParameter : string.Empty;
                var comma = firstTag ? string.Empty : ",";
                var sAttrib = firstTag ? string.Empty : comma + attrib;
                ContentTag += sAttrib;

                // Remove matches the full text, including any parameter. A plain attribute such as
                // 'X' drops out of the choices. An attribute added with a parameter leaves its
                // bare name in the list, so it can be added again.
                var attribs = new List<string>(AvailTagAttributes);
                attribs.Remove(attrib);
                AvailTagAttributes = attribs.Distinct().ToList();
                // Clearing the parameter keeps it from being carried into the next attribute.
                TagAttributeParameter = string.Empty;

                ContentTagChanged?.Invoke(this, null);
            });

        public IMvxCommand RemoveTagAttributeCommand =>
            _commands.Get(() =>
            {
                ContentTag = SnapContentTagUtils.PopLastTagAttributes(_contentTag);
                RebuildAttributeChoices();
                ContentTagChanged?.Invoke(this, null);
            });

        public event EventHandler TagOptionsChanged;
        public event EventHandler ContentTagChanged;

        /// <summary>
        /// Removes the handlers added in the constructor and drops event subscribers, then disposes
        /// the binding context. After this the selections and listeners no longer hold this
        /// instance's handlers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ButtonSelections?.UnRegisterModelUpdater(OnModelUpdate);
                ButtonSelections?.UnRegisterConflictResolver();
                ButtonSelections?.UnRegisterModelUpdater(nameof(ButtonSelections.ContentTag), OnModelUpdateContentTag);

                TagOptionsChanged = null;
                ContentTagChanged = null;

                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing);
        }

        protected override void OnLocalize()
        {
            TagAttributeParameter = string.Empty;
            TagAttributeParameterLabel = Strings.PowerUserTagAttributeParameterLabel;

            // Unlike the parameter label, this title is a fixed English string and is not taken
            // from Strings.
            UseInflectorKeysAsLabelsTitle = @"Use inflector keys as labels";
        }

        /// <summary>
        /// Runs when the selections report a new ContentTag. Only placements whose element is a
        /// button ElementReference are kept, and they are grouped by page layout. Each layout gets
        /// one ViewModelEditElementPlacementsOperation wrapping a batch of per-button content tag
        /// operations on its page. For example, three buttons on two layouts add two operations.
        /// newValue is cast to string, so a non-string value throws an InvalidCastException.
        /// </summary>
        protected void OnModelUpdateContentTag(List<ButtonSelections.ButtonSelection> source,
            PropertyChangedEventArgs propertyChangedEventArgs, object newValue, bool isElementPlacement)
        {
            if ((source == null) || (source.Count == 0))
            {
                return;
            }

            // Partition visible button placements by layout they are members of. Only process placements for regular buttons.
            var buttonGroups = source
                .Where(buttonSelection => buttonSelection.ElementPlacement?.Element is ElementReference elementReference &&
                                          elementReference.ElementType == ElementType.Button)
                .GroupBy((ButtonSelections.ButtonSelection buttonSelection) => buttonSelection.ElementPlacement.PageLayout);

            foreach (var group in buttonGroups)
            {
                var pageLayout = group.Key;

                var contentTagChangeOps = group
                    .Select(buttonSelection =>
                        buttonSelection.Button.FactoryButtonContentTagOperation((string)newValue,
                            nameof(Strings.ButtonContentTagChangeDescription))).ToList<IEditOperation>();

                var editOperation = new ViewModelEditElementPlacementsOperation(
                    pageLayout.Page.FactoryBatchEditOperation(contentTagChangeOps, nameof(Strings.ButtonContentTagChangeDescription)),
                    pageLayout,
                    () => group.Select(bs => bs.ElementPlacement.GridPosition), 
                    _editor, 
                    _snapViewModel.MakeGridPositionsVisible
                );

                // Nothing is recorded when _editingContext is null.
                _editingContext?.AddOperation(editOperation, pageLayout.Page, true);
            }
        }

        /// <summary>
        /// Starts from the page tag's parents and children, then replays each token of ContentTag
        /// in order. A parent token steps up one level, and any other token moves to that tag's
        /// level, so the last token decides which children are offered. Example: with a parent
        /// token then X, the first step widens to the parents of the page tag's parents, and the
        /// second replaces both lists with X's parents and children.
        /// </summary>
        private void RebuildTagChoices()
        {
            _knownParentTags = PageTag?.KnownParentTags().ToList();
            KnownChildrenTags = PageTag?.KnownChildrenTags().ToList();

            foreach (var tagName in SnapContentTagUtils.DeserializeTagCollection(ContentTag))
            {
                var tag = Provider.DeserializeContentTag(tagName);
                if (tag is SnapTagParent)
                {
                    HandleParentTagSelection();
                    continue;
                }

                HandleChildTagSelection(tagName);
            }
        }

        /// <summary>
        /// Ignores the current tag: every entry in Provider.AvailableButtonAttributes is listed by
        /// its Enum name, with duplicates removed. Because a new list is built, the
        /// AvailTagAttributes notifications always fire.
        /// </summary>
        private void RebuildAttributeChoices()
        {
            var availAttribs = new List<string>();
            foreach (var attrib in Provider.AvailableButtonAttributes)
            {
                availAttribs.Add(attrib.Enum.ToString());
            }

            AvailTagAttributes = availAttribs.Distinct().ToList();
        }

        /// <summary>
        /// Moves one level up. The new parents are the distinct parents of the current parents. The
        /// offered children are the parent token followed by the children of the parents held
        /// before the move, so the parent token stays available for another step up.
        /// </summary>
        private void HandleParentTagSelection()
        {
            if (_knownParentTags == null)
            {
                return; // no parent tags ... we are in big trouble!
            }

            var parentList = new List<IContentTag>();
            foreach (var tag in _knownParentTags)
            {
                parentList.AddRange(tag.KnownParentTags());
            }

            // The old parents are copied first because _knownParentTags is replaced before their
            // children are gathered.
            var oldList = new List<IContentTag>(_knownParentTags);
            _knownParentTags = parentList.Distinct().ToList();

            var children = new List<IContentTag> {new SnapTagParent()};
            foreach (var tag in oldList)
            {
                children.AddRange(tag.KnownChildrenTags());
            }

            KnownChildrenTags = children.Distinct().ToList();
        }

        /// <summary>
        /// Moves to the level of the given tag. If the token does not deserialize to a tag, the
        /// page tag's parents and children are used instead. Unlike HandleParentTagSelection, the
        /// parent token is stripped from the offered children here.
        /// </summary>
        private void HandleChildTagSelection(string selectedTag)
        {
            var newChildTag = Provider.DeserializeContentTag(selectedTag);
            _knownParentTags = newChildTag?.KnownParentTags().ToList();
            if (_knownParentTags == null)
            {
                _knownParentTags = PageTag.KnownParentTags().ToList();
            }

            var newChildren = newChildTag?.KnownChildrenTags().ToList();
            if (newChildren == null)
            {
                newChildren = PageTag.KnownChildrenTags().ToList();
            }

            var updatedChildren = newChildren;
            updatedChildren.RemoveAll(tag => tag is SnapTagParent);
            KnownChildrenTags = updatedChildren;
        }
    }
}
