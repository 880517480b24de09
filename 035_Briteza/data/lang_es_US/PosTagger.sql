-- Plainest US Spanish part-of-speech tagger model for Briteza.LanguageModel.Spanish: the English tagger's
-- tables, with one class, the noun tag 'NC00000', and the weight of the feature every word has ("a"), so an
-- unknown word is tagged 'NC00000'. Built into Data/LanguageModels/lang_es_US/PosTagger.db3 by the build.
BEGIN;
CREATE TABLE classes (pos TEXT NOT NULL);
CREATE TABLE pos_dictionary (word TEXT NOT NULL, pos TEXT NOT NULL);
CREATE TABLE feature_weights (feature TEXT PRIMARY KEY, weights BLOB NOT NULL);
INSERT INTO classes VALUES ('NC00000');
INSERT INTO feature_weights VALUES ('a',X'4E433030303030000000803F');
COMMIT;
