/*
 * Shows read-only details of a page set: its content identifier and version, along with localized
 * section titles. It can also open a content developer settings sub editor. Setting Editor
 * recomputes the identifier and version text and passes the editor to any open sub editor.
 * Localize refreshes the titles and asks the sub editor to relocalize as well.
 */
using System;
using MvvmCross.ViewModels;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.PageSet;

/// <summary>
/// ViewModel to show read-only, useful or informative, page set properties to the Content Developer.
/// </summary>
public class PageSetAboutViewModel : SnapViewModelBase, IParentEditorViewModel
{
    private IPageSetEditor _editor;
    private string _aboutTitleText;
    private string _versionTitleText;
    private string _contentIdentifierAndVersion;
    private string _specialSettingsTitleText;
    private string _contentDeveloperSettingsText;
    private IMvxViewModel _subEditorViewModel;

    /// <summary>
    /// Editor is set through its property so the identifier text is filled in, and Localize then
    /// fills in the titles.
    /// </summary>
    public PageSetAboutViewModel(IPageSetEditor editor)
    {
        Editor = editor;
        Localize();
    }

    /// <summary>
    /// This title and the three other title texts have private setters. Only Localize assigns them.
    /// </summary>
    public string AboutTitleText
    {
        get => _aboutTitleText;
        private set
        {
            if (string.Equals(_aboutTitleText, value, StringComparison.Ordinal))
            {
                return;
            }

            _aboutTitleText = value;
            RaisePropertyChanged(() => AboutTitleText);
        }
    }

    public string VersionTitleText
    {
        get => _versionTitleText;
        private set
        {
            if (string.Equals(_versionTitleText, value, StringComparison.Ordinal))
            {
                return;
            }

            _versionTitleText = value;
            RaisePropertyChanged(() => VersionTitleText);
        }
    }

    /// <summary>
    /// Written only by the Editor setter. For example, identifier "abc" and version "2" give "abc
    /// 2".
    /// </summary>
    public string ContentIdentifierAndVersion
    {
        get => _contentIdentifierAndVersion;
        private set
        {
            if (string.Equals(_contentIdentifierAndVersion, value, StringComparison.Ordinal))
            {
                return;
            }

            _contentIdentifierAndVersion = value;
            RaisePropertyChanged(() => ContentIdentifierAndVersion);
        }
    }

    public string SpecialSettingsTitleText
    {
        get => _specialSettingsTitleText;
        private set
        {
            if (string.Equals(_specialSettingsTitleText, value, StringComparison.Ordinal))
            {
                return;
            }

            _specialSettingsTitleText = value;
            RaisePropertyChanged(() => SpecialSettingsTitleText);
        }
    }

    public string ContentDeveloperSettingsText
    {
        get => _contentDeveloperSettingsText;
        private set
        {
            if (string.Equals(_contentDeveloperSettingsText, value, StringComparison.Ordinal))
            {
                return;
            }

            _contentDeveloperSettingsText = value;
            RaisePropertyChanged(() => ContentDeveloperSettingsText);
        }
    }

    /// <inheritdoc />
    public IPageSetEditor Editor
    {
        get => _editor;
        set
        {
            if (Equals(_editor, value))
            {
                return;
            }

            _editor = value;
            RaisePropertyChanged(() => Editor);
            // The sub editor receives the new editor before the null check, so it is also given
            // null editors.
            SubEditorViewModel?.TrySetPageSetEditor(_editor);

            // When there is no page set, the identifier and version text keeps its previous value.
            if (_editor?.PageSet == null)
            {
                return;
            }

            ContentIdentifierAndVersion = _editor.PageSet.ContentIdentifier + " " + _editor.PageSet.ContentVersion;
        }
    }

    /// <inheritdoc />
    public IMvxViewModel SubEditorViewModel
    {
        get => _subEditorViewModel;
        set
        {
            if (Equals(_subEditorViewModel, value))
            {
                return;
            }

            _subEditorViewModel = value;
            RaisePropertyChanged(() => SubEditorViewModel);
        }
    }

    /// <inheritdoc />
    public void Localize()
    {
        AboutTitleText = Strings.AboutTitle;
        VersionTitleText = Strings.VersionTitle;
        SpecialSettingsTitleText = Strings.SpecialSettingsTitle;
        ContentDeveloperSettingsText = Strings.ContentDeveloperSettings;
        // The sub editor relocalizes only if it supports it. With none open, nothing happens.
        SubEditorViewModel?.TryLocalize();
    }

    /// <summary>
    /// None closes the sub editor. ContentDeveloper opens a new settings view model for the current
    /// editor, with "AboutTitle" as its parent title key. Any other value leaves the current sub
    /// editor unchanged.
    /// </summary>
    public void ShowSubEditor(PageSetAboutSubEditorType subEditorType)
    {
        switch (subEditorType)
        {
            case PageSetAboutSubEditorType.None:
                SubEditorViewModel = null;
                break;
            case PageSetAboutSubEditorType.ContentDeveloper:
                SubEditorViewModel = new PageSetContentDeveloperViewModel(Editor, "AboutTitle");
                break;
        }
    }
}
