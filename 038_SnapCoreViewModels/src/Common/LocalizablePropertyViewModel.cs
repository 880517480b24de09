/*
 * Adds localized Title and ParentTitle text to a property view model. Localize looks up each
 * non-empty key through Localizer for Strings.Culture and falls back to the key itself when no
 * translation comes back. It then title-cases the text with an ITitleCaseProvider that is resolved
 * once from CoreIoc and shared by every instance of each closed generic type. Keys ending in
 * "Title" keep the localized text as it is. Both setters raise a change notification only when the
 * text differs ordinally.
 */
using System;
using System.Reflection;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Common;

public abstract class LocalizablePropertyViewModel<TPropertyType> : PropertyViewModel<TPropertyType>, ILocalizable
{
    protected readonly string _parentTitleKey;
    protected readonly string _titleKey;

    protected LocalizablePropertyViewModel(object ownerInstance, string propertyName, string titleKey,
        string parentTitleKey) : base(
        ownerInstance, propertyName)
    {
        _titleKey = titleKey;
        _parentTitleKey = parentTitleKey;
    }

    protected LocalizablePropertyViewModel(object ownerInstance, PropertyInfo propertyInfo, string titleKey,
        string parentTitleKey) : base(
        ownerInstance, propertyInfo)
    {
        _titleKey = titleKey;
        _parentTitleKey = parentTitleKey;
    }

    private string _parentTitle;
    public string ParentTitle
    {
        get => _parentTitle;
        set
        {
            if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
            {
                return;
            }
            _parentTitle = value;
            RaisePropertyChanged(nameof(ParentTitle));
        }
    }

    private string _title;

    /// <summary>
    /// Gets the Title.value.
    /// </summary>
    public string Title
    {
        get => _title;
        set
        {
            if (string.Equals(_title, value, StringComparison.Ordinal))
            {
                return;
            }
            _title = value;
            RaisePropertyChanged(nameof(Title));
        }
    }

    /// <summary>
    /// Item1 records that resolution has already been tried, so a missing registration (Item2 null)
    /// is cached as well and never looked up again.
    /// </summary>
    private static Tuple<bool, ITitleCaseProvider> _titleCaseProvider = new(false, null);

    private static ITitleCaseProvider TitleCaseProvider
    {
        get
        {
            if (_titleCaseProvider.Item1)
            {
                return _titleCaseProvider.Item2;
            }
            CoreIoc.Provider.TryResolve(out ITitleCaseProvider validateProtocol);
            _titleCaseProvider = new Tuple<bool, ITitleCaseProvider>(true, validateProtocol);
            return _titleCaseProvider.Item2;
        }
    }

    /// <summary>
    /// A null or empty key leaves the current Title or ParentTitle as it was rather than clearing
    /// it.
    /// </summary>
    public virtual void Localize()
    {
        if (!string.IsNullOrEmpty(_titleKey))
        {
            Title = TryTitleCase(_titleKey);
        }

        if (!string.IsNullOrEmpty(_parentTitleKey))
        {
            ParentTitle = TryTitleCase(_parentTitleKey);
        }
    }

    private string TryTitleCase(string key)
    {
        var translated = Localizer.Instance.Localize(key, Strings.Culture) ?? key;
        // For example, the key "PageTitle" returns its translation untouched, while "PageName" has
        // its translation passed to the provider for title-casing.
        if (key.EndsWith("Title"))
            return translated;

        // With no registered provider, the translation is returned unchanged.
        return TitleCaseProvider?.ToTitleCase(translated) ?? translated;
    }
}
