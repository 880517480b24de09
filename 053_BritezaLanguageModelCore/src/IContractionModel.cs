using System.Collections.Generic;

namespace Briteza.LanguageModel.Core
{
	/// <summary>
	/// Looks up the contraction for a pair of words. The usage value tells the caller how firmly to
	/// apply it.
	/// </summary>
	public interface IContractionModel
	{
		string GetContraction(string firstWord, string secondWord, out ContractionUsage usage, out bool resymbolate);
		IEnumerable<string> GetMorphemes(string word);
	}

	/// <summary>
	/// Values run from firmest (0) to weakest (4). Avoid sits apart at 255 and means no contraction
	/// is offered.
	/// </summary>
	public enum ContractionUsage
	{
		Mandatory = 0, // Contraction when combination of words is mandatory, so there is no interaction.
		// Commit to contraction.
		Common = 1, // Contraction when combination is allowed and is common usage.
		// When interacting with word, predict contracted form followed by result of combined words.
	  IdiomaticCommon = 2, // Contraction when combination is allowed but ambiguous, and is common usage.
	  // If combining with previous word, drop the previous word and commit to the contracted form.
	  IdiomaticInformal = 3, // Contraction when combination is allowed but either informal or an idiom.
		// When interacting, after alternate interpretation, predict contracted form followed by result of combined words.
		Rare = 4, // Contraction when combination is allowed but is rare.
		// When interacting, after alternate interpretation, cancel and predict combination of words.
		Avoid = 255, // Do not provide contraction regardless of unambiguity.
		// Just normal processing of a pair of words, combining them naturally.

		// Requested levels: with form contractions the common ones are made; without them only the
		// mandatory ones.
		UseFormContractions = Common,
		DietSpeakFormContractions = Mandatory,
	}
}
