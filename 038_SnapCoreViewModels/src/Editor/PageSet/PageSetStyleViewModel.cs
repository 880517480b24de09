/*
 * Exposes the style settings of the page set held by an IPageSetEditor as bindable properties for
 * an editor screen, and opens picker sub-editors that change them. Most value properties read
 * straight from Editor.PageSet and fall back to PageSetProperties defaults. Their setters write
 * back to the page set and raise change notifications for the value and for any label derived from
 * it. A one-way binding context, rebuilt whenever Editor changes, pushes page-set values into
 * backing fields (font style, symbol person colors, link style, toolbar and navigation flags). The
 * symbol person colors are shown as IColorInfo skin and hair choices and are written back through
 * an undoable page-set operation.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using MvvmCross.Converters;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Models;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Converters;
using Snap.Core.ViewModels.Editor.Button;
using Briteza.SymbolColoring;
using Briteza.SymbolColoring.Interfaces;
using AutoDiversity = Snap.Core.Common.AutoDiversity;

namespace Snap.Core.ViewModels.Editor.PageSet
{
	/// <summary>
	/// View model for the style category of page-set settings. It owns at most one binding context
	/// and one current sub-editor at a time.
	/// </summary>
	public class PageSetStyleViewModel : SnapViewModelBase, IParentEditorViewModel
	{
		#region Constructor

		/// <summary>
		/// Assigning Editor runs its setter before the titles are filled. That raises the page-set
		/// notifications and builds the binding when a page set is present; Localize then sets
		/// every title string.
		/// </summary>
		public PageSetStyleViewModel(IPageSetEditor editor)
		{
			Editor = editor;
			Localize();
		}
		#endregion

		#region Properties

		/// <summary>
		/// Reads through Editor and PageSet with null-conditionals, so a missing editor or page set
		/// yields PageSetProperties.DefaultFontFamily instead of throwing. The setter compares with
		/// Ordinal, so a change of letter case counts as a new value.
		/// </summary>
		public string FontFamily
		{
			get => Editor?.PageSet?.FontFamily ?? PageSetProperties.DefaultFontFamily;
			set
			{

				if (string.Equals(FontFamily, value, StringComparison.Ordinal))
				{
					return;
				}
				if (Editor?.PageSet != null) Editor.PageSet.FontFamily = value;
				RaisePropertyChanged(() => FontFamily);
			}
		}

		public string MessageWindowFontFamily
		{
			get => Editor?.PageSet?.MessageWindowFontFamily ?? PageSetProperties.DefaultFontFamily;
			set
			{

				if (string.Equals(MessageWindowFontFamily, value, StringComparison.Ordinal))
				{
					return;
				}
				if (Editor?.PageSet != null) Editor.PageSet.MessageWindowFontFamily = value;
				RaisePropertyChanged(() => MessageWindowFontFamily);
			}
		}

		/// <summary>
		/// Compared with float equality, so only an exact match skips the update. FontSizeLabel is
		/// notified before FontSize because the label is looked up from this value.
		/// </summary>
		public float FontSize
		{
			get => Editor?.PageSet?.FontSize ?? PageSetProperties.DefaultFontSize;
			set
			{

				if (FontSize == value)
				{
					return;
				}
				if (Editor?.PageSet != null) Editor.PageSet.FontSize = value;
				RaisePropertyChanged(() => FontSizeLabel);
				RaisePropertyChanged(() => FontSize);
			}
		}

		/// <summary>
		/// Looks up the display name for the current size. FindFontSizeInfo returning null, such as
		/// for a size that is not in its table, gives an empty string rather than null.
		/// </summary>
		public string FontSizeLabel
		{
			get
			{
				var fontSizeInfo = FontSizeInfo.FindFontSizeInfo(FontSize);
				return fontSizeInfo == null ? "" : fontSizeInfo.Name;
			}
		}

		/// <summary>
		/// Backed by _fontStyle, which the page-set binding fills from the model's FontStyle. Any
		/// change also re-notifies IsFontBold, which is computed from these flags.
		/// </summary>
		public BritezaFontStyle FontStyle
		{
			get => _fontStyle;
			set
			{

				if (_fontStyle == value)
				{
					return;
				}
				_fontStyle = value;
				RaisePropertyChanged(() => IsFontBold);
				RaisePropertyChanged(() => FontStyle);
			}
		}

		/// <summary>
		/// The getter tests only the Bold flag of the bound FontStyle. The setter writes to the
		/// page set and does not touch _fontStyle, so the getter reflects the change only once
		/// FontStyle is set from the model.
		/// </summary>
		public bool IsFontBold
		{
			get => FontStyle.HasFlag(BritezaFontStyle.Bold);
			set
			{

				if (IsFontBold == value)
				{
					return;
				}
				// Writes Bold or None outright, so any other flags in the page set's FontStyle are
				// replaced rather than combined.
				if (Editor?.PageSet != null) Editor.PageSet.FontStyle = value ? BritezaFontStyle.Bold : BritezaFontStyle.None;
				RaisePropertyChanged(() => IsFontBold);
			}
		}

		/// <summary>
		/// Maps to the page set's SmartSymLayout. LabelPlacementLabel is re-notified because its
		/// text is derived from this value.
		/// </summary>
		public SmartSymLayout LabelPlacement
		{
			get => Editor?.PageSet?.SmartSymLayout ?? PageSetProperties.DefaultSmartSymLayout;
			set
			{

				if (LabelPlacement == value)
				{
					return;
				}
				if (Editor?.PageSet != null) Editor.PageSet.SmartSymLayout = value;
				RaisePropertyChanged(() => LabelPlacementLabel);
				RaisePropertyChanged(() => LabelPlacement);
			}
		}

		/// <summary>
		/// Asks the shared SmartSymLayout converter for the localized name in Strings.Culture. If
		/// the converter does not return a string, the enum member's own name is shown instead.
		/// </summary>
		public string LabelPlacementLabel
		{
			get
			{
				string result =
					SmartSymLayoutConverter.Convert(LabelPlacement, typeof(string), ValueConverterOption.Name, Strings.Culture) as string;
				if (result == null)
				{
					result = LabelPlacement.ToString();
				}
				return result;
			}
		}


		/// <summary>
		/// Same pattern as FontSize, but for the message window. MessageWindowFontSizeLabel depends
		/// on this value and is notified first.
		/// </summary>
		public float MessageWindowFontSize
		{
			get => Editor?.PageSet?.MessageWindowFontSize ?? PageSetProperties.DefaultFontSize;
			set
			{

				if (MessageWindowFontSize == value)
				{
					return;
				}
				if (Editor?.PageSet != null) Editor.PageSet.MessageWindowFontSize = value;
				RaisePropertyChanged(() => MessageWindowFontSizeLabel);
				RaisePropertyChanged(() => MessageWindowFontSize);
			}
		}

		public string MessageWindowFontSizeLabel
		{
			get
			{
				var fontSizeInfo = FontSizeInfo.FindFontSizeInfo(MessageWindowFontSize);
				return fontSizeInfo == null ? "" : fontSizeInfo.Name;
			}
		}

		/// <summary>
		/// Colors are compared with object.Equals, which covers a null default on either side. Each
		/// color setter also notifies its matching ...Name string.
		/// </summary>
		public BritezaColor MessageWindowTextColor
		{
			get => Editor?.PageSet?.MessageWindowTextColor ?? PageSetProperties.DefaultMessageWindowTextColor;
			set
			{

				if (Equals(MessageWindowTextColor, value))
				{
					return;
				}
				if (Editor?.PageSet != null) Editor.PageSet.MessageWindowTextColor = value;
				RaisePropertyChanged(() => MessageWindowTextColorName);
				RaisePropertyChanged(() => MessageWindowTextColor);
			}
		}


		/// <summary>
		/// Recomputed on each read by converting the current color to text; nothing is cached.
		/// </summary>
		public string MessageWindowTextColorName => BritezaColorToStringValueConverter.Convert(MessageWindowTextColor);

		public BritezaColor PageBackgroundColor
		{
			get => Editor?.PageSet?.PageBackgroundColor ?? PageSetProperties.DefaultPageBackgroundColor;
			set
			{

				if (Equals(PageBackgroundColor, value))
				{
					return;
				}
				if (Editor?.PageSet != null) Editor.PageSet.PageBackgroundColor = value;
				RaisePropertyChanged(() => PageBackgroundColorName);
				RaisePropertyChanged(() => PageBackgroundColor);
			}
		}

		public string PageBackgroundColorName => BritezaColorToStringValueConverter.Convert(PageBackgroundColor);

		public BritezaColor MessageBarBackgroundColor
		{
			get => Editor?.PageSet?.MessageBarBackgroundColor ?? PageSetProperties.DefaultMessageBarBackgroundColor;
			set
			{

				if (Equals(MessageBarBackgroundColor, value))
				{
					return;
				}
				if (Editor?.PageSet != null) Editor.PageSet.MessageBarBackgroundColor = value;
				RaisePropertyChanged(() => MessageBarBackgroundColorName);
				RaisePropertyChanged(() => MessageBarBackgroundColor);
			}
		}

		public string MessageBarBackgroundColorName => BritezaColorToStringValueConverter.Convert(MessageBarBackgroundColor);

		public BritezaColor MessageWindowBackgroundColor
		{
			get => Editor?.PageSet?.MessageWindowBackgroundColor ?? PageSetProperties.DefaultMessageWindowBackgroundColor;
			set
			{

				if (Equals(MessageWindowBackgroundColor, value))
				{
					return;
				}
				if (Editor?.PageSet != null) Editor.PageSet.MessageWindowBackgroundColor = value;
				RaisePropertyChanged(() => MessageWindowBackgroundColorName);
				RaisePropertyChanged(() => MessageWindowBackgroundColor);
			}
		}

		public string MessageWindowBackgroundColorName => BritezaColorToStringValueConverter.Convert(MessageWindowBackgroundColor);

		public string MessageWindowHighlightColorName => BritezaColorToStringValueConverter.Convert(MessageWindowHighlightColor);

		public BritezaColor MessageWindowHighlightColor
		{
			get => Editor?.PageSet?.MessageWindowHighlightColor ?? PageSetProperties.DefaultMessageWindowHighlightColor;
			set
			{

				if (Equals(MessageWindowHighlightColor, value))
				{
					return;
				}
				if (Editor?.PageSet != null) Editor.PageSet.MessageWindowHighlightColor = value;
				RaisePropertyChanged(() => MessageWindowHighlightColorName);
				RaisePropertyChanged(() => MessageWindowHighlightColor);
			}
		}
		/// <summary>
		/// The view-model name uses "Toolbar", while the page-set member is ToolBarBackgroundColor.
		/// </summary>
		public BritezaColor ToolbarBackgroundColor
		{
			get => Editor?.PageSet?.ToolBarBackgroundColor ?? PageSetProperties.DefaultToolBarBackgroundColor;
			set
			{

				if (Equals(ToolbarBackgroundColor, value))
				{
					return;
				}
				if (Editor?.PageSet != null) Editor.PageSet.ToolBarBackgroundColor = value;
				RaisePropertyChanged(() => ToolbarBackgroundColorName);
				RaisePropertyChanged(() => ToolbarBackgroundColor);
			}
		}

		public string ToolbarBackgroundColorName => BritezaColorToStringValueConverter.Convert(ToolbarBackgroundColor);

		/// <summary>
		/// Exact float comparison, as with FontSize. GridMarginFactorName is derived from this
		/// value and is notified first.
		/// </summary>
		public float GridMarginFactor
		{
			get => Editor?.PageSet?.GridMarginFactor ?? PageSetProperties.DefaultGridMargin;
			set
			{

				if (GridMarginFactor == value)
				{
					return;
				}
				if (Editor?.PageSet != null) Editor.PageSet.GridMarginFactor = value;
				RaisePropertyChanged(() => GridMarginFactorName);
				RaisePropertyChanged(() => GridMarginFactor);
			}
		}

		/// <summary>
		/// An empty string when FindGridMarginFactorInfo finds no entry for the current factor.
		/// </summary>
		public string GridMarginFactorName
		{
			get
			{
				var gridMarginFactorInfo = GridMarginFactorInfo.FindGridMarginFactorInfo(GridMarginFactor);
				return gridMarginFactorInfo != null ? gridMarginFactorInfo.Name : "";
			}
		}

		/// <summary>
		/// Unlike the pass-through properties, this one keeps its own field, which the binding
		/// fills from the page set. It notifies listeners before writing to the page set, so
		/// LinkVisualizationValue is recomputed from the field.
		/// </summary>
		public LinkIndicatorStyle LinkIndicatorStyle
		{
			get => _linkIndicatorStyle;
			set
			{
				if (_linkIndicatorStyle == value)
				{
					return;
				}

				_linkIndicatorStyle = value;
				RaisePropertyChanged(() => LinkVisualizationValue);
				RaisePropertyChanged(() => LinkIndicatorStyle);
				if (Editor?.PageSet != null)
				{
					Editor.PageSet.LinkIndicatorStyle = value;
				}
			}
		}

		/// <summary>
		/// Same fallback as LabelPlacementLabel: the converter's localized name, or the enum name
		/// when no string comes back.
		/// </summary>
		public string LinkVisualizationValue
		{
			get
			{
				string result =
					LinkIndicatorStyleConverter.Convert(LinkIndicatorStyle, typeof(string), ValueConverterOption.Name, Strings.Culture) as
						string;
				if (result == null)
				{
					result = LinkIndicatorStyle.ToString();
				}

				return result;
			}
		}

		/// <summary>
		/// Resolved from CoreIoc on first use and cached in a static field, so every instance
		/// shares one IGlobalSettings.
		/// </summary>
		private static IGlobalSettings GlobalSettings => _globalSettings ?? (_globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>());

		/// <summary>
		/// Stateless converters shared by all instances. Both are used only to produce display
		/// names.
		/// </summary>
		private static readonly IMvxValueConverter SmartSymLayoutConverter = new SmartSymLayoutValueConverter();
		private static readonly IMvxValueConverter LinkIndicatorStyleConverter = new LinkIndicatorStyleValueConverter();

		/// <summary>
		/// Filled by the page-set binding and also assigned by UpdateSymbolPersonColors. Every
		/// accepted assignment rebuilds the SkinColor and HairColor choices and, if needed, records
		/// an undoable change on the page set.
		/// </summary>
		private ISymbolPersonColors SymbolPersonColors
		{
			get => _symbolColors;
			set
			{
				// Without a page set the incoming value is dropped and _symbolColors keeps its
				// previous value.
				if (Editor?.PageSet == null) return;

				// A value that reports itself invalid is stored as null, which UpdateColorInfo
				// then turns into PassthruColor for both skin and hair.
				if (value.IsValid() == false)
					value = null;
				_symbolColors = value;

				RaisePropertyChanged(() => SymbolPersonColors);

				// Refreshes the _skinColor and _hairColor fields directly. The SkinColor and
				// HairColor setters raise their own notifications afterwards.
				UpdateColorInfo();

				// When the value already equals the page set's own, such as one pushed from the
				// page set through the binding description, no operation is created. Without this
				// check each bound update would queue another change.
				if (Equals(_symbolColors, Editor.PageSet.SymbolPersonColors) == false)
				{
					// The change goes through a factory operation: it is executed, kept in
					// invertible form, and then persisted, rather than being assigned to the page
					// set property directly.
					var setSymbolPersonColors = Editor.PageSet.FactoryChangeSymbolPersonColorsOperation(value, null);
					setSymbolPersonColors.ExecuteAndInvert();
					setSymbolPersonColors.Persist();
				}
			}
		}

		/// <summary>
		/// Holds the skin choice as an IColorInfo. Setting it rebuilds SymbolPersonColors, whose
		/// setter recomputes _skinColor from the stored symbol colors. That means the value read
		/// back can be a new object of the same kind.
		/// </summary>
		public IColorInfo SkinColor
		{
			get => _skinColor;
			set
			{
				if (Equals(_skinColor, value))
					return;


				// The lambda chooses which member of the new SymbolPersonColors receives the
				// converted color, so skin and hair share one conversion path.
				UpdateSymbolPersonColors(value, (colors, color) => colors.SkinColor = color);
				// The swatch visibility depends on whether the choice is a ConcreteColor, so it is
				// notified together with SkinColor.
				RaisePropertyChanged(() => ShowSkinColorSwatch);
				RaisePropertyChanged(() => SkinColor);
			}
		}

		/// <summary>
		/// Same flow as SkinColor but targets the HairColor member of the symbol person colors.
		/// </summary>
		public IColorInfo HairColor
		{
			get => _hairColor;
			set
			{
				if (Equals(_hairColor, value))
					return;

				UpdateSymbolPersonColors(value, (colors, color) => colors.HairColor = color);
				RaisePropertyChanged(() => ShowHairColorSwatch);
				RaisePropertyChanged(() => HairColor);
			}
		}

		/// <summary>
		/// Filled by the binding from the model's UseDefaultScrollButtonStyle. NavigationMenuTitle
		/// is re-notified because its text is chosen from this flag.
		/// </summary>
		public bool UseDefaultNavigationButtonStyle
		{
			get => _useDefaultNavigationButtonStyle;
			private set
			{
				if (_useDefaultNavigationButtonStyle == value)
				{
					return;
				}

				_useDefaultNavigationButtonStyle = value;
				RaisePropertyChanged(() => NavigationMenuTitle);
				RaisePropertyChanged(() => UseDefaultNavigationButtonStyle);
			}
		}

		/// <summary>
		/// This and the following title properties are set only by Localize. The Ordinal check
		/// means re-localizing to the same text raises no notification.
		/// </summary>
		public string Title
		{
			get => _title;
			private set
			{
				if (string.Equals(_title, value, StringComparison.Ordinal)) return;

				_title = value;
				RaisePropertyChanged(() => Title);
			}
		}

		public string ButtonsSectionTitle
		{
			get => _buttonsSectionTitle;
			private set
			{
				if (string.Equals(_buttonsSectionTitle, value, StringComparison.Ordinal)) return;

				_buttonsSectionTitle = value;
				RaisePropertyChanged(() => ButtonsSectionTitle);
			}
		}

		public string PagesSectionTitle
		{
			get => _pagesSectionTitle;
			private set
			{
				if (string.Equals(_pagesSectionTitle, value, StringComparison.Ordinal)) return;

				_pagesSectionTitle = value;
				RaisePropertyChanged(() => PagesSectionTitle);
			}
		}

		public string MessageWindowSectionTitle
		{
			get => _messageWindowSectionTitle;
			private set
			{
				if (string.Equals(_messageWindowSectionTitle, value, StringComparison.Ordinal)) return;

				_messageWindowSectionTitle = value;
				RaisePropertyChanged(() => MessageWindowSectionTitle);
			}
		}

		public string SymbolsSectionTitle
		{
			get => _symbolsSectionTitle;
			private set
			{
				if (string.Equals(_symbolsSectionTitle, value, StringComparison.Ordinal)) return;

				_symbolsSectionTitle = value;
				RaisePropertyChanged(() => SymbolsSectionTitle);
			}
		}

		public string FontNameTitle
		{
			get => _fontNameTitle;
			private set
			{
				if (string.Equals(_fontNameTitle, value, StringComparison.Ordinal)) return;

				_fontNameTitle = value;
				RaisePropertyChanged(() => FontNameTitle);
			}
		}

		public string FontSizeTitle
		{
			get => _fontSizeTitle;
			private set
			{
				if (string.Equals(_fontSizeTitle, value, StringComparison.Ordinal)) return;

				_fontSizeTitle = value;
				RaisePropertyChanged(() => FontSizeTitle);
			}
		}

		public string FontBoldTitle
		{
			get => _fontBoldTitle;
			private set
			{
				if (string.Equals(_fontBoldTitle, value, StringComparison.Ordinal)) return;

				_fontBoldTitle = value;
				RaisePropertyChanged(() => FontBoldTitle);
			}
		}

		public string LabelPlacementTitle
		{
			get => _labelPlacementTitle;
			private set
			{
				if (string.Equals(_labelPlacementTitle, value, StringComparison.Ordinal)) return;

				_labelPlacementTitle = value;
				RaisePropertyChanged(() => LabelPlacementTitle);
			}
		}

		public string MessageWindowFontSizeTitle
		{
			get => _messageWindowFontSizeTitle;
			private set
			{
				if (string.Equals(_messageWindowFontSizeTitle, value, StringComparison.Ordinal)) return;

				_messageWindowFontSizeTitle = value;
				RaisePropertyChanged(() => MessageWindowFontSizeTitle);
			}
		}

		public string MessageWindowTextColorTitle
		{
			get => _messageWindowTextColorTitle;
			private set
			{
				if (string.Equals(_messageWindowTextColorTitle, value, StringComparison.Ordinal)) return;

				_messageWindowTextColorTitle = value;
				RaisePropertyChanged(() => MessageWindowTextColorTitle);
			}
		}

		public string MessageWindowFontNameTitle
		{
			get => _messageWindowFontNameTitle;
			private set
			{
				if (string.Equals(_messageWindowFontNameTitle, value, StringComparison.Ordinal)) return;

				_messageWindowFontNameTitle = value;
				RaisePropertyChanged(() => MessageWindowFontNameTitle);
			}
		}

		public string PageBackgroundColorTitle
		{
			get => _pageBackgroundColorTitle;
			private set
			{
				if (string.Equals(_pageBackgroundColorTitle, value, StringComparison.Ordinal)) return;

				_pageBackgroundColorTitle = value;
				RaisePropertyChanged(() => PageBackgroundColorTitle);
			}
		}
		public string MessageBarBackgroundColorTitle
		{
			get => _messageBarBackgroundColorTitle;
			private set
			{
				if (string.Equals(_messageBarBackgroundColorTitle, value, StringComparison.Ordinal)) return;

				_messageBarBackgroundColorTitle = value;
				RaisePropertyChanged(() => MessageBarBackgroundColorTitle);
			}
		}
		public string MessageWindowBackgroundColorTitle
		{
			get => _messageWindowBackgroundColorTitle;
			private set
			{
				if (string.Equals(_messageWindowBackgroundColorTitle, value, StringComparison.Ordinal)) return;

				_messageWindowBackgroundColorTitle = value;
				RaisePropertyChanged(() => MessageWindowBackgroundColorTitle);
			}
		}

		public string MessageWindowHighlightColorTitle
		{
			get => _messageWindowHighlightColorTitle;
			private set
			{
				if (string.Equals(_messageWindowHighlightColorTitle, value, StringComparison.Ordinal)) return;

				_messageWindowHighlightColorTitle = value;
				RaisePropertyChanged(() => MessageWindowHighlightColorTitle);
			}
		}

		public string ToolbarBackgroundColorTitle
		{
			get => _toolbarBackgroundColorTitle;
			private set
			{
				if (string.Equals(_toolbarBackgroundColorTitle, value, StringComparison.Ordinal)) return;

				_toolbarBackgroundColorTitle = value;
				RaisePropertyChanged(() => ToolbarBackgroundColorTitle);
			}
		}

		public string GridMarginFactorTitle
		{
			get => _gridMarginFactorTitle;
			private set
			{
				if (string.Equals(_gridMarginFactorTitle, value, StringComparison.Ordinal)) return;

				_gridMarginFactorTitle = value;
				RaisePropertyChanged(() => GridMarginFactorTitle);
			}
		}

		public string LinkVisualizationTitle
		{
			get => _linkVisualizationTitle;
			private set
			{
				if (string.Equals(_linkVisualizationTitle, value, StringComparison.Ordinal)) return;

				_linkVisualizationTitle = value;
				RaisePropertyChanged(() => LinkVisualizationTitle);
			}
		}

		public string NavigationButtonSectionTitle
		{
			get => _navigationButtonSectionTitle;
			private set
			{
				if (string.Equals(_navigationButtonSectionTitle, value, StringComparison.Ordinal)) return;

				_navigationButtonSectionTitle = value;
				RaisePropertyChanged(() => NavigationButtonSectionTitle);
			}
		}

		public string NavigationButtonStyleTitle
		{
			get => _navigationButtonStyleTitle;
			private set
			{
				if (string.Equals(_navigationButtonStyleTitle, value, StringComparison.Ordinal)) return;

				_navigationButtonStyleTitle = value;
				RaisePropertyChanged(() => NavigationButtonStyleTitle);
			}
		}

		/// <summary>
		/// Shows the default-style label when the default navigation button style is in use, and
		/// the Custom label otherwise.
		/// </summary>
		public string NavigationMenuTitle
		{
			get {
				if (UseDefaultNavigationButtonStyle) return Strings.UseDefaultNavigationButtonStyleLabel;
				return Strings.Custom;
			}
		}
		
		/// <summary>
		/// Filled by the binding from the page set's HasToolBarCapability.
		/// </summary>
		public bool PageSetSupportsToolbar
		{
			get => _pageSetSupportsToolbar;
			private set
			{
				if (_pageSetSupportsToolbar == value) return;

				_pageSetSupportsToolbar = value;
				RaisePropertyChanged(() => PageSetSupportsToolbar);
			}
		}

		public string SkinColorTitle
		{
			get => _skinColorTitle;
			private set
			{
				if (string.Equals(_skinColorTitle, value, StringComparison.Ordinal))
					return;
				_skinColorTitle = value;
				RaisePropertyChanged(() => SkinColorTitle);
			}
		}

		public string HairColorTitle
		{
			get => _hairColorTitle;
			private set
			{
				if (string.Equals(_hairColorTitle, value, StringComparison.Ordinal))
					return;
				_hairColorTitle = value;
				RaisePropertyChanged(() => HairColorTitle);
			}
		}

		/// <summary>
		/// True only for a ConcreteColor. Pass-through and diverse choices have no single color to
		/// show.
		/// </summary>
		public bool ShowSkinColorSwatch => SkinColor is ConcreteColor;

		public bool ShowHairColorSwatch => HairColor is ConcreteColor;

		/// <summary>
		/// True when either skin or hair options can be shown. Because CanShowSkinColorOptions
		/// returns true, this is currently always true.
		/// </summary>
		public bool ShowColorOptions => ShowSkinColorOptions || ShowHairColorOptions;

		public bool ShowSkinColorOptions => CanShowSkinColorOptions();

		/// <summary>
		/// Resolves services on each read, so the result follows the current editor's page set.
		/// </summary>
		public bool ShowHairColorOptions => CanShowHairColorOptions();

		/// <summary>
		/// Releases the page-set binding so it no longer pushes values into this instance. Setting
		/// the field to null makes a second call harmless.
		/// </summary>
		public void Dispose()
		{
			_pageSetBinding?.Dispose();
			_pageSetBinding = null;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The picker currently shown, created by ShowSubEditor. It receives editor changes and
		/// localization calls from this view model.
		/// </summary>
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
		/// <summary>
		/// Replacing the editor re-notifies every page-set-backed property, since their getters now
		/// read a different page set. It then hands the editor to the current sub-editor and
		/// rebuilds the binding.
		/// </summary>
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

				RaisePropertyChanged(() => FontFamily);
				RaisePropertyChanged(() => MessageWindowFontFamily);
				RaisePropertyChanged(() => FontSize);
				RaisePropertyChanged(() => FontSizeLabel);
				RaisePropertyChanged(() => LabelPlacement);
				RaisePropertyChanged(() => LabelPlacementLabel);
				RaisePropertyChanged(() => MessageWindowFontSize);
				RaisePropertyChanged(() => MessageWindowFontSizeLabel);
				RaisePropertyChanged(() => MessageWindowTextColor);
				RaisePropertyChanged(() => MessageWindowTextColorName);
				RaisePropertyChanged(() => PageBackgroundColor);
				RaisePropertyChanged(() => PageBackgroundColorName);
				RaisePropertyChanged(() => MessageBarBackgroundColor);
				RaisePropertyChanged(() => MessageBarBackgroundColorName);
				RaisePropertyChanged(() => MessageWindowBackgroundColor);
				RaisePropertyChanged(() => MessageWindowBackgroundColorName);
				RaisePropertyChanged(() => MessageWindowHighlightColor);
				RaisePropertyChanged(() => MessageWindowHighlightColorName);
				RaisePropertyChanged(() => ToolbarBackgroundColor);
				RaisePropertyChanged(() => ToolbarBackgroundColorName);
				RaisePropertyChanged(() => GridMarginFactor);
				RaisePropertyChanged(() => GridMarginFactorName);
				// Hair options depend on the editor's page-set content identifier, so they and the
				// combined flag are re-notified.
				RaisePropertyChanged(() => ShowHairColorOptions);
				RaisePropertyChanged(() => ShowColorOptions);
				RaisePropertyChanged(() => Editor);

                // Passes the new editor on, so an open picker does not keep working on the
                // previous page set.
                SubEditorViewModel?.TrySetPageSetEditor(value);

                // A new binding is created only when the new editor has a page set.
                if (_editor?.PageSet != null)
				{
					// The old binding is disposed before it is replaced, so two contexts never
					// push values into this instance at once.
					_pageSetBinding?.Dispose();
					_pageSetBinding = null;
					_pageSetBinding = new SimpleOneWayBindingContext<PageSetStyleViewModel, IPageSet>(this, _editor.PageSet,
						PageSetBindingDescription, true);
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Fills every title from the current Strings culture. It also refreshes the shared
		/// font-size and grid-margin tables used by the ...Label and ...Name properties, and
		/// forwards the call to the open sub-editor.
		/// </summary>
		public void Localize()
		{
			Title = Strings.PageSetSettingsCategory_Style;
			ButtonsSectionTitle = Strings.ButtonsSectionTitle;
			PagesSectionTitle = Strings.PagesSectionTitle;
			MessageWindowSectionTitle = Strings.MessageWindow;
			SymbolsSectionTitle = Strings.SymbolsSectionTitle;
			FontNameTitle = Strings.FontTitle;
			FontSizeTitle = Strings.FontSize;
			FontBoldTitle = Strings.BoldTitle;
			LabelPlacementTitle = Strings.Layout;
			MessageWindowFontNameTitle = Strings.FontTitle;
			MessageWindowTextColorTitle = Strings.MessageWindowTextColor;
			PageBackgroundColorTitle = Strings.PageBackground;
			MessageBarBackgroundColorTitle = Strings.MessageBarBackground;
			MessageWindowBackgroundColorTitle = Strings.MessageWindowBackground;
			MessageWindowHighlightColorTitle = Strings.MessageWindowSpeechHighlightColor;
			ToolbarBackgroundColorTitle = Strings.ToolbarBackground;
			GridMarginFactorTitle = Strings.GridMarginFactor;
			LinkVisualizationTitle = Strings.LinkVisualization;
			NavigationButtonSectionTitle = Strings.NavigationType_NavigationButtons;
			NavigationButtonStyleTitle = Strings.NavigationButtonTitle;
			SkinColorTitle = Strings.SkinColorTitle;
			HairColorTitle = Strings.HairColorTitle;
			FontSizeInfo.Localize();
			GridMarginFactorInfo.Localize();

			SubEditorViewModel?.TryLocalize();
		}

		/// <summary>
		/// Replaces SubEditorViewModel with a picker for the requested setting. Most pickers
		/// receive this view model, the name of the property they edit, a string-resource key for
		/// their title, and StyleTitle as a further key.
		/// </summary>
		public void ShowSubEditor(PageSetStyleSubEditorType subEditor)
		{
			switch (subEditor)
			{
				case PageSetStyleSubEditorType.FontSize:
					// nameof in the interpolation yields plain property and resource names, so
					// renaming a property here also renames the string passed to the picker.
					SubEditorViewModel = new GenericFontSizePickerViewModel(this, $"{nameof(FontSize)}", $"{nameof(Strings.LabelFontSizeTitle)}", $"{nameof(Strings.StyleTitle)}");
					break;
				case PageSetStyleSubEditorType.LabelPlacement:


					// Offers the layouts in the order given by
					// SmartSymLayoutHelper.OrderedLayoutOptions, cast to Enum so the generic enum
					// picker can hold them.
					SubEditorViewModel = new EnumPickerViewModel(
						this,
						$"{nameof(LabelPlacement)}",
						$"{nameof(Strings.Layout)}",
						$"{nameof(Strings.StyleTitle)}", SmartSymLayoutHelper.OrderedLayoutOptions.Cast<Enum>(), null, true);
					break;
				case PageSetStyleSubEditorType.MessageWindowFontSize:
					SubEditorViewModel = new GenericFontSizePickerViewModel(this, $"{nameof(MessageWindowFontSize)}", $"{nameof(Strings.MessageWindowFontSizeTitle)}", $"{nameof(Strings.StyleTitle)}");
					break;
				case PageSetStyleSubEditorType.Font:
					SubEditorViewModel = new GenericFontPickerViewModel(this, $"{nameof(FontFamily)}", $"{nameof(Strings.FontTitle)}", $"{nameof(Strings.StyleTitle)}");
					break;
				case PageSetStyleSubEditorType.MessageWindowFont:
					SubEditorViewModel = new GenericFontPickerViewModel(this, $"{nameof(MessageWindowFontFamily)}", $"{nameof(Strings.MessageWindowFontEditTitle)}", $"{nameof(Strings.StyleTitle)}");
					break;
				case PageSetStyleSubEditorType.MessageWindowTextColor:
					// The text color palette leaves out the clear color.
					var colorPalette = ColorPalette.Colors.Except(new[] { BritezaColors.Clear });

					SubEditorViewModel = new ColorPickerViewModel(
						this,
						$"{nameof(MessageWindowTextColor)}",
						$"{nameof(Strings.MessageWindowTextColorTitle)}",
						$"{nameof(Strings.StyleTitle)}",
						colorPalette);
					break;
			// This and the following color pickers are built without a palette argument, unlike
			// the text color picker.
			case PageSetStyleSubEditorType.PageColor:
				SubEditorViewModel = new ColorPickerViewModel(
					this,
					$"{nameof(PageBackgroundColor)}",
					$"{nameof(Strings.PageBackground)}",
					$"{nameof(Strings.StyleTitle)}");
				break;
			case PageSetStyleSubEditorType.MessageBarColor:
				SubEditorViewModel = new ColorPickerViewModel(
					this,
					$"{nameof(MessageBarBackgroundColor)}",
					$"{nameof(Strings.MessageBarBackgroundTitle)}",
					$"{nameof(Strings.StyleTitle)}");
				break;
			case PageSetStyleSubEditorType.MessageWindowColor:
					SubEditorViewModel = new ColorPickerViewModel(
						this,
						$"{nameof(MessageWindowBackgroundColor)}",
						$"{nameof(Strings.MessageWindowBackgroundTitle)}",
						$"{nameof(Strings.StyleTitle)}");
					break;
				case PageSetStyleSubEditorType.MessageWindowHighlightColor:
					SubEditorViewModel = new ColorPickerViewModel(
						this,
						$"{nameof(MessageWindowHighlightColor)}",
						$"{nameof(Strings.MessageWindowSpeechHighlightColorTitle)}",						
						$"{nameof(Strings.StyleTitle)}");
					break;
				case PageSetStyleSubEditorType.ToolbarColor:
					SubEditorViewModel = new ColorPickerViewModel(
						this,
						$"{nameof(ToolbarBackgroundColor)}",
						$"{nameof(Strings.ToolbarBackground)}",
						$"{nameof(Strings.StyleTitle)}");
					break;
				case PageSetStyleSubEditorType.GridMarginFactor:
					SubEditorViewModel = new GenericGridMarginFactorPickerViewModel(this, $"{nameof(GridMarginFactor)}", $"{nameof(Strings.GridMarginFactor)}", $"{nameof(Strings.StyleTitle)}");
					break;
				case PageSetStyleSubEditorType.LinkVisualization:
					// The link indicator picker receives the editor itself rather than this view
					// model.
					SubEditorViewModel = new PageSetLinkIndicatorStyleViewModel(Editor, $"{nameof(Strings.LinkVisualization)}");
					break;
				case PageSetStyleSubEditorType.SkinColor:
				// Unlike the other cases, the title is passed as already-localized text
				// (Strings.SkinColorTitle), not as a resource key. The choices are PresetColors
				// (pass-through and diverse) and the skin palette.
				SubEditorViewModel = new ColorInfoPickerViewModel(
					this,
					nameof(SkinColor),
					Strings.SkinColorTitle,					
					nameof(Strings.StyleTitle),
					PresetColors,
					SkinColors,
					new PersistedCustomColorPalette(GlobalSettings, nameof(IGlobalSettings.SerializedCustomSkinColors)), false);
				break;
			case PageSetStyleSubEditorType.HairColor:
				// Mirrors the skin case using the hair palette and the SerializedCustomHairColors
				// setting.
				SubEditorViewModel = new ColorInfoPickerViewModel(
					this,
					nameof(HairColor),
					Strings.HairColorTitle,					
					nameof(Strings.StyleTitle),
					PresetColors,
					HairColors,
					new PersistedCustomColorPalette(GlobalSettings, nameof(IGlobalSettings.SerializedCustomHairColors)), false);
				break;
			case PageSetStyleSubEditorType.NavigationButtonEditor:
					// Receives the raw _editor field and the style category key.
					SubEditorViewModel = new NavigationButtonEditorViewModel(nameof(Strings.PageSetSettingsCategory_Style), _editor);
					break;
				// An unhandled type only writes a debug line; the current sub-editor stays as it
				// was.
				default:
					Debug.WriteLine("warn default not known");
					break;
			}
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Converts the stored SymbolPersonColors into IColorInfo values for the skin and hair
		/// properties, matching colors against the palettes to find display names.
		/// </summary>
		private void UpdateColorInfo()
		{
			// A missing color maps to PassthruColor and the auto-diverse marker maps to
			// DiverseColor. Any other color maps to ConcreteColor.
			IColorInfo ToColorInfo(SymbolColor? value, IColorInfo[] palette)
			{
				if (!value.HasValue)
					return new PassthruColor();

				var color = value.Value;
				if (color.Equals(AutoDiversity.AutoDiverseSymbolColor))
					return new DiverseColor();

				var britezaColor = color.ToBritezaColor();
				// Looks for a ConcreteColor in the palette with an equal color. For example, a
				// skin color that equals a palette entry takes that entry's name, while any other
				// color is named BritezaColors.CustomColorName.
				var defColor = palette.FirstOrDefault((ci) => (ci is ConcreteColor cc) && cc.Color.Equals(britezaColor));
				return new ConcreteColor(britezaColor, defColor?.Name ?? BritezaColors.CustomColorName);
			}

			// A null SymbolPersonColors makes both skin and hair PassthruColor through the
			// null-conditional access.
			_skinColor = ToColorInfo(SymbolPersonColors?.SkinColor, SkinColors);
			_hairColor = ToColorInfo(SymbolPersonColors?.HairColor, HairColors);
		}

		/// <summary>
		/// Builds a new SymbolPersonColors from the current one, lets the setter place the
		/// converted color, and assigns the result. That assignment triggers the validity check,
		/// the color-info refresh and the page-set operation.
		/// </summary>
		private void UpdateSymbolPersonColors(
			IColorInfo value,
			Action<SymbolPersonColors, SymbolColor?> setter)
		{
			// A new object is assigned rather than the current one being changed, so the setter
			// sees a new value and compares it against the page set's own.
			var symbolColors = new SymbolPersonColors(SymbolPersonColors);
			// NoColor clears the member and DiverseColor stores the auto-diverse marker. Any other
			// IColorInfo type leaves the member as it came from the current colors.
			if (value is NoColor)
			{
				setter?.Invoke(symbolColors, null);
			}
			else if (value is DiverseColor)
			{
				setter?.Invoke(symbolColors, AutoDiversity.AutoDiverseSymbolColor);
			}
			else if (value is ConcreteColor cc)
			{
				// A concrete choice is stored as a SymbolColor built from the color's ARGB value
				// cast to uint.
				setter?.Invoke(symbolColors, new SymbolColor((uint)cc.Color.ARGB));
			}
			SymbolPersonColors = symbolColors;
		}
		/// <summary>
		/// Skin options are offered for every page set.
		/// </summary>
		private bool CanShowSkinColorOptions()
		{
			return true;
		}

		/// <summary>
		/// Hair options are hidden when the bundled page set behind the current content identifier
		/// has the Objects symbol type.
		/// </summary>
		private bool CanShowHairColorOptions()
		{
			var bundledPageSetService = CoreIoc.Provider.Resolve<IBundledPageSetService>();
			var basePageSet = bundledPageSetService.GetBundledPageSet(_editor?.PageSet?.ContentIdentifier);
			if (basePageSet.Metadata?.SymbolType == PageSetSymbolType.Objects)
			{
				return false;
			}

			return true;
		}
		#endregion

        #region Fields

        /// <summary>
        /// Maps each view-model property to the page-set member it follows. Mostly the names match;
        /// the exceptions are LabelPlacement to SmartSymLayout, PageSetSupportsToolbar to
        /// HasToolBarCapability, and UseDefaultNavigationButtonStyle to
        /// UseDefaultScrollButtonStyle.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<PageSetStyleViewModel, IPageSet>
			PageSetBindingDescription = new SimpleOneWayBindingDescription<PageSetStyleViewModel, IPageSet>
			{
				{ vm => vm.FontFamily, m => m.FontFamily },
				{ vm => vm.FontSize, m => m.FontSize },
				{ vm => vm.FontStyle, m => m.FontStyle },
				{ vm => vm.LabelPlacement, m => m.SmartSymLayout },
				{ vm => vm.MessageWindowFontSize, m => m.MessageWindowFontSize },
				{ vm => vm.MessageWindowFontFamily, m => m.MessageWindowFontFamily },
				{ vm => vm.MessageWindowTextColor, m => m.MessageWindowTextColor },
				{ vm => vm.PageBackgroundColor, m => m.PageBackgroundColor },
				{ vm => vm.MessageBarBackgroundColor, m => m.MessageBarBackgroundColor },
				{ vm => vm.MessageWindowBackgroundColor, m => m.MessageWindowBackgroundColor },
				{ vm => vm.ToolbarBackgroundColor, m => m.ToolBarBackgroundColor },
				{ vm => vm.GridMarginFactor, m => m.GridMarginFactor },
				{ vm => vm.SymbolPersonColors, m => m.SymbolPersonColors },
                { vm => vm.PageSetSupportsToolbar, m => m.HasToolBarCapability },
				{ vm => vm.UseDefaultNavigationButtonStyle, m => m.UseDefaultScrollButtonStyle },
				{ vm => vm.LinkIndicatorStyle, m => m.LinkIndicatorStyle },
			};

		/// <summary>
		/// Backing field for Editor. CanShowHairColorOptions and two sub-editor cases read it
		/// directly.
		/// </summary>
		private IPageSetEditor _editor;
		
		/// <summary>
		/// Bound copy of the page set's font style, read by FontStyle and IsFontBold.
		/// </summary>
		private global::Snap.Core.Common.BritezaFontStyle _fontStyle;
		private bool _useDefaultNavigationButtonStyle;
		private string _title;
		private string _buttonsSectionTitle;
		private string _pagesSectionTitle;
		private string _messageWindowSectionTitle;
		private string _symbolsSectionTitle;
		private string _fontNameTitle;
		private string _fontSizeTitle;
		private string _fontBoldTitle;
		private string _labelPlacementTitle;
		private string _messageWindowFontSizeTitle;
		private string _messageWindowTextColorTitle;
		private string _messageWindowFontNameTitle;
		private string _pageBackgroundColorTitle;
		private string _messageBarBackgroundColorTitle;
		private string _messageWindowBackgroundColorTitle;
		private string _messageWindowHighlightColorTitle;
		private string _toolbarBackgroundColorTitle;
		private string _gridMarginFactorTitle;
		private string _linkVisualizationTitle;
		private string _navigationButtonSectionTitle;
		private string _navigationButtonStyleTitle;
		private bool _pageSetSupportsToolbar;
		private string _skinColorTitle;
		private string _hairColorTitle;

		/// <summary>
		/// Current picker; null until ShowSubEditor first runs.
		/// </summary>
		private IMvxViewModel _subEditorViewModel;
		/// <summary>
		/// The only binding context this instance owns. It is replaced in the Editor setter and
		/// disposed in Dispose.
		/// </summary>
		private SimpleOneWayBindingContext<PageSetStyleViewModel, IPageSet> _pageSetBinding;
		private IColorInfo _skinColor;
		private IColorInfo _hairColor;
		/// <summary>
		/// Last accepted symbol person colors, possibly null after the validity check.
		/// </summary>
		private ISymbolPersonColors _symbolColors;
		/// <summary>
		/// Bound copy of the page set's link indicator style.
		/// </summary>
		private LinkIndicatorStyle _linkIndicatorStyle;
		/// <summary>
		/// Static cache behind GlobalSettings, shared across all instances.
		/// </summary>
		private static IGlobalSettings _globalSettings;

		/// <summary>
		/// Wraps every palette color in a ConcreteColor once per type, so UpdateColorInfo and the
		/// pickers share the same arrays.
		/// </summary>
		static PageSetStyleViewModel()
		{
			SkinColors = ColorPalette.SkinColors.Select((c) => new ConcreteColor(c)).ToArray();
			HairColors = ColorPalette.HairColors.Select((c) => new ConcreteColor(c)).ToArray();
		}

		#endregion

		#region Colors

		/// <summary>
		/// The non-concrete choices offered ahead of the palettes in both skin and hair pickers.
		/// </summary>
		private static readonly IColorInfo[] PresetColors = new IColorInfo[] { new PassthruColor(), new DiverseColor() };
		private static readonly IColorInfo[] SkinColors;
		private static readonly IColorInfo[] HairColors;

		#endregion
	}
}
