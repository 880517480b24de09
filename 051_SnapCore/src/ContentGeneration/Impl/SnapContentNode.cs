/*
 * Holds one node of generated content: its tag, text fields, data source id, culture and the XML
 * subtree wrapped in a SnapContentTree. The image is lazy: a symbol id is kept, and the first read
 * of Image asks the symbol service resolved at construction for that symbol's image and caches it.
 * SymbolId and Image each overwrite the other's state, so whichever was set last decides what
 * Image returns.
 */
using System.Collections.Generic;
using System.Linq;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Common;

namespace Snap.Core.ContentGeneration.Impl
{
    public class SnapContentNode<TContent> : IContentNode<TContent> where TContent : System.Xml.Linq.XElement
    {
        public const int SYMBOLID_INVALID = int.MinValue;
        public const int SYMBOLID_BLANK_SYM = 0;
        public const int SYMBOLID_NO_SYM = -1;

        private readonly ISymbolService _symbolService = CoreIoc.Provider.Resolve<ISymbolService>();
        private int _symbolId = -1;
        private IBritezaImage _image = null;

        public SnapContentNode(IContentNode<TContent> parentNode, IContentTag tag, string category, string label, string speakText,
                               int dataId, TContent nodeContents, string cultureCode, int lclSymbolId = -1)
        {
            ParentNode = parentNode;
            ContentTag = tag;
            Category = category;
            Label = label;
            SpeakText = speakText;
            DataSourceId = dataId;
            NodeContents = new SnapContentTree<TContent>(nodeContents);
            CultureCode = cultureCode;

            _symbolId = lclSymbolId; // stash the id, because assigning the _image to null sets SymbolId to -1
        }

        public SnapContentNode(IContentNode<TContent> parentNode, IContentTag tag, string category, string label, string speakText,
                               int dataId, TContent nodeContents, string cultureCode, IBritezaImage image)
        {
            ParentNode = parentNode;
            ContentTag = tag;
            Category = category;
            Label = label;
            SpeakText = speakText;
            DataSourceId = dataId;
            NodeContents = new SnapContentTree<TContent>(nodeContents);
            CultureCode = cultureCode;
            Image = image;
        }

        public IContentTag ContentTag { get; set; }

        public string Label { get; set; }

        public string SpeakText { get; set; }

        public string Category { get; set; }

        /// <summary>
        /// Setting an id drops the cached image; e.g. SymbolId = 42 then Image fetches symbol 42
        /// once and caches it, while SymbolId = 0 or -1 makes Image return null.
        /// </summary>
        public int SymbolId
        {
            get { return _symbolId; }
            set
            {
                _symbolId = value;
                _image = null; // this will reset the IBritezaImage stored in this instance to be the image from this ID on next query to Image.get
            }
        }

        public IBritezaImage Image
        {
            get
            {
                if (_image != null)
                    return _image;

                if (HasImage)
                    _image = _symbolService.GetSymbolImage(_symbolId);

                return _image;
            }
            set
            {
                _image = value;
                // A non-null image marks the id as int.MinValue, which HasImage counts as having
                // an image, so the getter keeps returning the cached value instead of asking the
                // service.
                _symbolId = value == null ? -1 : SYMBOLID_INVALID;
            }
        }

        /// <summary>
        /// Only -1 (no symbol) and 0 (blank symbol) count as no image; any other id, including
        /// SYMBOLID_INVALID, counts as one.
        /// </summary>
        public bool HasImage => _symbolId != -1 && _symbolId != 0;

        public int DataSourceId { get; set; }

        public IContentTree<TContent> NodeContents { get; set; }

        public IContentNode<TContent> ParentNode { get; }

        public string CultureCode { get; }

        public IEnumerable<TContent> GetSubElements(IContentTag desiredTag) 
        {
            // Asks this node's own tag which identifiers mark children of the desired tag, then
            // filters the wrapped contents by them.
            IAttributeCollection attributes = ContentTag.GetChildIdentifiers(desiredTag);
            IEnumerable<TContent> returnContents = NodeContents.GetSubElements(attributes);

            return returnContents;
        }
    }
}
