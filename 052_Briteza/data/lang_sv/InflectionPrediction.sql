-- Plainest Swedish inflection predictor model for Briteza.LanguageModel.Swedish: the English model's tables,
-- with only the CLASS row the predictor ranks and a zero weight on the bias feature (B), so it runs and
-- predicts no inflection. Built into Data/LanguageModels/lang_sv/InflectionPrediction.db3 by the build.
BEGIN;
CREATE TABLE feature_types (id INTEGER PRIMARY KEY, type TEXT NOT NULL);
CREATE TABLE feature_args (id INTEGER PRIMARY KEY, args TEXT);
CREATE TABLE classes (id INTEGER PRIMARY KEY, name TEXT NOT NULL, accuracy REAL NOT NULL);
CREATE TABLE subclasses (id INTEGER PRIMARY KEY, name TEXT NOT NULL, class_id INTEGER NOT NULL);
CREATE TABLE weights (feature_type_id INTEGER NOT NULL, feature_args_id INTEGER NOT NULL, "CLASS" BLOB NOT NULL);
INSERT INTO feature_types VALUES (1,'B');
INSERT INTO feature_args VALUES (1,'');
INSERT INTO classes VALUES (1,'CLASS',0);
INSERT INTO subclasses VALUES (1,'NOUN',1);
INSERT INTO weights VALUES (1,1,X'0100000000');
COMMIT;
