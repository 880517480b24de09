-- Plainest symbol colour database for Briteza.SymbolColoring.Sqlite's SqliteSymbolColorRepository,
-- which SnapSymbolColorRepositoryProvider copies to the user's folder: its properties (schema 1.1,
-- the version Persist writes) and the tables of symbol people and colour replacements, empty.
-- Built into Assets/Data/Symbols/symbols.clr by the build (tools/InstalledData).
CREATE TABLE Properties (Id integer PRIMARY KEY AUTOINCREMENT NOT NULL, FileVersion varchar NOT NULL, SchemaVersion varchar NOT NULL);
INSERT INTO Properties (FileVersion, SchemaVersion) VALUES ('1.0', '1.1');
CREATE TABLE SymbolPerson (Id integer PRIMARY KEY AUTOINCREMENT NOT NULL, SymbolId integer NOT NULL, Identifier varchar, IsPrimary integer NOT NULL, SerializedColors varchar);
CREATE INDEX SymbolPerson_SymbolId ON SymbolPerson (SymbolId);
CREATE TABLE SymbolReplacement (SymbolId integer PRIMARY KEY NOT NULL, SerializedFromColors varchar, SerializedToColors varchar);
