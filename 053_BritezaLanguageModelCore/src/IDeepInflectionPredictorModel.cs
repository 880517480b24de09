using System;
using System.Collections.Generic;

namespace Briteza.LanguageModel.Core
{
	/// <summary>
	/// Builds a model from the directory that holds its resource files.
	/// </summary>
	public delegate IDeepInflectionPredictorModel DeepInflectionPredictorModelFactory(string modelResourceDirectory);

	/// <summary>
	/// Flow: the context's word vectors go into GetContextVector. That result and the output of
	/// GetLemmaVector then go into GetOrderedPredictions.
	/// </summary>
	public interface IDeepInflectionPredictorModel
	{
		/// <summary>
		/// The label set that GetOrderedPredictions draws its labels from.
		/// </summary>
		IReadOnlyList<string> Labels { get; }

		/// <summary>
		/// Returns the word vector for the specified token based on the token and trailing punctuation.
		/// </summary>
		/// <param name="word">The token to get the word vector for.</param>
		/// <returns>The word vector for the specified token based on the token and trailing punctuation.</returns>
		float[] GetWordVector(string word);

		/// <summary>
		/// Given a list of context word vectors, return a context vector
		/// </summary>
		/// <param name="wordVectors">List of context word vectors.</param>
		/// <returns>The context vector based on all the provided context word vectors.</returns>
		float[] GetContextVector(IReadOnlyList<float[]> wordVectors);

		/// <summary>
		/// Returns the lemma vector for the specified lemma.
		/// </summary>
		/// <param name="lemma">The lemma word to get the lemma vector for.</param>
		/// <returns>The lemma vector for the specified lemma.</returns>
		float[] GetLemmaVector(string lemma);

		/// <summary>
		/// Given a context vector and a lemma vector, return an ordered (descending probable) list of label/probability pairs is based on the input label set.
		/// </summary>
		/// <param name="contextVector">The context vector.</param>
		/// <param name="lemmaVector">The lemma vector.</param>
		/// <returns>An ordered (descending probable) list of label/probability pairs is based on the input label set.</returns>
		IEnumerable<Tuple<string, float>> GetOrderedPredictions(float[] contextVector, float[] lemmaVector);
	}
}
