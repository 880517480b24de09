/*
 * Builds the German model's single group of special inflectors, keyed "SPECIAL", for the base
 * LanguageModel to collect through LoadSpecialInflectorGroups. Most entries are MappedInflector
 * instances whose dictionaries send one tag string to another. The adjective-ending maps are
 * wrapped in SuffixedWordWrapperInflector with a literal ending, the person and tense maps in
 * PrefixedWordWrapperInflector, and the DETERMINER+S map in
 * DeterminerNominativeNeuterWrapperInflector. Alongside them are six prefix inflectors, two prefix
 * wrappers around DictionaryInflector for the VERB subclasses VV and VT, and four WordMapInflector
 * entries fed from lexicon word maps. Because the method is an iterator, none of this is built
 * until a caller starts enumerating the result.
 */
using System.Collections.Generic;

using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.German
{
	/// <summary>
	/// A language model for German.
	/// </summary>
	public partial class GermanLanguageModel : Core.Impl.LanguageModel
	{
		/// <summary>
		/// Load the special inflector.
		/// </summary>
		/// <returns>The special inflector.</returns>
		protected override IEnumerable<KeyValuePair<string, IEnumerable<IInflector>>> LoadSpecialInflectorGroups()
		{
			// Part-of-speech string passed only to the two People WordMapInflector entries at the
			// end. The two demonym entries spell out "NOUN" as a literal next to "ADJ", so
			// changing this constant does not change them.
			const string NOUN = "NOUN";
			// Serves both as the key of the group yielded at the end and as the prefix of every
			// name and description built here. For example, SP + ":QTY" becomes "SPECIAL:QTY" and
			// its description key becomes "SPECIAL:QTY:INFLECTOR_DESCRIPTION". Changing this value
			// renames the group and all of those strings together.
			const string SP = "SPECIAL";

			// Local function that captures this and pairs an adjective-ending map with the literal
			// suffix it stands for. The wrapper is given the inner inflector's Name and
			// Description, so it is listed under the same "SPECIAL:ADJ+..." name as the map it
			// wraps.
			IInflector WrapSuffixed(MappedInflector inflector, string suffix)
			{
				// Each of the five suffix maps passed in has fifteen entries. For each base ADJC,
				// ADJS and ADJP, the bare tag and four of its five ending variants all point to
				// the one variant that matches the suffix. For example, the "em" map sends
				// "ADJS+EN" to "ADJS+EM", and "ADJS+EM" is not itself a key. The suffix argument
				// ("e", "em", "en", "er", "es") is lowercase, while the tag ending it pairs with
				// is uppercase.
				return new SuffixedWordWrapperInflector(this, inflector, suffix, inflector.Name, inflector.Description);
			}

			// Local function that wraps the person and tense maps in PrefixedWordWrapperInflector.
			// Like the other two helpers, it copies Name and Description from the inner
			// MappedInflector, so the wrapper and the map share one name.
			IInflector WrapPrefixed(MappedInflector inflector)
			{
				// In every wrapped person map, the target tags never appear as keys.
				// FIRST_PERSON_SINGULAR has no VP1S, VS1S, VK1S or VC1S key. The three first- and
				// third-person-singular and third-person-plural maps have no VM keys at all. The
				// tense maps keep the person and number part of the tag: under PAST, "VK2P" goes
				// to "VS2P". Under IMPERATIVE, the 1P tags go to "VM1P", the other plurals go to
				// "VM2P", and VV, VT, VG and every singular go to "VM2S". Likewise, PRESENT has no
				// VP key, PAST no VS key, IMPERATIVE no VM key, CONJUNCTIVE_TWO no VK key and
				// CONJUNCTIVE_ONE no VC key.
				return new PrefixedWordWrapperInflector(
					lm: this,
					inflector: inflector,
					name: inflector.Name,
					description: inflector.Description);
			}

			// Local function used only for the DETERMINER+S map. It wraps that map in
			// DeterminerNominativeNeuterWrapperInflector and copies the inner Name and
			// Description, as WrapSuffixed and WrapPrefixed do.
			IInflector WrapDeterminerNominativeNeuter(MappedInflector inflector)
			{
				// Each of the six DETERMINER maps funnels nearly every determiner tag to one or
				// two targets, and none of them uses a target as a key. +EM sends fourteen keys to
				// "DDMS", and +ES sends fourteen keys to "DGMS". +S sends "DAMS" and "DAFS" to
				// "DANS" and the rest to "DNNS". +EN sends singular tags to "DAMS" and the plural
				// tags DN0P, DA0P and DG0P to "DD0P". +ER sends most singulars to "DDFS", the
				// genitive ones to "DGFS", and the plurals to "DG0P".
				return new DeterminerNominativeNeuterWrapperInflector(
					lm: this,
					inflector: inflector,
					name: inflector.Name,
					description: inflector.Description);
			}

			// The list's order is the order in which the group hands out its inflectors. Each map
			// is a collection initializer that calls Dictionary.Add, so a repeated key throws
			// ArgumentException while this iterator runs, not when the project compiles. QTY is
			// the one map whose targets also appear as keys. Noun tags swap pairwise, so applying
			// the map twice returns the start tag: "NAS" goes to "NAP" and back to "NAS". Verb and
			// determiner tags do not come back: "VP3S" goes to "VP1P" and then to "VP1S", and
			// "DNFS" goes to "DN0P" and then to "DNMS".
			IList<IInflector> specialInflectors = new List<IInflector>
			{
				// Add the unique prefix inflectors first
				new ErzPrefixInflector (this),
				new MissPrefixInflector (this),
				new UnPrefixInflector (this),
				new UrPrefixInflector (this),
				new SuperPrefixInflector (this),
				new MegaPrefixInflector (this),

				// special inflections using explicit mapped inflectors
				new MappedInflector (
					lm: this,
					name: SP + ":QTY",
					description: SP + ":QTY:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						// NOUNS
						{ "NNS", "NNP" }, { "NAS", "NAP" }, { "NDS", "NDP" }, { "NGS", "NGP" },
						{ "NNP", "NNS" }, { "NAP", "NAS" }, { "NDP", "NDS" }, { "NGP", "NGS" },

						// VERBS
						{ "VV",   "VP1P" }, { "VT",   "VP1P" }, { "VG",   "VP1P" },
						{ "VP1S", "VP1P" }, { "VP2S", "VP1P" }, { "VP3S", "VP1P" },
						{ "VS1S", "VS1P" }, { "VS2S", "VS1P" }, { "VS3S", "VS1P" },
						{ "VM2S", "VM2P" },
						{ "VK1S", "VK1P" }, { "VK2S", "VK1P" }, { "VK3S", "VK1P" },
						{ "VC1S", "VC1P" }, { "VC2S", "VC1P" }, { "VC3S", "VC1P" },
						{ "VP1P", "VP1S" }, { "VP2P", "VP2S" }, { "VP3P", "VP3S" },
						{ "VS1P", "VS1S" }, { "VS2P", "VS2S" }, { "VS3P", "VS3S" },
						{ "VM1P", "VM2S" }, { "VM2P", "VM2S" },
						{ "VK1P", "VK1S" }, { "VK2P", "VK2S" }, { "VK3P", "VK3S" },
						{ "VC1P", "VC1S" }, { "VC2P", "VC2S" }, { "VC3P", "VC3S" },

						// DETERMINERS
						{ "DNMS", "DN0P" }, { "DNFS", "DN0P" }, { "DNNS", "DN0P" },
						{ "DAMS", "DA0P" }, { "DAFS", "DA0P" }, { "DANS", "DA0P" },
						{ "DDMS", "DD0P" }, { "DDFS", "DD0P" }, { "DDNS", "DD0P" },
						{ "DGMS", "DG0P" }, { "DGFS", "DG0P" }, { "DGNS", "DG0P" },
						{ "DN0P", "DNMS" }, { "DA0P", "DAMS" }, { "DD0P", "DDMS" }, { "DG0P", "DGMS" }
					}),
				new MappedInflector (
					lm: this,
					name: SP + ":POSITIVE",
					description: SP + ":POSITIVE:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "ADJC", "ADJP"     },
						{ "ADJC+E", "ADJP+E" },
						{ "ADJC+EM", "ADJP+EM" },
						{ "ADJC+EN", "ADJP+EN" },
						{ "ADJC+ER", "ADJP+ER" },
						{ "ADJC+ES", "ADJP+ES" },
						{ "ADJS", "ADJP"     },
						{ "ADJS+E", "ADJP+E" },
						{ "ADJS+EM", "ADJP+EM" },
						{ "ADJS+EN", "ADJP+EN" },
						{ "ADJS+ER", "ADJP+ER" },
						{ "ADJS+ES", "ADJP+ES" }
					}),
				new MappedInflector (
					lm: this,
					name: SP + ":COMPARATIVE",
					description: SP + ":COMPARATIVE:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "ADJP", "ADJC"     },
						{ "ADJP+E", "ADJC+E" },
						{ "ADJP+EM", "ADJC+EM" },
						{ "ADJP+EN", "ADJC+EN" },
						{ "ADJP+ER", "ADJC+ER" },
						{ "ADJP+ES", "ADJC+ES" },
						{ "ADJS", "ADJC"     },
						{ "ADJS+E", "ADJC+E" },
						{ "ADJS+EM", "ADJC+EM" },
						{ "ADJS+EN", "ADJC+EN" },
						{ "ADJS+ER", "ADJC+ER" },
						{ "ADJS+ES", "ADJC+ES" }
					}),
				new MappedInflector (
					lm: this,
					name: SP + ":SUPERLATIVE",
					description: SP + ":SUPERLATIVE:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "ADJP", "ADJS"     },
						{ "ADJP+E", "ADJS+E" },
						{ "ADJP+EM", "ADJS+EM" },
						{ "ADJP+EN", "ADJS+EN" },
						{ "ADJP+ER", "ADJS+ER" },
						{ "ADJP+ES", "ADJS+ES" },
						{ "ADJC", "ADJS"     },
						{ "ADJC+E", "ADJS+E" },
						{ "ADJC+EM", "ADJS+EM" },
						{ "ADJC+EN", "ADJS+EN" },
						{ "ADJC+ER", "ADJS+ER" },
						{ "ADJC+ES", "ADJS+ES" }
					}),
				new MappedInflector (
					lm: this,
					name: SP + ":ADJBase",
					description: SP + ":ADJBase:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "ADJC+E",  "ADJC" },
						{ "ADJC+EM", "ADJC" },
						{ "ADJC+EN", "ADJC" },
						{ "ADJC+ER", "ADJC" },
						{ "ADJC+ES", "ADJC" },
						{ "ADJS+E",  "ADJS" },
						{ "ADJS+EM", "ADJS" },
						{ "ADJS+EN", "ADJS" },
						{ "ADJS+ER", "ADJS" },
						{ "ADJS+ES", "ADJS" },
						{ "ADJP+E",  "ADJP" },
						{ "ADJP+EM", "ADJP" },
						{ "ADJP+EN", "ADJP" },
						{ "ADJP+ER", "ADJP" },
						{ "ADJP+ES", "ADJP" }
					}),

				// adjective derivatives
				WrapSuffixed(new MappedInflector (
					lm: this,
					name: SP + ":ADJ+E",
					description: SP + ":ADJ+E:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "ADJC", "ADJC+E" },
						{ "ADJC+EM", "ADJC+E" },
						{ "ADJC+EN", "ADJC+E" },
						{ "ADJC+ER", "ADJC+E" },
						{ "ADJC+ES", "ADJC+E" },
						{ "ADJS", "ADJS+E" },
						{ "ADJS+EM", "ADJS+E" },
						{ "ADJS+EN", "ADJS+E" },
						{ "ADJS+ER", "ADJS+E" },
						{ "ADJS+ES", "ADJS+E" },
						{ "ADJP", "ADJP+E" },
						{ "ADJP+EM", "ADJP+E" },
						{ "ADJP+EN", "ADJP+E" },
						{ "ADJP+ER", "ADJP+E" },
						{ "ADJP+ES", "ADJP+E" }
					}), "e"),
				WrapSuffixed(new MappedInflector (
					lm: this,
					name: SP + ":ADJ+EM",
					description: SP + ":ADJ+EM:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "ADJC", "ADJC+EM" },
						{ "ADJC+E", "ADJC+EM" },
						{ "ADJC+EN", "ADJC+EM" },
						{ "ADJC+ER", "ADJC+EM" },
						{ "ADJC+ES", "ADJC+EM" },
						{ "ADJS", "ADJS+EM" },
						{ "ADJS+E", "ADJS+EM" },
						{ "ADJS+EN", "ADJS+EM" },
						{ "ADJS+ER", "ADJS+EM" },
						{ "ADJS+ES", "ADJS+EM" },
						{ "ADJP", "ADJP+EM" },
						{ "ADJP+E", "ADJP+EM" },
						{ "ADJP+EN", "ADJP+EM" },
						{ "ADJP+ER", "ADJP+EM" },
						{ "ADJP+ES", "ADJP+EM" }
					}), "em"),
				WrapSuffixed(new MappedInflector (
					lm: this,
					name: SP + ":ADJ+EN",
					description: SP + ":ADJ+EN:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "ADJC", "ADJC+EN" },
						{ "ADJC+E", "ADJC+EN" },
						{ "ADJC+EM", "ADJC+EN" },
						{ "ADJC+ER", "ADJC+EN" },
						{ "ADJC+ES", "ADJC+EN" },
						{ "ADJS", "ADJS+EN" },
						{ "ADJS+E", "ADJS+EN" },
						{ "ADJS+EM", "ADJS+EN" },
						{ "ADJS+ER", "ADJS+EN" },
						{ "ADJS+ES", "ADJS+EN" },
						{ "ADJP", "ADJP+EN" },
						{ "ADJP+E", "ADJP+EN" },
						{ "ADJP+EM", "ADJP+EN" },
						{ "ADJP+ER", "ADJP+EN" },
						{ "ADJP+ES", "ADJP+EN" }
					}), "en"),
				WrapSuffixed(new MappedInflector (
					lm: this,
					name: SP + ":ADJ+ER",
					description: SP + ":ADJ+ER:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "ADJC", "ADJC+ER" },
						{ "ADJC+E", "ADJC+ER" },
						{ "ADJC+EM", "ADJC+ER" },
						{ "ADJC+EN", "ADJC+ER" },
						{ "ADJC+ES", "ADJC+ER" },
						{ "ADJS", "ADJS+ER" },
						{ "ADJS+E", "ADJS+ER" },
						{ "ADJS+EM", "ADJS+ER" },
						{ "ADJS+EN", "ADJS+ER" },
						{ "ADJS+ES", "ADJS+ER" },
						{ "ADJP", "ADJP+ER" },
						{ "ADJP+E", "ADJP+ER" },
						{ "ADJP+EM", "ADJP+ER" },
						{ "ADJP+EN", "ADJP+ER" },
						{ "ADJP+ES", "ADJP+ER" }
					}), "er"),
				WrapSuffixed(new MappedInflector (
					lm: this,
					name: SP + ":ADJ+ES",
					description: SP + ":ADJ+ES:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "ADJC", "ADJC+ES" },
						{ "ADJC+E", "ADJC+ES" },
						{ "ADJC+EM", "ADJC+ES" },
						{ "ADJC+EN", "ADJC+ES" },
						{ "ADJC+ER", "ADJC+ES" },
						{ "ADJS", "ADJS+ES" },
						{ "ADJS+E", "ADJS+ES" },
						{ "ADJS+EM", "ADJS+ES" },
						{ "ADJS+EN", "ADJS+ES" },
						{ "ADJS+ER", "ADJS+ES" },
						{ "ADJP", "ADJP+ES" },
						{ "ADJP+E", "ADJP+ES" },
						{ "ADJP+EM", "ADJP+ES" },
						{ "ADJP+EN", "ADJP+ES" },
						{ "ADJP+ER", "ADJP+ES" }
					}), "es"),

				// verb inflections as person, tense or both
				WrapPrefixed(new MappedInflector(
					lm: this,
					name: SP + ":FIRST_PERSON_SINGULAR",
					description: SP + ":FIRST_PERSON_SINGULAR:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "VV", "VP1S"   },
						{ "VT", "VP1S"   },
						{ "VG", "VP1S"   },
						{ "VP2S", "VP1S" },
						{ "VP3S", "VP1S" },
						{ "VP1P", "VP1S" },
						{ "VP2P", "VP1S" },
						{ "VP3P", "VP1S" },
						{ "VS2S", "VS1S" },
						{ "VS3S", "VS1S" },
						{ "VS1P", "VS1S" },
						{ "VS2P", "VS1S" },
						{ "VS3P", "VS1S" },
						{ "VK2S", "VK1S" },
						{ "VK3S", "VK1S" },
						{ "VK1P", "VK1S" },
						{ "VK2P", "VK1S" },
						{ "VK3P", "VK1S" },
						{ "VC2S", "VC1S" },
						{ "VC3S", "VC1S" },
						{ "VC1P", "VC1S" },
						{ "VC2P", "VC1S" },
						{ "VC3P", "VC1S" }
					})),
				WrapPrefixed(new MappedInflector(
					lm: this,
					name: SP + ":FIRST_PERSON_PLURAL",
					description: SP + ":FIRST_PERSON_PLURAL:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "VV", "VP1P"   },
						{ "VT", "VP1P"   },
						{ "VG", "VP1P"   },
						{ "VP1S", "VP1P" },
						{ "VP2S", "VP1P" },
						{ "VP3S", "VP1P" },
						{ "VP2P", "VP1P" },
						{ "VP3P", "VP1P" },
						{ "VS1S", "VS1P" },
						{ "VS2S", "VS1P" },
						{ "VS3S", "VS1P" },
						{ "VS2P", "VS1P" },
						{ "VS3P", "VS1P" },
						{ "VM2S", "VM1P" },
						{ "VM2P", "VM1P" },
						{ "VK1S", "VK1P" },
						{ "VK2S", "VK1P" },
						{ "VK3S", "VK1P" },
						{ "VK2P", "VK1P" },
						{ "VK3P", "VK1P" },
						{ "VC1S", "VC1P" },
						{ "VC2S", "VC1P" },
						{ "VC3S", "VC1P" },
						{ "VC2P", "VC1P" },
						{ "VC3P", "VC1P" },
					})),
				WrapPrefixed(new MappedInflector(
					lm: this,
					name: SP + ":SECOND_PERSON_SINGULAR",
					description: SP + ":SECOND_PERSON_SINGULAR:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "VV", "VP2S"   },
						{ "VT", "VP2S"   },
						{ "VG", "VP2S"   },
						{ "VP1S", "VP2S" },
						{ "VP3S", "VP2S" },
						{ "VP1P", "VP2S" },
						{ "VP2P", "VP2S" },
						{ "VP3P", "VP2S" },
						{ "VS1S", "VS2S" },
						{ "VS3S", "VS2S" },
						{ "VS1P", "VS2S" },
						{ "VS2P", "VS2S" },
						{ "VS3P", "VS2S" },
						{ "VM2P", "VM2S" },
						{ "VM1P", "VM2S" },
						{ "VK1S", "VK2S" },
						{ "VK3S", "VK2S" },
						{ "VK1P", "VK2S" },
						{ "VK2P", "VK2S" },
						{ "VK3P", "VK2S" },
						{ "VC1S", "VC2S" },
						{ "VC3S", "VC2S" },
						{ "VC1P", "VC2S" },
						{ "VC2P", "VC2S" },
						{ "VC3P", "VC2S" }
					})),
				WrapPrefixed(new MappedInflector(
					lm: this,
					name: SP + ":SECOND_PERSON_PLURAL",
					description: SP + ":SECOND_PERSON_PLURAL:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "VV", "VP2P"   },
						{ "VT", "VP2P"   },
						{ "VG", "VP2P"   },
						{ "VP1S", "VP2P" },
						{ "VP2S", "VP2P" },
						{ "VP3S", "VP2P" },
						{ "VP1P", "VP2P" },
						{ "VP3P", "VP2P" },
						{ "VS1S", "VS2P" },
						{ "VS2S", "VS2P" },
						{ "VS3S", "VS2P" },
						{ "VS1P", "VS2P" },
						{ "VS3P", "VS2P" },
						{ "VM2S", "VM2P" },
						{ "VM1P", "VM2P" },
						{ "VK1S", "VK2P" },
						{ "VK2S", "VK2P" },
						{ "VK3S", "VK2P" },
						{ "VK1P", "VK2P" },
						{ "VK3P", "VK2P" },
						{ "VC1S", "VC2P" },
						{ "VC2S", "VC2P" },
						{ "VC3S", "VC2P" },
						{ "VC1P", "VC2P" },
						{ "VC3P", "VC2P" }
					})),
				WrapPrefixed(new MappedInflector(
					lm: this,
					name: SP + ":THIRD_PERSON_SINGULAR",
					description: SP + ":THIRD_PERSON_SINGULAR:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "VV", "VP3S"   },
						{ "VT", "VP3S"   },
						{ "VG", "VP3S"   },
						{ "VP1S", "VP3S" },
						{ "VP2S", "VP3S" },
						{ "VP1P", "VP3S" },
						{ "VP2P", "VP3S" },
						{ "VP3P", "VP3S" },
						{ "VS1S", "VS3S" },
						{ "VS2S", "VS3S" },
						{ "VS1P", "VS3S" },
						{ "VS2P", "VS3S" },
						{ "VS3P", "VS3S" },
						{ "VK1S", "VK3S" },
						{ "VK2S", "VK3S" },
						{ "VK1P", "VK3S" },
						{ "VK2P", "VK3S" },
						{ "VK3P", "VK3S" },
						{ "VC1S", "VC3S" },
						{ "VC2S", "VC3S" },
						{ "VC1P", "VC3S" },
						{ "VC2P", "VC3S" },
						{ "VC3P", "VC3S" }
					})),
				WrapPrefixed(new MappedInflector(
					lm: this,
					name: SP + ":THIRD_PERSON_PLURAL",
					description: SP + ":THIRD_PERSON_PLURAL:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "VV", "VP3P"   },
						{ "VT", "VP3P"   },
						{ "VG", "VP3P"   },
						{ "VP1S", "VP3P" },
						{ "VP2S", "VP3P" },
						{ "VP3S", "VP3P" },
						{ "VP1P", "VP3P" },
						{ "VP2P", "VP3P" },
						{ "VS1S", "VS3P" },
						{ "VS2S", "VS3P" },
						{ "VS3S", "VS3P" },
						{ "VS1P", "VS3P" },
						{ "VS2P", "VS3P" },
						{ "VK1S", "VK3P" },
						{ "VK2S", "VK3P" },
						{ "VK3S", "VK3P" },
						{ "VK1P", "VK3P" },
						{ "VK2P", "VK3P" },
						{ "VC1S", "VC3P" },
						{ "VC2S", "VC3P" },
						{ "VC3S", "VC3P" },
						{ "VC1P", "VC3P" },
						{ "VC2P", "VC3P" }
					})),
				WrapPrefixed(new MappedInflector(
					lm: this,
					name: SP + ":PRESENT",
					description: SP + ":PRESENT:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "VV", "VP1S" },
						{ "VT", "VP1S" },
						{ "VG", "VP1S" },
						{ "VS1S", "VP1S" },
						{ "VS2S", "VP2S" },
						{ "VS3S", "VP3S" },
						{ "VS1P", "VP1P" },
						{ "VS2P", "VP2P" },
						{ "VS3P", "VP3P" },
						{ "VM2S", "VP2S" },
						{ "VM2P", "VP2P" },
						{ "VM1P", "VP1P" },
						{ "VK1S", "VP1S" },
						{ "VK2S", "VP2S" },
						{ "VK3S", "VP3S" },
						{ "VK1P", "VP1P" },
						{ "VK2P", "VP2P" },
						{ "VK3P", "VP3P" },
						{ "VC1S", "VP1S" },
						{ "VC2S", "VP2S" },
						{ "VC3S", "VP3S" },
						{ "VC1P", "VP1P" },
						{ "VC2P", "VP2P" },
						{ "VC3P", "VP3P" },
					})),
				WrapPrefixed(new MappedInflector(
					lm: this,
					name: SP + ":PAST",
					description: SP + ":PAST:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
							{ "VV", "VS1S" },
							{ "VT", "VS1S" },
							{ "VG", "VS1S" },
							{ "VP1S", "VS1S" },
							{ "VP2S", "VS2S" },
							{ "VP3S", "VS3S" },
							{ "VP1P", "VS1P" },
							{ "VP2P", "VS2P" },
							{ "VP3P", "VS3P" },
							{ "VM2S", "VS2S" },
							{ "VM2P", "VS2P" },
							{ "VM1P", "VS1P" },
							{ "VK1S", "VS1S" },
							{ "VK2S", "VS2S" },
							{ "VK3S", "VS3S" },
							{ "VK1P", "VS1P" },
							{ "VK2P", "VS2P" },
							{ "VK3P", "VS3P" },
							{ "VC1S", "VS1S" },
							{ "VC2S", "VS2S" },
							{ "VC3S", "VS3S" },
							{ "VC1P", "VS1P" },
							{ "VC2P", "VS2P" },
							{ "VC3P", "VS3P" },
					})),
				WrapPrefixed(new MappedInflector(
					lm: this,
					name: SP + ":IMPERATIVE",
					description: SP + ":IMPERATIVE:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
							{"VV", "VM2S" },
							{"VT", "VM2S" },
							{"VG", "VM2S" },
							{"VP1S", "VM2S" },
							{"VP2S", "VM2S" },
							{"VP3S", "VM2S" },
							{"VP1P", "VM1P" },
							{"VP2P", "VM2P" },
							{"VP3P", "VM2P" },
							{"VS1S", "VM2S" },
							{"VS2S", "VM2S" },
							{"VS3S", "VM2S" },
							{"VS1P", "VM1P" },
							{"VS2P", "VM2P" },
							{"VS3P", "VM2P" },
							{"VK1S", "VM2S" },
							{"VK2S", "VM2S" },
							{"VK3S", "VM2S" },
							{"VK1P", "VM1P" },
							{"VK2P", "VM2P" },
							{"VK3P", "VM2P" },
							{"VC1S", "VM2S" },
							{"VC2S", "VM2S" },
							{"VC3S", "VM2S" },
							{"VC1P", "VM1P" },
							{"VC2P", "VM2P" },
							{"VC3P", "VM2P" },
					})),
				WrapPrefixed(new MappedInflector(
					lm: this,
					name: SP + ":CONJUNCTIVE_TWO",
					description: SP + ":CONJUNCTIVE_TWO:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "VV", "VK1S" },
						{ "VT", "VK1S" },
						{ "VG", "VK1S" },
						{ "VP1S", "VK1S" },
						{ "VP2S", "VK2S" },
						{ "VP3S", "VK3S" },
						{ "VP1P", "VK1P" },
						{ "VP2P", "VK2P" },
						{ "VP3P", "VK3P" },
						{ "VS1S", "VK1S" },
						{ "VS2S", "VK2S" },
						{ "VS3S", "VK3S" },
						{ "VS1P", "VK1P" },
						{ "VS2P", "VK2P" },
						{ "VS3P", "VK3P" },
						{ "VM2S", "VK2S" },
						{ "VM2P", "VK2P" },
						{ "VM1P", "VK1P" },
						{ "VC1S", "VK1S" },
						{ "VC2S", "VK2S" },
						{ "VC3S", "VK3S" },
						{ "VC1P", "VK1P" },
						{ "VC2P", "VK2P" },
						{ "VC3P", "VK3P" }
					})),
				WrapPrefixed(new MappedInflector(
					lm: this,
					name: SP + ":CONJUNCTIVE_ONE",
					description: SP + ":CONJUNCTIVE_ONE:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> {
						{ "VV", "VC1S" },
						{ "VT", "VC1S" },
						{ "VG", "VC1S" },
						{ "VP1S", "VC1S" },
						{ "VP2S", "VC2S" },
						{ "VP3S", "VC3S" },
						{ "VP1P", "VC1P" },
						{ "VP2P", "VC2P" },
						{ "VP3P", "VC3P" },
						{ "VS1S", "VC1S" },
						{ "VS2S", "VC2S" },
						{ "VS3S", "VC3S" },
						{ "VS1P", "VC1P" },
						{ "VS2P", "VC2P" },
						{ "VS3P", "VC3P" },
						{ "VM2S", "VC2S" },
						{ "VM2P", "VC2P" },
						{ "VM1P", "VC1P" },
						{ "VK1S", "VC1S" },
						{ "VK2S", "VC2S" },
						{ "VK3S", "VC3S" },
						{ "VK1P", "VC1P" },
						{ "VK2P", "VC2P" },
						{ "VK3P", "VC3P" }
					})),
				new MappedInflector(
					lm: this,
					name: SP + ":DETERMINER+ER",
					description: SP + ":DETERMINER+ER:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> { 
						{ "DNMS", "DDFS" }, { "DNFS", "DDFS" }, { "DNNS", "DDFS" },
						{ "DAMS", "DDFS" }, { "DAFS", "DDFS" }, { "DANS", "DDFS" },
						{ "DDMS", "DDFS" }, { "DDNS", "DDFS" }, { "DGMS", "DGFS" },
						{ "DGNS", "DGFS" }, { "DN0P", "DG0P" }, { "DA0P", "DG0P" },
						{ "DD0P", "DG0P" }
					}),
				new MappedInflector(
					lm: this,
					name: SP + ":DETERMINER+E",
					description: SP + ":DETERMINER+E:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> { 
						{ "DNMS", "DNFS" }, { "DNNS", "DNFS" }, { "DAMS", "DAFS" }, { "DANS", "DAFS" },
						{ "DDMS", "DNFS" }, { "DDFS", "DNFS" }, { "DDNS", "DNFS" }, { "DGMS", "DNFS" },
						{ "DGFS", "DNFS" }, { "DGNS", "DNFS" }, { "DD0P", "DN0P" }, { "DG0P", "DN0P" }
					}),
				WrapDeterminerNominativeNeuter(new MappedInflector(
					lm: this,
					name: SP + ":DETERMINER+S",
					description: SP + ":DETERMINER+S:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> { 
						{ "DNMS", "DNNS" }, { "DNFS", "DNNS" }, { "DAMS", "DANS" }, { "DAFS", "DANS" }, 
						{ "DDMS", "DNNS" }, { "DDFS", "DNNS" }, { "DDNS", "DNNS" }, { "DGMS", "DNNS" }, 
						{ "DGFS", "DNNS" }, { "DGNS", "DNNS" }, { "DN0P", "DNNS" }, { "DA0P", "DNNS" }, 
						{ "DD0P", "DNNS" }, { "DG0P", "DNNS" }
					})),
				new MappedInflector(
					lm: this,
					name: SP + ":DETERMINER+EM",
					description: SP + ":DETERMINER+EM:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> { 
						{ "DNMS", "DDMS" }, { "DNFS", "DDMS" }, { "DNNS", "DDMS" }, { "DAMS", "DDMS" }, 
						{ "DAFS", "DDMS" }, { "DANS", "DDMS" }, { "DDFS", "DDMS" }, { "DGMS", "DDMS" }, 
						{ "DGFS", "DDMS" }, { "DGNS", "DDMS" }, { "DN0P", "DDMS" }, { "DA0P", "DDMS" }, 
						{ "DD0P", "DDMS" }, { "DG0P", "DDMS" }
					}),
				new MappedInflector(
					lm: this,
					name: SP + ":DETERMINER+EN",
					description: SP + ":DETERMINER+EN:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> { 
						{ "DNMS", "DAMS" }, { "DNFS", "DAMS" }, { "DNNS", "DAMS" }, { "DAFS", "DAMS" }, 
						{ "DANS", "DAMS" }, { "DDMS", "DAMS" }, { "DDFS", "DAMS" }, { "DDNS", "DAMS" }, 
						{ "DGMS", "DAMS" }, { "DGFS", "DAMS" }, { "DGNS", "DAMS" }, { "DN0P", "DD0P" }, 
						{ "DA0P", "DD0P" }, { "DG0P", "DD0P" }
					}),
				new MappedInflector(
					lm: this,
					name: SP + ":DETERMINER+ES",
					description: SP + ":DETERMINER+ES:INFLECTOR_DESCRIPTION",
					map: new Dictionary<string, string> { 
						{ "DNMS", "DGMS" }, { "DNFS", "DGMS" }, { "DNNS", "DGMS" }, { "DAMS", "DGMS" }, 
						{ "DAFS", "DGMS" }, { "DANS", "DGMS" }, { "DDMS", "DGMS" }, { "DDFS", "DGMS" }, 
						{ "DDNS", "DGMS" }, { "DGFS", "DGMS" }, { "DN0P", "DGMS" }, { "DA0P", "DGMS" }, 
						{ "DD0P", "DGMS" }, { "DG0P", "DGMS" }
					}),
				new PrefixedWordWrapperInflector(
					lm: this,
					inflector: new DictionaryInflector(
						this,
						new PosSubclassImpl(
							pos: "VERB",
							subclass: "VV")),
					name: SP + ":INFINITIVE_WRAPPER",
					description: SP + ":INFINITIVE_WRAPPER:INFLECTOR_DESCRIPTION"),
				new PrefixedWordWrapperInflector(
					lm: this,
					inflector: new DictionaryInflector(
						this,
						new PosSubclassImpl(
							pos: "VERB",
							subclass: "VT")),
					name: SP + ":PARTICIPLE_TWO_WRAPPER",
					description: SP + ":PARTICIPLE_TWO_WRAPPER:INFLECTOR_DESCRIPTION"),
				new WordMapInflector(
					this, 
					Lexicon.GetWordMap("Demonyms_Masc"),
					SP + ":DEMONYM_MASC",
					SP + ":DEMONYM_MASC:INFLECTOR_DESCRIPTION",
					new [] { "NOUN", "ADJ" }),
				new WordMapInflector(
					this, 
					Lexicon.GetWordMap("Demonyms_Fem"),
					SP + ":DEMONYM_FEM",
					SP + ":DEMONYM_FEM:INFLECTOR_DESCRIPTION",
					new [] { "NOUN", "ADJ" }),
				new WordMapInflector(
					this, 
					Lexicon.GetWordMap("People_Masc_Fem"),
					SP + ":PEOPLE_MASC_FEM",
					SP + ":PEOPLE_MASC_FEM:INFLECTOR_DESCRIPTION",
					new [] { NOUN }),
				new WordMapInflector(
					this,
					Lexicon.GetWordMap("People_Fem_Masc"),
					SP + ":PEOPLE_FEM_MASC",
					SP + ":PEOPLE_FEM_MASC:INFLECTOR_DESCRIPTION",
					new [] { NOUN })
			};

			// The list built above always holds entries, so this test passes and exactly one group
			// is yielded. The comparison forms follow the same pattern as the other maps. POSITIVE
			// sends ADJC and ADJS tags to the ADJP tag with the same ending, COMPARATIVE targets
			// ADJC, and SUPERLATIVE targets ADJS. ADJBase strips the ending, so "ADJS+ER" becomes
			// "ADJS".
			if (specialInflectors.Count > 0) {
				// Because of yield return, the list, every dictionary and the four
				// Lexicon.GetWordMap calls run only when a caller first advances the enumerator. A
				// fresh enumeration runs the whole method body again and builds new instances.
				// Callers that need the same inflector objects each time must therefore keep the
				// first result rather than enumerate again.
				yield return new KeyValuePair<string, IEnumerable<IInflector>>(
					SP, specialInflectors);
			}
		}
	}
}
