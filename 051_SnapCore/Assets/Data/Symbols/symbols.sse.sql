-- Plainest symbol database for Snap.Core (SymbolServiceExtensionsBase, PageSetUtility's
-- SymbolSetExtension): the premium libraries and the symbols each holds, as their entity classes
-- map them, with no premium symbols.
-- Built into Assets/Data/Symbols/symbols.sse by the build (tools/InstalledData).
CREATE TABLE PremiumLibrary (Id integer PRIMARY KEY AUTOINCREMENT NOT NULL, LibraryGuid varchar NOT NULL, LibraryVersion varchar NOT NULL, PlaceholderImage blob NOT NULL, ProductAssociation varchar);
CREATE TABLE PremiumSymbol (SymbolId integer PRIMARY KEY NOT NULL, PremiumLibrary integer);
