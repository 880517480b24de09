-- Plainest sense model for Briteza.SenseModel.SenseModel: the tables and indexes BuildNew makes (each
-- sense's symbols, the relations between senses, the relations' names), with no senses.
-- Built into Data/LanguageModels/SenseModel.db3 by the build (tools/InstalledData).
CREATE TABLE SenseSymbol (SenseId integer NOT NULL, SymbolId integer NOT NULL, SymbolOrder integer NOT NULL);
CREATE INDEX SenseSymbol_SenseIdIndex ON SenseSymbol (SenseId ASC);
CREATE TABLE SenseRelation (SenseId integer NOT NULL, TagRelationId integer NOT NULL, RelatedSenseId integer NOT NULL);
CREATE INDEX SenseRelation_SenseIdIndex ON SenseRelation (SenseId ASC);
CREATE INDEX SenseRelation_RelatedSenseIdIndex ON SenseRelation (RelatedSenseId ASC);
CREATE TABLE TagRelation (Id integer PRIMARY KEY NOT NULL, Name text NOT NULL);
