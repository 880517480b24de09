using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.LanguageModel.Core;
using TensorFlow;

namespace Briteza.LanguageModel.TFInflectionPredictor
{
    public class TFInflectionPredictorModel
        : IDeepInflectionPredictorModel, IDisposable
    {
        /// <summary>
        /// Encoder used to encode characters and labels.
        /// </summary>
        private readonly Encoder _encoder;

        /// <summary>
        /// Vector to use for paddding sentence word vectors.
        /// </summary>
        private readonly float[] _paddingVector;

        /// <summary>
        /// The tensor flow model input for context models
        /// </summary>
        private TFOutput _contextModelInput;

        /// <summary>
        /// The tensor flow model output for context model
        /// </summary>
        private TFOutput _contextModelOutput;

        private TFGraph _graph;


        /// <summary>
        /// The tensor flow model input for lemma models
        /// </summary>
        private TFOutput _lemmaModelInput;

        /// <summary>
        /// The tensor flow model output for lemma model
        /// </summary>
        private TFOutput _lemmaModelOutput;

        /// <summary>
        /// The tensor flow model input for prediction model - sentence vectors
        /// </summary>
        private TFOutput _predictionModelContextInput;

        /// <summary>
        /// The tensor flow model input for prediction model - lemma vectors
        /// </summary>
        private TFOutput _predictionModelLemmaInput;

        /// <summary>
        /// The tensor flow model output for prediction model
        /// </summary>
        private TFOutput _predictionModelOutput;

        /// <summary>
        /// Per training config - the length to pad sentences to to make them equal in length.
        /// </summary>
        private int _sentLen;

        /// <summary>
        /// Tensor flow session/runner .
        /// </summary>
        private TFSession _session;

        /// <summary>
        /// Per training config - the length to pad words to to make them equal in length.
        /// </summary>
        private int _wordLen;

        /// <summary>
        /// The tensor flow model input for word models
        /// </summary>
        private TFOutput _wordModelInput;

        /// <summary>
        /// The tensor flow model output for word model
        /// </summary>
        private TFOutput _wordModelOutput;

        public TFInflectionPredictorModel(byte[] modelProtobuf, Dictionary<string, List<string>> encoderData)
        {
            _graph = new TFGraph();
            _graph.Import(modelProtobuf);
            _session = new TFSession(_graph);
            // Both lengths must match the shapes the graph was trained with. Sentences and words
            // are padded or cut to exactly 12 units.
            _sentLen = 12;
            _wordLen = 12;

            // Extract model input/outputs.
            _wordModelInput = _graph["word_input"][0];
            _wordModelOutput = _graph["word0"][0];

            _contextModelInput = _graph["word_vectors_input"][0];
            _contextModelOutput = _graph["context0"][0];

            _lemmaModelInput = _graph["lemma_input"][0];
            _lemmaModelOutput = _graph["lemma0"][0];

            _predictionModelContextInput = _graph["context_vector_input"][0];
            _predictionModelLemmaInput = _graph["lemma_vector_input"][0];
            _predictionModelOutput = _graph["prediction0"][0];

            // Compute the padding vector.
            _encoder = new Encoder(encoderData);
            // Padding slots in a sentence are the word model's vector for an all-zero encoded
            // word. Zero is also the value EncodeWord pads with. The session and word nodes must
            // be set before this call.
            _paddingVector = ComputeTokenTensor(_wordModelInput, _wordModelOutput, Enumerable.Repeat<float>(0, _wordLen).ToArray());
        }

        #region IDeepInflectionPredictorModel Members

        public float[] GetWordVector(string word)
        {
            return ComputeTokenTensor(_wordModelInput, _wordModelOutput, word);
        }

        public float[] GetContextVector(IReadOnlyList<float[]> wordVectors)
        {
            // The sentence is fitted to _sentLen before running the context model.
            return ComputeContextVector(PadWordVectors(wordVectors));
        }

        public float[] GetLemmaVector(string lemma)
        {
            return ComputeTokenTensor(_lemmaModelInput, _lemmaModelOutput, lemma);
        }

        /// <summary>
        /// Yields every label, highest activation first, each with its z-score. The sequence is
        /// lazy, so work is done on enumeration.
        /// </summary>
        public IEnumerable<Tuple<string, float>> GetOrderedPredictions(float[] contextVector, float[] lemmaVector)
        {
            var activations = ComputeActivations(contextVector, lemmaVector);
            return _encoder.DecodeLabel(activations);
        }

        public IReadOnlyList<string> Labels => _encoder.Labels;

        #endregion

        /// <summary>
        /// Computes the tensor flow value for the specified token.
        /// </summary>
        /// <param name="modelInput">Input to the model.</param>
        /// <param name="modelOutput">Output of the model.</param>
        /// <param name="encodedToken">The encoded token (as an array of float).</param>
        /// <returns>An array of float, representing the vectorized token</returns>
        private float[] ComputeTokenTensor(TFOutput modelInput, TFOutput modelOutput, float[] encodedToken)
        {
            // Fed as a batch of one, shape [1, length]. Only the first row of the output is
            // returned.
            var valueLen = encodedToken.Length;
            using (TFTensor tensor = TFTensor.FromBuffer(
                                           new TFShape(1, valueLen),
                                           encodedToken, 0, valueLen))
            {
                TFSession.Runner runner = _session.GetRunner();
                runner.AddInput(modelInput, tensor);
                runner.Fetch(modelOutput);
                var output = runner.Run();
                var endValue = output[0].GetValue(true);
                if (endValue is float[][] endValue2)
                {
                    return endValue2[0];
                }
            }

            // Reached only when the output is not a 2-D float array.
            return null;
        }

        /// <summary>
        /// Computes the tendor flow value for the specified token.
        /// </summary>
        /// <param name="modelInput">Input to the model.</param>
        /// <param name="modelOutput">Output from the model.</param>
        /// <returns>An array of floats representing a vectorized token.</returns>
        private float[] ComputeTokenTensor(TFOutput modelInput, TFOutput modelOutput, 
                                           string token)
        {
            return ComputeTokenTensor(modelInput, modelOutput, _encoder.EncodeWord(token, _wordLen));
        }

        /// <summary>
        /// Computes the contet vector for the specified paddde dsequence of word vectors.
        /// </summary>
        /// <param name="paddedWordVectors">The word vectors to compute the context for.</param>
        private float[] ComputeContextVector(float[][] paddedWordVectors)
        {
            // Shape is [1, sentLen, vector length]. All padded vectors must have the same length.
            using (TFTensor tensor = new TFTensor(new float[][][] { paddedWordVectors }))
            {
                TFSession.Runner runner = _session.GetRunner();
                runner.AddInput(_contextModelInput, tensor);
                runner.Fetch(_contextModelOutput);
                var output = runner.Run();
                var endValue = output[0].GetValue(true);
                if (endValue is float[][] endValue2)
                {
                    return endValue2[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Pad (with truncation) the specified word vectors to be exactly sentLen.
        /// </summary>
        /// <param name="wordVectors">The word vectors to pad.</param>
        /// <returns>An array of vectors.</returns>
        private float[][] PadWordVectors(IReadOnlyList<float[]> wordVectors)
        {
            // Padding goes at the end. Truncation drops from the front, keeping the last _sentLen
            // vectors. For example, 15 vectors with _sentLen 12 gives padCount -3, so the first 3
            // are skipped.
            var padCount = _sentLen - wordVectors.Count;

            if (padCount > 0)
            {
                // The same _paddingVector array instance fills every padded slot.
                return wordVectors.Concat(Enumerable.Repeat(_paddingVector, padCount)).ToArray();
            }
            else if (padCount < 0)
            {
                return wordVectors.Skip(-padCount).ToArray();
            }

            return wordVectors.ToArray();
        }

        /// <summary>
        /// Both vectors go into one run, since the prediction node needs context and lemma inputs
        /// together.
        /// </summary>
        private float[] ComputeActivations(float[] contextVector, float[] lemmaVector)
        {
            using (TFTensor tensor1 = TFTensor.FromBuffer(
                                            new TFShape(1, contextVector.Length),
                                            contextVector, 0, contextVector.Length))
            using (TFTensor tensor2 = TFTensor.FromBuffer(
                                            new TFShape(1, lemmaVector.Length),
                                            lemmaVector, 0, lemmaVector.Length))
            {
                TFSession.Runner runner = _session.GetRunner();
                runner.AddInput(_predictionModelContextInput, tensor1);
                runner.AddInput(_predictionModelLemmaInput, tensor2);
                runner.Fetch(_predictionModelOutput);
                var output = runner.Run();
                var endValue = output[0].GetValue(true);
                if (endValue is float[][] endValue2)
                {
                    return endValue2[0];
                }
            }

            return null;
        }

        public void Test()
        {
            var batch = new List<string[]>();
            batch.Add(new string[] { "the students", "be" });
            batch.Add(new string[] { "one of the students", "be" });
            batch.Add(new string[] { "my class", "be" });
            batch.Add(new string[] { "my Spanish class", "be" });
            batch.Add(new string[] { "the students in my class", "be" });
            batch.Add(new string[] { "the students in my Spanish class", "be" });
            batch.Add(new string[] { "last year my class", "be" });
            batch.Add(new string[] { "last year my Spanish class", "be" });
            batch.Add(new string[] { "last year the students", "be" });
            batch.Add(new string[] { "last year one of the students", "be" });
            batch.Add(new string[] { "last year none of the students", "be" });
            batch.Add(new string[] { "last year none of the students in my class", "be" });
            batch.Add(new string[] { "last year one of the students in my class", "be" });
            batch.Add(new string[] { "last year none of the students in my Spanish class", "be" });
            batch.Add(new string[] { "last year one of the students in my Spanish class", "be" });
            batch.Add(new string[] { "last year one of the students in my Spanish class from Mexico", "be" });
            batch.Add(new string[] { "last year none of the students in my Spanish class from Mexico", "be" });
            batch.Add(new string[] { "last year some of the students in my Spanish class from Mexico", "be" });
            batch.Add(new string[] { "last year all of the students in my Spanish class from Mexico", "be" });
            batch.Add(new string[] { "last year all of the students in my school", "be" });
            batch.Add(new string[] { "my friend from the Bahamas", "be" });
            batch.Add(new string[] { "yesterday my friend from the Bahamas", "be" });
            batch.Add(new string[] { "blue or any other dark color", "be" });
            batch.Add(new string[] { "blue and any other dark color", "be" });
            batch.Add(new string[] { "you and I", "be" });
            batch.Add(new string[] { "my sisters and I", "be" });
            batch.Add(new string[] { "yesterday my sisters and I", "be" });
            batch.Add(new string[] { "how have you", "be" });
            batch.Add(new string[] { "why were you", "be" });
            batch.Add(new string[] { "yesterday the clouds", "be" });
            batch.Add(new string[] { "a week ago the clouds", "be" });
            batch.Add(new string[] { "the last time you", "be" });
            batch.Add(new string[] { "that is the last time you", "be" });
            batch.Add(new string[] { "when was the last time you", "be" });

            foreach (var toTest in batch)
            {
            }
        }

        public string Test(string sent, string lemma)
        {
            // Split() with no arguments splits on whitespace. Consecutive spaces yield empty
            // words, which encode to all zeros like a padding slot.
            var wordVectors = sent.Split().Select(w => GetWordVector(w)).ToList();
            var paddedWordVectors = PadWordVectors(wordVectors);
            var contextVector = ComputeContextVector(paddedWordVectors);
            var lemmaVector = GetLemmaVector(lemma);
            var activations = ComputeActivations(contextVector, lemmaVector);
            return _encoder.DecodeLabel(activations).ToList().FirstOrDefault().Item1;
        }

        class Encoder
        {
            /// <summary>
            /// Gets the ordered list of labels the model was trained on. The length of this should correspond to the length of
            /// the activation vectors this model deals with.
            /// </summary>
            public IReadOnlyList<string> Labels { get; }

            /// <summary>
            /// Character mapping.
            /// </summary>
            private readonly IReadOnlyDictionary<int, float> _characterMap;

            /// <summary>
            /// Cached value for the unknown character.
            /// </summary>
            private readonly int _unknownCharacterIndex;

            public Encoder(Dictionary<string, List<string>> encoderData)
            {
                Labels = encoderData["labels"];
                // A character's code is its position in the list. Only the first code point of
                // each entry counts. An empty entry maps to -1, which real text never produces. A
                // repeated code point makes ToDictionary throw.
                _characterMap = encoderData["characters"].Select((c, i) => new { CodePoint = string.IsNullOrEmpty(c) ? -1 : char.ConvertToUtf32(c, 0), Index = i })
                                              .ToDictionary(a => a.CodePoint, a => (float)a.Index);
                // Unknown characters get one past the last index. For example, 80 entries give 80.
                _unknownCharacterIndex = _characterMap.Count;
            }

            private float EncodeCharacter(int codePoint)
            {
                if (_characterMap.TryGetValue(codePoint, out var charIndex))
                {
                    return charIndex;
                }

                return _unknownCharacterIndex;
            }

            /// <summary>
            /// The length is counted in code points, not UTF-16 chars. Short words are padded with
            /// 0 at the end. Long words keep their last wordLen code points: "internationally" (15)
            /// at 12 becomes "ernationally".
            /// </summary>
            public float[] EncodeWord(string word, int wordLen)
            {
                var codepoints = GetCodePoints(word).ToList();
                var padCount = wordLen - codepoints.Count;
                if (padCount > 0)
                {
                    return codepoints
                        .Select(cp => EncodeCharacter(cp))
                        .Concat(Enumerable.Repeat<float>(0, padCount))
                        .ToArray();
                }
                else if (padCount < 0)
                {
                    return codepoints
                        .Skip(-padCount)
                        .Select(cp => EncodeCharacter(cp))
                        .ToArray();
                }

                return codepoints
                    .Select(cp => EncodeCharacter(cp))
                    .ToArray();
            }

            private static IEnumerable<int> GetCodePoints(string text)
            {

                // A surrogate pair is read as one code point, and the extra increment skips its
                // low half. A lone surrogate makes ConvertToUtf32 throw ArgumentException.
                for (int i = 0; i < text.Length; i++)
                {
                    int codePoint = char.ConvertToUtf32(text, i);
                    if (codePoint > 0xffff)
                    {
                        i++;
                    }

                    yield return codePoint;
                }
            }

            /// <summary>
            /// Scores are z-scores over this one vector, so they are only comparable within a call.
            /// For [1, 2, 3]: mean 2, variance 2/3, stddev ≈ 0.816, giving scores 1.22, 0 and
            /// -1.22. If all activations are equal, stddev is 0 and every score is NaN. Labels must
            /// have at least as many entries as the vector.
            /// </summary>
            public IEnumerable<Tuple<string, float>> DecodeLabel(float[] activationVector)
            {
                var mean = activationVector.Sum() / activationVector.Length;
                var variance = activationVector.Sum(v => (v - mean) * (v - mean)) / activationVector.Length;
                var stddev = Math.Sqrt(variance);
                return activationVector
                    .Select((v, i) => new { v, i })
                    .OrderByDescending(anon => anon.v)
                    .Select(anon => new Tuple<string, float>(Labels[anon.i], (anon.v - mean) / (float)stddev));
            }
        }

        #region IDispose Members

        #region IDisposable Support

        private bool disposedValue; // To detect redundant calls

        /// <summary>
        /// Releases the native graph and session handles. Later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _graph?.Dispose();
                    _graph = null;

                    _session?.Dispose();
                    _session = null;
                }
                disposedValue = true;
            }
        }
        /// <summary>
        /// Explicit implementation, so callers need a `using` block or an IDisposable cast to reach
        /// it.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }
        #endregion
        #endregion
    }
}
