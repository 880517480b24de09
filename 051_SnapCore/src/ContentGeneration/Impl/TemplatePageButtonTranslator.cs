using System.Collections.Generic;
using System.Xml.Linq;
using Snap.Core.Common;
using Snap.Core.EntityModel;

namespace Snap.Core.ContentGeneration.Impl
{
    /// <summary>
    /// Turns template buttons into buttons on one output page, caching them so repeated template
    /// buttons map to shared output buttons. Nodes with missing images go into the caller's
    /// collection, keyed by DataSourceId.
    /// </summary>
    public class TemplatePageButtonTranslator
    {
        private readonly Page _page;
        private readonly IContentTagHelper _tagHelper = new SnapContentTagHelper();

        public Dictionary<int, Button> ButtonsPerNode = new Dictionary<int, Button>();

        public HashSet<Button> ButtonsPerNodeRemoved = new HashSet<Button>();

        public Dictionary<string, Button> ButtonsPerTag = new Dictionary<string, Button>();

        public Dictionary<int, Button> PassthruGenericButtons = new Dictionary<int, Button>();

        public Dictionary<Button, Button> PassthruTemplateButtons = new Dictionary<Button, Button>();

        public TemplatePageButtonTranslator(Dictionary<int, IContentNode<XElement>> unfoundSymbolCollection, Page pageOut)
        {
            UnfoundSymbolCollection = unfoundSymbolCollection;
            _page = pageOut;
        }

        private Dictionary<int, IContentNode<XElement>> UnfoundSymbolCollection { get; }

        public Button GetButton<TContent>(Button btnIn, IContentNode<TContent> node)
            where TContent : XElement
        {
            Button btnOut;

            var bAttributeCollectionLink = ButtonHasAttribute(btnIn, BtnAttribute.CollectionLink, _tagHelper);
            var bAttributeLclId = ButtonHasAttribute(btnIn, BtnAttribute.LclId, _tagHelper);

            // Order of tests matters: a tagless button never reaches the attribute checks, and
            // LclId wins over CollectionLink when a tag has both.
            if (string.IsNullOrEmpty(btnIn.ContentTag))
            {
                // If button has no content tag, then always passthru, referencing original symbol
                if (PassthruGenericButtons.TryGetValue(btnIn.Id, out btnOut) == false)
                {
                    // Copy it!
                    var elem = btnIn.ElementReference;
                    // Copied only once per template button Id; later calls return the cached
                    // button.
                    var originalBtnCopy = elem.DeepCopy(null);

                    // Set the OWNER page (since we want to reference the original symbol in the original page set
                    // of the btn
                    originalBtnCopy.__InternalSetPage(_page);

                    // add it!
                    _page.__InternalAddElement(originalBtnCopy);

                    // Return it!
                    btnOut = originalBtnCopy.GetAs<Button>();
                    PassthruGenericButtons[btnIn.Id] = btnOut;
                }
            }
            else if (bAttributeLclId)
            {
                // This is a mini-link, and is stating that we want to share the exact same reference to the button AND symbol, since
                // they are likely positioned all in close proximity to one another.
                if (PassthruTemplateButtons.TryGetValue(btnIn, out btnOut) == false)
                {
                    PassthruTemplateButtons[btnIn] = btnOut = FactoryButton(_page, node, btnIn);
                }
            }
            else if (bAttributeCollectionLink)
            {
                // If button has a collection link, then share the button and symbol page data among all
                // buttons of this type.
                if (ButtonsPerTag.TryGetValue(btnIn.ContentTag, out btnOut) == false)
                {
                    // Keyed by the raw ContentTag string, so only buttons with identical tag text
                    // share one output button.
                    ButtonsPerTag[btnIn.ContentTag] = btnOut = FactoryButton(_page, node, btnIn);
                }
            }
            else // btn is WordList; SpPage
            {
                // Callers must handle null: a template button in ButtonsPerNodeRemoved yields no
                // button.
                if (ButtonsPerNodeRemoved.Contains(btnIn))
                {
                    // This button has already been removed for this particular WordList.
                    return null;
                }

                // One button per data-source node, so the same node reached through another
                // template button reuses the first button and its styling.
                if (ButtonsPerNode.TryGetValue(node.DataSourceId, out btnOut) == false)
                {
                    ButtonsPerNode[node.DataSourceId] = btnOut = FactoryButton(_page, node, btnIn);
                }
            }

            // That's all folks!
            return btnOut;
        }

        /// <summary>
        /// Matches only the last two branches of GetButton: CollectionLink buttons are looked up by
        /// tag, all others by node id.
        /// </summary>
        public bool AlreadyMadeButton(Button btnIn, int nodeId)
        {
            return ButtonHasAttribute(btnIn, BtnAttribute.CollectionLink, _tagHelper)
                ? ButtonsPerTag.ContainsKey(btnIn.ContentTag)
                : ButtonsPerNode.ContainsKey(nodeId);
        }

        private Button FactoryButton<TContent>(Page page, IContentNode<TContent> node, Button btnTemplate)
            where TContent : XElement
        {
            // Check for missing images; mark the label and remember the node
            var sUnfoundSymbol = "";
            // Missing means the node has an image entry without data, or neither node nor template
            // has an image. Example: label "Apple" becomes "Apple(xxx)".
            var isMissingImage = (node.HasImage && node.Image?.Data == null) || (!node.HasImage && btnTemplate.Image == null);
            if (isMissingImage)
            {
                sUnfoundSymbol = "(xxx)";
                // A later miss on the same node overwrites the entry instead of adding one.
                UnfoundSymbolCollection[node.DataSourceId] = (IContentNode<XElement>)node;
            }

            var ret = page.FactoryButton();
            ret.AudioCue                   = null;
            ret.AudioCueRecording          = btnTemplate.AudioCueRecording;
            ret.BackgroundColor            = btnTemplate.BackgroundColor;
            ret.BorderColor                = btnTemplate.BorderColor;
            ret.BorderThickness            = btnTemplate.BorderThickness;
            ret.ContentTag                 = btnTemplate.ContentTag ?? string.Empty;
            ret.ContentType                = btnTemplate.ContentType;
            ret.FontFamily                 = btnTemplate.FontFamily;
            ret.FontSize                   = btnTemplate.FontSize;
            ret.FontStyle                  = btnTemplate.FontStyle;
            // A template image takes precedence over the node's image.
            ret.Image                      = btnTemplate.Image ?? node.Image;
            // User ownership keeps these from being replaced later, since auto-populate only
            // rewrites Command-owned properties or unset, empty ones.
            ret.ImageOwnership             = ButtonPropertyOwnership.User;
            ret.Label                      = node.Label + sUnfoundSymbol;
            ret.LabelColor                 = btnTemplate.LabelColor;
            ret.LabelOwnership             = ButtonPropertyOwnership.User;
            // Message is dropped when it would repeat the label. The comparison is ordinal and
            // case-sensitive, so label "Hi" with speak text "hi" keeps the message.
            ret.Message                    = (node.Label != null && node.Label.Equals(node.SpeakText)) ? null : node.SpeakText;
            ret.MessageRecording           = btnTemplate.MessageRecording;
            ret.SmartSymLayout             = btnTemplate.SmartSymLayout;
            ret.CommandFlags               = btnTemplate.CommandFlags;
            
            // Setting content type by deducting content from the actual label content
            if (node.ContentTag is SnapTagIntent)
            {
                // Contains is case-sensitive, so a parent labelled "actions" does not qualify; a
                // null parent or label keeps the template content type.
                var bIfCommandActions = node.ParentNode?.Label?.Contains("Actions");
                if (bIfCommandActions.GetValueOrDefault())
                {
                    // Only define content type to GRAMMAR if you have been 110% sure that this is a "command/action"
                    ret.ContentType = ButtonContentType.Grammar;
                }
            }

            ret.__InternalSetContentTypeHandler(btnTemplate.ContentTypeHandler);

            // EXTRA EXTRA SPECIAL SFX
            // Here, since we're requering to re-deserialize the content tag - BecauseItsStoredAsA-String and not as a parsed object ()
            // we have to check if certain features would flag specific behavior on the button.
            var tag = _tagHelper.DeserializeContentTag(btnTemplate.ContentTag);

            // Requesting to keep the Template Label?  If Yes, override the BtnBuilder-obtained content.
            if (tag?.HasAttribute(BtnAttribute.KeepTemplateLabel) == true)
            {
                // This also drops the "(xxx)" marker, though the node stays in the unfound
                // collection.
                ret.Label = btnTemplate.Label;
                ret.Message = null;
            }

            // Requesting to keep the Template Image?  If Yes, override the BtnBuilder-obtained content.
            if (tag?.HasAttribute(BtnAttribute.KeepTemplateImage) == true)
            {
                // The template image already wins when present, so this only matters when the
                // template has none: the button then gets no image instead of the node's.
                ret.Image = btnTemplate.Image;
            }

            // That's all folks!
            return ret;
        }

        /// <summary>
        /// False for a null button, an empty tag, or a tag that fails to deserialize.
        /// </summary>
        private static bool ButtonHasAttribute(Button button, BtnAttribute target, IContentTagHelper tagHelper)
        {
            // Get the content tag
            if (string.IsNullOrEmpty(button?.ContentTag))
            {
                return false;
            }

            // Get the content tag object
            var tag = tagHelper.DeserializeContentTag(button.ContentTag);
            if (tag == null)
            {
                return false;
            }

            return tag.HasAttribute(target);
        }
    }
}
