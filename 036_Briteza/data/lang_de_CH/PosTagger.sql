-- Plainest Swiss German part-of-speech tagger model for SwissGermanLanguageModel
-- (Briteza.LanguageModel.German): the English tagger's tables, with one class, the noun tag 'NN', and the
-- weight of the feature every word has ("a"), so an unknown word is tagged 'NN'. Built into
-- Data/LanguageModels/lang_de_CH/PosTagger.db3 by the build.
BEGIN;
CREATE TABLE classes (pos TEXT NOT NULL);
CREATE TABLE pos_dictionary (word TEXT NOT NULL, pos TEXT NOT NULL);
CREATE TABLE feature_weights (feature TEXT PRIMARY KEY, weights BLOB NOT NULL);
INSERT INTO classes VALUES ('NN');
INSERT INTO feature_weights VALUES ('a',X'4E4E000000803F');
COMMIT;
