-- Plainest Norwegian part-of-speech tagger model for Briteza.LanguageModel.Norwegian: the English tagger's
-- tables, with one class, the noun tag 'subst', and the weight of the feature every word has ("a"), so an
-- unknown word is tagged 'subst'. Built into Data/LanguageModels/lang_nb/PosTagger.db3 by the build.
BEGIN;
CREATE TABLE classes (pos TEXT NOT NULL);
CREATE TABLE pos_dictionary (word TEXT NOT NULL, pos TEXT NOT NULL);
CREATE TABLE feature_weights (feature TEXT PRIMARY KEY, weights BLOB NOT NULL);
INSERT INTO classes VALUES ('subst');
INSERT INTO feature_weights VALUES ('a',X'7375627374000000803F');
COMMIT;
