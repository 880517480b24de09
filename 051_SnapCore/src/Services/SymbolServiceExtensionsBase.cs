/*
 * Decides how premium symbols are shown, using a read-only SQLite database that maps symbol IDs to
 * premium libraries with placeholder images and product associations. Libraries whose association
 * names a Snap product are cached at construction, and any other library is read on demand.
 * GetSymbolImage wraps a premium symbol in a PremiumImage whose Identifier and Data ask the
 * subclass through TryUseImage whether the symbol may be used, then fetch the real image from the
 * symbol service or fall back to a DRM identifier and the library's placeholder. The _safeId field
 * marks the symbol being fetched so that a call back into GetSymbolImage for it falls back to the
 * core library.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.Ioc;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLite.Net.Interop;
using SnapProduct = Snap.Core.ProductManagement.Snap.SnapProduct;

namespace Snap.Core.Services
{
    public abstract class SymbolServiceExtensionsBase : ConnectionOwner<SQLiteConnection>, ISymbolServiceExtensions
    {
        #region Fields
        /// <summary>
        /// Holds only libraries whose ProductAssociation parses to a SnapProduct; filled once in
        /// the constructor.
        /// </summary>
        protected readonly List<PremiumLibrary> _premiumLibraries;
        private readonly string _filePath;
        protected readonly ISymbolService _symbolService;
        /// <summary>
        /// ID of the symbol currently being fetched from the symbol service, or 0 when no such
        /// fetch is running.
        /// </summary>
        private int _safeId;
        #endregion

        public SymbolServiceExtensionsBase()
        {
            _symbolService = CoreIoc.Provider.Resolve<ISymbolService>();

            _premiumLibraries = new List<PremiumLibrary>();
            var appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
            _filePath = Path.Combine(appPaths.ReadonlyAppDataDir, "Symbols", "symbols.sse");

            // Reads every library row; rows without a recognised product stay out of the cache and
            // are queried again each time they are needed.
            foreach (var library in Execute(db => db.Table<PremiumLibrary>()))
            {
                if (library.SnapProduct.HasValue)
                {
                    _premiumLibraries.Add(library);
                }
            }
        }

        /// <summary>
        /// Returns true when the symbol has no premium row, or its library is missing or has no
        /// product; only a symbol of a product-associated library gives false. Unlike the image
        /// path, TryUseImage is not consulted here.
        /// </summary>
        public bool CanEmbed(int symbolId)
        {
            return Execute(db =>
            {
                var query = string.Format("SELECT * FROM {0} WHERE {1} IS {2}", nameof(PremiumSymbol), nameof(PremiumSymbol.SymbolId), symbolId);
                var symbol = db.Query<PremiumSymbol>(query).FirstOrDefault();

                if (symbol == null)
                {
                    return true;
                }

                var library = GetPremiumLibrary(symbol.PremiumLibrary);

                if (library == null || !library.SnapProduct.HasValue)
                {
                    return true;
                }

                return false;
            });
        }

        public ILibrarySymbolImage GetSymbolImage(int symbolId)
        {
            // TryGetSymbolIdentifier and TryGetSymbolData set this ID while they query the symbol
            // service, so a lookup for it that reaches this method resolves to the core library
            // image instead of a premium wrapper.
            if (_safeId == symbolId)
            {
                return null; // Fallback to core library.
            }

            // Passing true calls TryUseImage once while building the image, which the public
            // TryGetPremiumSymbolImage overload does not do.
            var premiumImage = TryGetPremiumSymbolImage(symbolId, true);
            // If this symbol is not premium, return null to fallback on the core library.
            return premiumImage;
        }

        public IPremiumSymbolImage TryGetPremiumSymbolImage(int symbolId)
        {
            return TryGetPremiumSymbolImage(symbolId, false);
        }

        protected PremiumLibrary GetPremiumLibrary(int id)
        {
            // The cache covers only product-associated libraries, so other IDs go to the database;
            // the result is null when no row matches.
            var library = _premiumLibraries.FirstOrDefault(library => library.Id == id);
            if (library != null)
            {
                return library;
            }

            var query = string.Format("SELECT * FROM {0} WHERE {1} IS {2}", nameof(PremiumLibrary), nameof(PremiumLibrary.Id), id);
            return Execute(db => db.Query<PremiumLibrary>(query).FirstOrDefault());
        }

        protected sealed override SQLiteConnection OpenConnection()
        {
            // The symbol database is opened with the read-only flag.
            return new SQLiteConnection(CoreIoc.Provider.Resolve<ISQLitePlatform>(), _filePath, SQLiteOpenFlags.ReadOnly, true, null, null, null, null);
        }

        /// <summary>
        /// Returns the real identifier when TryUseImage allows the image, otherwise null so
        /// PremiumImage uses its DRM identifier; _safeId is set around the symbol service call and
        /// reset to 0 after it.
        /// </summary>
        protected string TryGetSymbolIdentifier(PremiumImage image)
        {
            if(TryUseImage(image))
            {
                _safeId = image.LibrarySymbolId;
                var id = _symbolService.GetSymbolImage(image.LibrarySymbolId)?.Identifier;
                _safeId = 0;

                return id;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same pattern as TryGetSymbolIdentifier for the image bytes; null makes PremiumImage use
        /// the library's placeholder image.
        /// </summary>
        protected byte[] TryGetSymbolData(PremiumImage image)
        {
            if (TryUseImage(image))
            {
                _safeId = image.LibrarySymbolId;
                var data = _symbolService.GetSymbolImage(image.LibrarySymbolId)?.Data;
                _safeId = 0;

                return data;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Subclasses decide here whether the image may be used; it runs on every Identifier, Data
        /// and IsLocked access, and once more when GetSymbolImage tracks usage.
        /// </summary>
        protected abstract bool TryUseImage(PremiumImage image);

        /// <summary>
        /// Returns null for a symbol with no premium row so callers fall back to the core library;
        /// otherwise wraps the row and its library in a PremiumImage.
        /// </summary>
        protected IPremiumSymbolImage TryGetPremiumSymbolImage(int symbolId, bool trackUsage)
        {
            return Execute(db =>
            {
                var query = string.Format("SELECT * FROM {0} WHERE {1} IS {2}", nameof(PremiumSymbol), nameof(PremiumSymbol.SymbolId), symbolId);
                var symbol = db.Query<PremiumSymbol>(query).FirstOrDefault();

                if (symbol == null)
                {
                    return null;
                }

                var library = GetPremiumLibrary(symbol.PremiumLibrary);
                var image = new PremiumImage(this, symbol, library);
                if (trackUsage)
                {
                    TryUseImage(image);
                }
                return image;
            });
        }

        #region Entities
        /// <summary>
        /// Row mapping a symbol ID to the ID of its premium library.
        /// </summary>
        protected class PremiumSymbol
        {
            public PremiumSymbol()
            {
            }

            public PremiumSymbol(int symId, int libId)
            {
                SymbolId = symId;
                PremiumLibrary = libId;
            }

            [PrimaryKey]
            public int SymbolId { get; private set; }

            public int PremiumLibrary { get; private set; }
        }

        protected class PremiumLibrary
        {
            public PremiumLibrary()
            {
            }

            public PremiumLibrary(string libGuid, string libVersion, byte[] placeholderImage, string productAssociation)
            {
                LibraryGuid = libGuid;
                LibraryVersion = libVersion;
                PlaceholderImage = placeholderImage;
                ProductAssociation = productAssociation;
            }

            [PrimaryKey, AutoIncrement]
            public int Id { get; private set; }

            [NotNull]
            public string LibraryGuid { get; private set; }

            [NotNull]
            public string LibraryVersion { get; private set; }

            [NotNull]
            public byte[] PlaceholderImage { get; private set; }

            public string ProductAssociation { get; private set; }

            [Ignore]
            public SnapProduct? SnapProduct
            {
                get
                {
                    // Only a successful parse is cached, so a null or unrecognised association is
                    // parsed again on each access and yields null.
                    if (_snapProduct.HasValue) return _snapProduct;

                    SnapProduct product;
                    if (Enum.TryParse(ProductAssociation, out product))
                    {
                        _snapProduct = product;
                    }

                    return _snapProduct;
                }
            }

            [Ignore]
            public Guid Guid
            {
                get
                {
                    // A LibraryGuid that fails to parse yields Guid.Empty, and that value is
                    // cached.
                    if (_guid.HasValue) return _guid.Value;
                    Guid.TryParse(LibraryGuid, out var guid);
                    _guid = guid;
                    return _guid.Value;
                }
            }

            private Guid? _guid;
            private SnapProduct? _snapProduct;
        }

        protected class PremiumImage : IPremiumSymbolImage
        {
            private readonly byte[] _fallbackData;
            private readonly string _fallbackIdentifier;
            private readonly SymbolServiceExtensionsBase _owner;

            public PremiumImage(SymbolServiceExtensionsBase owner, PremiumSymbol premiumSymbol, PremiumLibrary premiumLibrary)
            {
                _owner = owner;
                _fallbackData = premiumLibrary.PlaceholderImage;

                // Identifier shown instead of the real one while the image is locked, built from
                // the symbol ID.
                _fallbackIdentifier = string.Format("DRM:{0}", premiumSymbol.SymbolId);

                LibrarySymbolId = premiumSymbol.SymbolId;
                LibraryId = premiumSymbol.PremiumLibrary;
            }

            /// <summary>
            /// Used by DeepCopy; it copies the field values, so the copy shares the owner and the
            /// placeholder array.
            /// </summary>
            private PremiumImage(PremiumImage source)
            {
                _owner = source._owner;
                _fallbackData = source._fallbackData;
                _fallbackIdentifier = source._fallbackIdentifier;
                LibrarySymbolId = source.LibrarySymbolId;
                LibraryId = source.LibraryId;
            }

            #region IPremiumSymbolImage implementation

            public int LibraryId { get; }
            public int LibrarySymbolId { get; }

            public string Identifier
            {
                // Each read asks the owner again, so a change in what TryUseImage allows takes
                // effect without building a new image.
                get => _owner.TryGetSymbolIdentifier(this) ?? _fallbackIdentifier;
            }

            public byte[] Data
            {
                get => _owner.TryGetSymbolData(this) ?? _fallbackData;
            }

            /// <summary>
            /// Locked exactly when the subclass refuses the image.
            /// </summary>
            public bool IsLocked() => !_owner.TryUseImage(this);

            public IBritezaData DeepCopy() => new PremiumImage(this);

            #endregion
        }

        #endregion
    }
}
