-- Plainest Dutch part-of-speech tagger model for Briteza.LanguageModel.Dutch: the English tagger's tables,
-- with one class, the noun tag 'NOUN', and the weight of the feature every word has ("a"), so an unknown word
-- is tagged 'NOUN'. Built into Data/LanguageModels/lang_nl/PosTagger.db3 by the build.
BEGIN;
CREATE TABLE classes (pos TEXT NOT NULL);
CREATE TABLE pos_dictionary (word TEXT NOT NULL, pos TEXT NOT NULL);
CREATE TABLE feature_weights (feature TEXT PRIMARY KEY, weights BLOB NOT NULL);
INSERT INTO classes VALUES ('NOUN');
INSERT INTO feature_weights VALUES ('a',X'4E4F554E000000803F');
COMMIT;
