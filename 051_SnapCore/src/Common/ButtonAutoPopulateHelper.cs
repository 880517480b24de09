/*
 * Refreshes a simple button's label and image from an auto-populator and wraps whatever changed in
 * a single edit operation. Ownership rules decide which of the two may be refreshed, and values
 * equal to the current ones are dropped. Null is returned when nothing would change or
 * auto-population does not apply.
 */
using System;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;

namespace Snap.Core.Common
{
    public static class ButtonAutoPopulateHelper
    {
        public static IEditOperation AutoPopulateButtonIfNecessary(this Button button,
            IButtonAutoPopulator autoPopulator,
            Page ownerPage,
            ButtonPropertyOwnership buttonPropertyOwnership)
        {
            if (autoPopulator == null)
            {
                return null;
            }

            if (CanAutoPopulateButton(button) == false)
            {
                return null;
            }

            // A button not yet on a page takes the owner page's language model; the owner page's
            // page set is used for the lookups either way.
            var languageModel = button.Page == null
                ? ownerPage.LanguageModel
                : button.LanguageModel;

            string newLabel = null;
            if (ShouldAutoPopulateLabel(button))
            {
                var autoPopulateLabel = autoPopulator.GetAutoPopulateLabel(ownerPage.PageSet, languageModel);

                // Ownership is written straight onto the button here, outside the returned
                // operation, and only when the label really changes.
                if (!string.Equals(button.Label, autoPopulateLabel, StringComparison.CurrentCulture))
                {
                    newLabel = autoPopulateLabel;
                    button.LabelOwnership = buttonPropertyOwnership;
                }
            }

            IBritezaImage newImage = null;
            if (ShouldAutoPopulateImage(button))
            {
                var autoPopulateImage = autoPopulator.GetAutoPopulateImage(ownerPage.PageSet, languageModel);
                if (!SnapUtils.SafeEqualityCheck(button.Image, autoPopulateImage, (b, n) => b.Equals(n)))
                {
                    newImage = autoPopulateImage;
                    button.ImageOwnership = buttonPropertyOwnership;
                }
            }

            // Picks the narrowest operation: image only, label only, or both together, each with
            // its own description key.
            if (newLabel == null && newImage == null)
            {
                return null;
            }
            else if (newLabel == null)
            {
                return button.FactoryChangeImageOperation(newImage, "PageContentImageChangeDescription");
            }
            else if (newImage == null)
            {
                return button.FactoryChangeLabelOperation(newLabel, "PageContentLabelChangeDescription");
            }
            else
            {
                return button.FactoryChangeLabelAndImageOperation(newLabel, newImage, "PageContentLabelAndImageChangeDescription");
            }
        }

        public static bool IsRemoveOperation(CommandEditOperation editOperation)
        {
            return editOperation == CommandEditOperation.Clear ||
                   editOperation == CommandEditOperation.Remove ||
                   editOperation == CommandEditOperation.RemoveLinks;
        }

        /// <summary>
        /// Only Simple buttons qualify, and a missing content type handler does not block
        /// auto-population.
        /// </summary>
        private static bool CanAutoPopulateButton(Button button)
        {
            return button.ContentType == ButtonContentType.Simple
                && (button.ContentTypeHandler?.CanAutoPopulate ?? true);
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a Command-owned label is always refreshed and an
        /// unowned one only while it is null or empty; any other ownership never is.
        /// </summary>
        private static bool ShouldAutoPopulateLabel(Button button)
        {
            return
                button.LabelOwnership == ButtonPropertyOwnership.Command ||
                string.IsNullOrEmpty(button.Label) && button.LabelOwnership == ButtonPropertyOwnership.NotSet;
        }

        private static bool ShouldAutoPopulateImage(Button button)
        {
            return
                button.ImageOwnership == ButtonPropertyOwnership.Command ||
                button.Image == null && button.ImageOwnership == ButtonPropertyOwnership.NotSet;
        }
    }
}
