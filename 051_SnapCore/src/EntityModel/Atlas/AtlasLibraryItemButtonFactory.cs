/*
 * Builds the buttons shown on library folder pages. Both kinds share the same styling fields
 * (black label, white background, no border colour and zero border thickness). Each gets a single
 * command inserted through a locally executed command-sequence edit operation: an item button
 * opens its library item, and a back button goes back.
 */
using Snap.Core.Atlas.Interfaces;
using Briteza.LanguageModel.Core;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;

namespace Snap.Core.EntityModel.Atlas;

public static class AtlasLibraryItemButtonFactory
{
    private static readonly BritezaColor AtlasButtonLabelColor = BritezaColors.Black;
    private static readonly BritezaColor AtlasButtonBackgroundColor = BritezaColors.PureWhite;
    private static readonly BritezaColor AtlasButtonBorderColor = null;
    private static readonly float AtlasButtonBorderWidth = 0f;
        
    public static Button FactoryAtlasLibraryItemButton(IAtlasLibraryItem item, ILanguageModel languageModel)
    {
        var button = ElementReference.Factory(ElementType.Button).GetAs<Button>();
        button.Tag = item;
        // set common styling
        button.LabelColor = AtlasButtonLabelColor;
        button.BackgroundColor = AtlasButtonBackgroundColor;
        button.BorderColor = AtlasButtonBorderColor;
        button.BorderThickness = AtlasButtonBorderWidth;
        button.Label = item.Name;

        button.Language = languageModel.Name;
        // set command sequence
        var command = new OpenAtlasLibraryItem();
        // The command gets only the item's type, name and id, while the full item object stays in
        // the button's Tag.
        command.LibraryItemType = item.ItemType;
        command.Name = item.Name;
        command.Id = item.Id;
        button.CommandSequence.FactoryCommandSequenceEditOperation(CommandEditOperation.Insert, command, 0, 0).ExecuteAndInvert();
        return button;
    }

    public static Button FactoryBackButton(IPageSet pageSet, ILanguageModel languageModel)
    {
        var button = ElementReference.Factory(ElementType.Button).GetAs<Button>();
        // set common styling
        button.LabelColor = AtlasButtonLabelColor;
        button.BackgroundColor = AtlasButtonBackgroundColor;
        button.BorderColor = AtlasButtonBorderColor;
        button.BorderThickness = AtlasButtonBorderWidth;
        button.Language = languageModel.Name;
        // set command sequence
        var command = new GoBack();
        // Unlike item buttons, the back button takes its label and image from the GoBack command
        // for this page set and language, and it has no Tag.
        button.Label = command.GetAutoPopulateLabel(pageSet, languageModel);
        button.Image = command.GetAutoPopulateImage(pageSet, languageModel);
        button.CommandSequence.FactoryCommandSequenceEditOperation(CommandEditOperation.Insert, command, 0, 0).ExecuteAndInvert();
        return button;
    }
}
