using System;
using System.Collections.Generic;
using PelteMex.LWData;

namespace PelteMex.Atom
{
    /// <summary>
    /// The picture of an atom: a symbol reference for each image type. Disposing it disposes the
    /// images the references hold.
    /// </summary>
    public class AtomImage : IDisposable
    {
        private readonly Dictionary<AtomImageType, SymbolReference> _symbolRefs = new Dictionary<AtomImageType, SymbolReference>();

        public AtomImage()
        {
        }

        /// <summary>
        /// Shows the project media with the id as the Normal image.
        /// </summary>
        public AtomImage(string mediaId, ProjectSys.MpsMediaCacheManager mediaManager)
        {
            SetSymbolRef(AtomImageType.Normal, new SymbolReference(mediaId, 0, mediaManager));
        }

        public void SetSymbolRef(AtomImageType type, SymbolReference symbolRef)
        {
            _symbolRefs[type] = symbolRef;
        }

        /// <summary>
        /// The reference set for the image type; null when none is.
        /// </summary>
        public SymbolReference GetSymbolRef(AtomImageType type)
        {
            return _symbolRefs.TryGetValue(type, out var symbolRef) ? symbolRef : null;
        }

        public void Dispose()
        {
            foreach (var symbolRef in _symbolRefs.Values)
                symbolRef?.Image?.Dispose();
            _symbolRefs.Clear();
        }
    }
}
