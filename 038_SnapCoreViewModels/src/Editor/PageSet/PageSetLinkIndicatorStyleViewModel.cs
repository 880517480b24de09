/*
 * Exposes a page set's link indicator style and corner tab color for editing, reading and writing
 * them through `Editor.PageSet`. When `PageSet` is null, getters fall back to defaults and setters
 * only raise notifications. The stored corner tab color is split into two bindable halves: a fully
 * opaque `CornerTabSolidColor` and an alpha-only `CornerTabOpacity`. Each setter rebuilds the
 * stored color from the half it changes plus the current value of the other half. `Localize` fills
 * the display labels, including the derived color and percentage texts.
 */
using System;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Converters;

namespace Snap.Core.ViewModels.Editor.PageSet;

public class PageSetLinkIndicatorStyleViewModel : SnapViewModelBase, IParentEditorViewModel
{
	readonly string _titleKey;

	public PageSetLinkIndicatorStyleViewModel(IPageSetEditor editor, string titleKey)
	{
		// `Editor` must be assigned before `Localize`, because `Localize` reads the corner tab
		// color through `Editor.PageSet`.
		Editor = editor;
		_titleKey = titleKey;

		Localize();
	}

	SimpleOneWayBindingContext<PageSetLinkIndicatorStyleViewModel, Snap.Core.EntityModel.PageSet>? _bindingContext;

	public LinkIndicatorStyle LinkIndicatorStyle
	{
		// With no page set this yields the enum's default value, so assigning that default is then
		// ignored by the check below.
		get => Editor.PageSet?.LinkIndicatorStyle ?? default;
		set
		{
			if (LinkIndicatorStyle == value)
				return;

			if (Editor.PageSet is not null)
				Editor.PageSet.LinkIndicatorStyle = value;

			RaisePropertyChanged(nameof(LinkIndicatorStyle));
		}
	}

	BritezaColor? ModelCornerTabColor
	{
		// Falls back to the page set default both when there is no page set and when its stored
		// color is null.
		get => Editor.PageSet?.LinkIndicatorCornerTabColor ?? PageSetProperties.DefaultLinkIndicatorCornerTabColor;
		set
		{
			if (Equals(ModelCornerTabColor, value))
				return;

			if (Editor.PageSet is not null)
				Editor.PageSet.LinkIndicatorCornerTabColor = value;
			// Notifies both derived halves, since either may change when the combined color
			// changes.
			RaisePropertyChanged(nameof(CornerTabSolidColor));
			RaisePropertyChanged(nameof(CornerTabOpacity));
			RaisePropertyChanged(nameof(ModelCornerTabColor));
		}
	}

	public BritezaColor CornerTabSolidColor
	{
		// Same color as the stored one, with alpha forced to 255.
		get => new(ModelCornerTabColor, 255);
		set
		{
			if (Equals(CornerTabSolidColor, value))
				return;

			// Keeps the current alpha, so picking a new color does not reset opacity.
			ModelCornerTabColor = new(value, CornerTabOpacity);
			// Runs after the model is updated, so the label shows the newly stored color.
			ColorValueLabel = BritezaColorToStringValueConverter.Convert(CornerTabSolidColor);
			RaisePropertyChanged(nameof(CornerTabSolidColor));
		}
	}

	public int CornerTabOpacity
	{
		// Alpha of the stored color, 0 to 255.
		get => ModelCornerTabColor.A;
		set
		{
			if (CornerTabOpacity == value)
				return;

			// Keeps the current solid color and replaces only the alpha.
			ModelCornerTabColor = new(CornerTabSolidColor, value);
			OpacityPercentLabel = UpdateOpacityPercentageLabel(CornerTabOpacity);
			RaisePropertyChanged(nameof(CornerTabOpacity));
		}
	}

	string _noneLabel = null!;

	public string NoneLabel
	{
		get => _noneLabel;
		private set
		{
			if (string.Equals(_noneLabel, value, StringComparison.Ordinal))
				return;
			_noneLabel = value;
			RaisePropertyChanged(nameof(NoneLabel));
		}
	}

	string _iconLabel = null!;

	public string IconLabel
	{
		get => _iconLabel;
		private set
		{
			if (string.Equals(_iconLabel, value, StringComparison.Ordinal))
				return;
			_iconLabel = value;
			RaisePropertyChanged(nameof(IconLabel));
		}
	}

	string _foldersLabel = null!;

	public string FoldersLabel
	{
		get => _foldersLabel;
		private set
		{
			if (string.Equals(_foldersLabel, value, StringComparison.Ordinal))
				return;
			_foldersLabel = value;
			RaisePropertyChanged(nameof(FoldersLabel));
		}
	}

	string _cornerTabLabel = null!;

	public string CornerTabLabel
	{
		get => _cornerTabLabel;
		private set
		{
			if (string.Equals(_cornerTabLabel, value, StringComparison.Ordinal))
				return;
			_cornerTabLabel = value;
			RaisePropertyChanged(nameof(CornerTabLabel));
		}
	}

	string _colorLabel = null!;

	public string ColorLabel
	{
		get => _colorLabel;
		private set
		{
			if (string.Equals(_colorLabel, value, StringComparison.Ordinal))
				return;
			_colorLabel = value;
			RaisePropertyChanged(nameof(ColorLabel));
		}
	}

	string _colorValueLabel = null!;

	public string ColorValueLabel
	{
		get => _colorValueLabel;
		private set
		{
			if (string.Equals(_colorValueLabel, value, StringComparison.Ordinal))
				return;
			_colorValueLabel = value;
			RaisePropertyChanged(nameof(ColorValueLabel));
		}
	}

	string _styleLabel = null!;

	public string StyleLabel
	{
		get => _styleLabel;
		private set
		{
			if (string.Equals(_styleLabel, value, StringComparison.Ordinal))
				return;
			_styleLabel = value;
			RaisePropertyChanged(nameof(StyleLabel));
		}
	}

	string _opacityLabel = null!;

	public string OpacityLabel
	{
		get => _opacityLabel;
		private set
		{
			if (string.Equals(_opacityLabel, value, StringComparison.Ordinal))
				return;
			_opacityLabel = value;
			RaisePropertyChanged(nameof(OpacityLabel));
		}
	}

	string _opacityPercentLabel = null!;

	public string OpacityPercentLabel
	{
		get => _opacityPercentLabel;
		private set
		{
			if (string.Equals(_opacityPercentLabel, value, StringComparison.Ordinal))
				return;
			_opacityPercentLabel = value;
			RaisePropertyChanged(nameof(OpacityPercentLabel));
		}
	}

	string _title = null!;

	public string Title
	{
		get => _title;
		private set
		{
			if (string.Equals(_title, value, StringComparison.Ordinal))
				return;
			_title = value;
			RaisePropertyChanged(nameof(Title));
		}
	}

	public void Dispose()
	{
		// Nulling the field makes a repeated call do nothing further.
		_bindingContext?.Dispose();
		_bindingContext = null;
		GC.SuppressFinalize(this);
	}

	IMvxViewModel? _subEditorViewModel;

	public IMvxViewModel? SubEditorViewModel
	{
		get => _subEditorViewModel;
		set
		{
			if (Equals(_subEditorViewModel, value))
				return;
			_subEditorViewModel = value;
			RaisePropertyChanged(nameof(SubEditorViewModel));
		}
	}

	IPageSetEditor _editor = null!;

	public IPageSetEditor Editor
	{
		get => _editor;
		set
		{
			// Reassigning the same editor is ignored, so the dependent notifications below fire
			// only on a real change.
			if (Equals(_editor, value))
				return;
			_editor = value;

			// Every value derived from the old editor's page set is re-announced so bindings
			// reread from the new one.
			RaisePropertyChanged(nameof(LinkIndicatorStyle));
			RaisePropertyChanged(nameof(ModelCornerTabColor));
			RaisePropertyChanged(nameof(CornerTabSolidColor));
			RaisePropertyChanged(nameof(CornerTabOpacity));
			RaisePropertyChanged(nameof(Editor));

			// An open sub editor is pointed at the same new editor.
			SubEditorViewModel?.TrySetPageSetEditor(value);

			_bindingContext?.Dispose();
			_bindingContext = null;
		}
	}

	public void Localize()
	{
		NoneLabel = Strings.LinkIndicatorStyle_None;
		IconLabel = Strings.LinkIndicatorStyle_Icons;
		FoldersLabel = Strings.LinkIndicatorStyle_Folders;
		CornerTabLabel = Strings.LinkIndicatorStyle_CornerTab;
		ColorLabel = Strings.ColorTitle;
		StyleLabel = Strings.StyleTitle;
		OpacityLabel = Strings.Opacity;

		// These two labels are derived from model data rather than resources, so they are
		// recomputed on every localization pass.
		ColorValueLabel = BritezaColorToStringValueConverter.Convert(CornerTabSolidColor);
		OpacityPercentLabel = UpdateOpacityPercentageLabel(CornerTabOpacity);

		// With an empty or null key, `Title` keeps its previous value, which is null if never set.
		if (!string.IsNullOrEmpty(_titleKey))
			Title = Localizer.Instance.Localize(_titleKey, Strings.Culture);
	}

	public void ShowSubEditor(LinkIndicatorSubEditorType subEditor)
	{
		switch (subEditor)
		{
			case LinkIndicatorSubEditorType.CornerTabColor:
				// The picker is given the property name `CornerTabSolidColor`, so it edits the
				// opaque half and opacity is left unchanged. Other enum values leave
				// `SubEditorViewModel` unchanged.
				SubEditorViewModel = new ColorPickerViewModel(this, nameof(CornerTabSolidColor), "CornerTabColor", _titleKey);
				break;
		}
	}

	public string UpdateOpacityPercentageLabel(int opacity)
	{
		// Converts alpha to a percentage, truncating the fraction: 128 gives 50.19, which becomes
		// "50%", and 255 gives "100%".
		var label = (int)(opacity / 255d * 100);
		return $"{label}%";
	}
}
