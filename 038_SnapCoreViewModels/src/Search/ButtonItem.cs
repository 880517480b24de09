/*
 * Wraps one button search result for display: it looks up the target button's search data from the
 * page set and exposes its colors, label, image, layout and link marking. The second constructor
 * makes a placeholder row that carries only a no-results text. Every data property falls back to
 * null or a default when there is no button data.
 */
using Snap.Core.Common;
using Snap.Core.DataModel.SearchEngine;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Content;

namespace Snap.Core.ViewModels.Search;

public class ButtonItem
{
    private readonly ButtonSearchData? _buttonData;
    private readonly IPageSet? _pageSet;
    private readonly IResourceService _resourceService;

    private IColorReplacementInfoProvider? _imageColorProvider;
    
    public ButtonItem(IPageSet pageSet, ButtonSearchResult searchResult)
    {
        _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        _pageSet = pageSet;
        Result = searchResult;
        // _buttonData is loaded only when a result is given; a null result leaves it null, and
        // every display property then uses its fallback.
        _buttonData = Result != null ? Button.GetSearchData(_pageSet, Result.TargetButtonId) : null;
    }

    public ButtonItem(string noResultsText)
    {
        NoResultsText = noResultsText;
        _pageSet = null;
        Result = null;
    }

    /// <summary>
    /// Created on first use and then reused. ButtonImage reads it only when _buttonData is set,
    /// which the null-forgiving operators depend on.
    /// </summary>
    private IColorReplacementInfoProvider? ImageColorProvider => _imageColorProvider ??= new SqlDataImageColorProvider(_pageSet!, _buttonData!.SymbolColorDataId, _buttonData.PageSerializedSymbolPersonColors);

    public ButtonSearchResult? Result { get; }

    public bool NoResultsPlaceholder => Result == null;

    public string? NoResultsText { get; private set; }

    public BritezaColor? BackgroundColor => _buttonData?.BackgroundColor;

    public BritezaColor? BorderColor => _buttonData?.BorderColor;

    public BritezaColor? LabelColor => _buttonData?.LabelColor;

    public string? ButtonLabel => _buttonData?.Label;

    public float BorderWidth => _buttonData?.BorderWidth ?? 0f;

    /// <summary>
    /// Never null: missing data or a missing page name yields an empty string.
    /// </summary>
    public string? PageName => _buttonData?.PageName ?? "";

    public BritezaColor TintBackgroundColor => BritezaColors.DimmedButtonOverlay;

    public IBritezaImage? IndicatorImage
    {
        get
        {
            if (_buttonData == null)
                return null;

            // The indicator image appears only in Icons mode, and the style only in Folders
            // mode, so at most one of them marks links.
            if (_pageSet!.LinkIndicatorStyle != LinkIndicatorStyle.Icons)
                return null;

            return ButtonElementViewModel.GetIndicatorImage(_buttonData.CommandFlags, _pageSet.LanguageModel, _resourceService);
        }
    }

    public ButtonStyle ButtonStyle
    {
        get
        {
            if (_buttonData == null)
                return ButtonStyle.Standard;

            // Button styles mark links only in Folders mode; every other mode keeps the standard
            // look.
            if (_pageSet!.LinkIndicatorStyle != LinkIndicatorStyle.Folders)
                return ButtonStyle.Standard;

            return ButtonElementViewModel.GetButtonStyle(_buttonData.CommandFlags);
        }
    }

    public IBritezaImage? ButtonImage => 
        _buttonData == null 
        ? null 
        : _pageSet!.GetImage(_buttonData.PageSetImageId, _buttonData.LibrarySymbolId, ImageColorProvider);

    /// <summary>
    /// Placeholder rows use the default layout; real rows prefer the button's own layout and fall
    /// back to the page set's.
    /// </summary>
    public SmartSymLayout ButtonLayout => 
        _buttonData == null 
        ? EntityModel.PageSetProperties.DefaultSmartSymLayout 
        : _buttonData.ButtonLayout ?? _pageSet!.SmartSymLayout;
}
