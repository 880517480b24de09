/*
 * Sets up a Hebrew language model on top of the shared language-model base. The constructor opens
 * a read-only SQLite lexicon, loads inflector strings from JSON, and builds the normalizer,
 * tokenizer, stub POS tagger and key modifier before passing them all to Init.
 * LoadSpecialInflectorGroups returns one "SPECIAL" group of inflectors. Some of them change the
 * end of a word's text by adding or swapping a diacritic; the others remap morphology tags for
 * quantity, gender and diacritics. The diacritic inflectors share DiacriticsInflector.TryInflect's
 * checks: empty text, or a last element that is neither a letter nor listed in DiacriticChars,
 * gives null. Otherwise a word token from this model receives the edited text.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SQLite.Net;
using SQLite.Net.Interop;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;
using Briteza.LanguageModel.Core.Impl.Stubs;

namespace Briteza.LanguageModel.Hebrew
{
	public class HebrewLanguageModel : Core.Impl.LanguageModel
	{
		/// <summary>
		/// Holds 14 entries: eleven single marks plus three two-code-point strings, each a letter
		/// followed by a mark. TryInflect accepts a word whose last element equals any entry, so a
		/// word that already ends in a mark can still take another.
		/// </summary>
		public HashSet<string> DiacriticChars { get; } = new HashSet<string>
		{
			"\u05B0", // ְ
			"\u05B9", // ֹ
			"\u05B4", // ִ
			"\u05B5", // ֵ
			"\u05B6", // ֶ
			"\u05B7", // ַ
			"\u05B8", // ָ
			"\u05E9\u05C2", // שׂ
			"\u05C2", // ׂ
			"\u05E9\u05C1", // שׁ
			"\u05C1", // ׁ
			"\u05BC", // ּ
			"\u05D5\u05BC", // וּ
			"\u05BB", // ֻ
		};

		/// <summary>
		/// Folds each Universal Dependencies tag into one of four classes. AUX joins VERB, PROPN
		/// joins NOUN, and every other listed tag becomes OTHER; a tag not listed here has no entry
		/// at all.
		/// </summary>
		protected override IReadOnlyDictionary<string, string> TagMap { get; } = new Dictionary<string, string>
		{
			// Based on https://universaldependencies.org/he/overview/morphology.html

			{"AUX", "VERB"},
			{"VERB", "VERB"},

			{"NOUN", "NOUN"},

			{"ADJ", "ADJ"},
			{"PROPN", "NOUN"},

			{"ADP", "OTHER"},
			{"ADV", "OTHER"},
			{"CCONJ", "OTHER"},
			{"DET", "OTHER"},
			{"INTJ", "OTHER"},
			{"NUM", "OTHER"},
			{"PRON", "OTHER"},
			{"PUNCT", "OTHER"},
			{"SCONJ", "OTHER"},
			{"SYM", "OTHER"},
			{"X", "OTHER"}
		};

		/// <summary>
		/// POS tag classification used for symbol search.
		/// </summary>
		protected override IReadOnlyList<string> SymbolSearchPosCategoryNames { get; } = new List<string>
			{
				"ADJ",
				"NOUN",
				"VERB"
			};

		/// <summary>
		/// Has the same contents as TagMap but is a separate dictionary, so editing one map leaves
		/// the other unchanged.
		/// </summary>
		protected override IReadOnlyDictionary<string, string> PosTaggerPosClassNameMap { get; } = new Dictionary<string, string>
		{
			// Based on https://universaldependencies.org/he/overview/morphology.html

			{"AUX", "VERB"},
			{"VERB", "VERB"},

			{"NOUN", "NOUN"},

			{"ADJ", "ADJ"},
			{"PROPN", "NOUN"},

			{"ADP", "OTHER"},
			{"ADV", "OTHER"},
			{"CCONJ", "OTHER"},
			{"DET", "OTHER"},
			{"INTJ", "OTHER"},
			{"NUM", "OTHER"},
			{"PRON", "OTHER"},
			{"PUNCT", "OTHER"},
			{"SCONJ", "OTHER"},
			{"SYM", "OTHER"},
			{"X", "OTHER"}
		};

		/// <summary>
		/// The name parameter picks the culture and the key in _inflectorStrings. The lexicon and
		/// JSON paths come from the fixed "he" constants, so passing a different name still reads
		/// the same resource files.
		/// </summary>
		public HebrewLanguageModel(string rootPath, IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name = "he") : base()
		{
			const string CODE = "he";
			const string DOTNET_CODE = "he";

			// Name is adapted by ConformToDotNet before the culture is created; a name the
			// CultureInfo constructor does not recognise makes it throw.
			var cultureInfo = new CultureInfo(LanguageUtilities.ConformToDotNet(name));

			// The first delegate lowercases a word with the culture's TextInfo; the second reports
			// whether a word already equals its lowercase form.
			var tokenNormalizer = new ConcreteTokenNormalizer(word => cultureInfo.TextInfo.ToLower(word),
				word => word.Equals(CultureInfo.TextInfo.ToLower(word)));

			var fileName = LanguageUtilities.GetStaticLanguageResourcePath(rootPath, CODE, "Lexicon.db3");
			// The callback receives the opened connection and registers a Unicode no-case
			// collation under the culture's name.
			var lexicon = new Lexicon(sqlitePlatform, fileName, db => sqliteUnicode.EnableUnicodeNoCaseCollation(db, cultureInfo.Name),
				SQLiteOpenFlags.ReadOnly);

			var sInflectorStringPath = LanguageUtilities.GetStaticLanguageResourcePath(rootPath, DOTNET_CODE, "InflectorStrings-" + DOTNET_CODE + ".json");
			// The strings are stored under name before Init runs.
			_inflectorStrings[name] = LoadInflectorStrings(sInflectorStringPath);

			// The lexicon is the only contraction model in the collection.
			var contractionModel = new ContractionModelCollection(new IContractionModel[] { lexicon });
			// The tokenizer receives this model while it is still being constructed, before Init
			// has run.
			var tokenizer = new HebrewTokenizer(this, lexicon);
			IPosTagger posTagger = new StubPosTagger();
			var modifier = new KeyboardKeyModifier(cultureInfo);

			// Init comes last, once every component it receives has been built.
			Init(name, cultureInfo, modifier, tokenNormalizer, lexicon, contractionModel, tokenizer, posTagger, wordPredictor, deepInflectionPredictorModelFactory);
		}

		protected override string LanguageTagName { get; } = "Hebrew";

		public override bool SupportsInflection => true;

		/// <summary>
		/// Leaves the token exactly as it is.
		/// </summary>
		public override void InflectWordTokenForStartOfSentence(IWordToken startWordToken)
		{
		}

		protected override IEnumerable<KeyValuePair<string, IEnumerable<IInflector>>> LoadSpecialInflectorGroups()
		{
			// Adds the twelve diacritic inflectors first, in a fixed order; the three tag-mapping
			// inflectors are appended after them.
			var sInflectors = new List<IInflector>
				{
					new ShvaInflector(this),
					new HolamInflector(this),
					new HiriqInflector(this),
					new TzereInflector(this),
					new SegolInflector(this),
					new PatachInflector(this),
					new KamatzInflector(this),
					new SinDotInflector(this),
					new ShinDotInflector(this),
					new DageshInflector(this),
					new ShurukInflector(this),
					new KubutzInflector(this),
				};

			// Pairs of tags grouped under the two directions named in the comments. The mapping is
			// not fully reversible: VSFPT3 and VSMPT3 both go to VPLPT3, but VPLPT3 goes back only
			// to VSMPT3. VSFFT2 likewise returns as VSMFT2.
			var qtyInflector = new MappedInflector(this,
				"SPECIAL:QTY",
				"SPECIAL:QTY:INFLECTOR_DESCRIPTION",
				new List<KeyValuePair<string, string>>
					{
						// quanitities - to specified for quanitity
						new KeyValuePair<string, string>("NNIS", "NNIP"),
						new KeyValuePair<string, string>("NNIL", "NNIP"),

						new KeyValuePair<string, string>("VSMP", "VPLMP"),
						new KeyValuePair<string, string>("VSFP", "VPLFP"),

						new KeyValuePair<string, string>("VSPT1", "VPLPT1"),

						new KeyValuePair<string, string>("VSMPT2", "VPLMPT2"),
						new KeyValuePair<string, string>("VSFPT2", "VPLFPT2"),

						new KeyValuePair<string, string>("VSMPT3", "VPLPT3"),
						new KeyValuePair<string, string>("VSFPT3", "VPLPT3"),

						new KeyValuePair<string, string>("VSFT1", "VPLFT1"),

						new KeyValuePair<string, string>("VSMFT2", "VPLFT2"),
						new KeyValuePair<string, string>("VSFFT2", "VPLFT2"),

						new KeyValuePair<string, string>("VSMFT3", "VPLFT3"),
						new KeyValuePair<string, string>("VSFFT3", "VPLFT3"),

						new KeyValuePair<string, string>("JJSM", "JJPM"),
						new KeyValuePair<string, string>("JJSF", "JJPF"),

						new KeyValuePair<string, string>("JJLF", "JJPF"),
						new KeyValuePair<string, string>("JJLM", "JJPM"),

						// quantities - to generic forquantity
						new KeyValuePair<string, string>("NNIP", "NNIS"),

						new KeyValuePair<string, string>("VPLMP", "VSMP"),
						new KeyValuePair<string, string>("VPLFP", "VSFP"),

						new KeyValuePair<string, string>("VPLPT1", "VSPT1"),

						new KeyValuePair<string, string>("VPLMPT2", "VSMPT2"),
						new KeyValuePair<string, string>("VPLFPT2", "VSFPT2"),

						new KeyValuePair<string, string>("VPLPT3", "VSMPT3"),

						new KeyValuePair<string, string>("VPLFT1", "VSFT1"),

						new KeyValuePair<string, string>("VPLFT2", "VSMFT2"),
						new KeyValuePair<string, string>("VPLFT3", "VSMFT3"),

						new KeyValuePair<string, string>("JJPM", "JJSM"),
						new KeyValuePair<string, string>("JJPF", "JJSF"),

					});
			sInflectors.Add(qtyInflector);

			// Each gender pair appears in both directions, so for example JJSM goes to JJSF and
			// JJSF goes back to JJSM.
			var genderInflector = new MappedInflector(
				this,
				"SPECIAL:GEND",
				"SPECIAL:GEND:INFLECTOR_DESCRIPTION",
				new List<KeyValuePair<string, string>>
					{
						// gender - to specified for gender
						new KeyValuePair<string, string>("VSMP", "VSFP"),
						new KeyValuePair<string, string>("VPLMP", "VPLFP"),

						new KeyValuePair<string, string>("VSMPT2", "VSFPT2"),
						new KeyValuePair<string, string>("VPLMPT2", "VPLFPT2"),

						new KeyValuePair<string, string>("VSMPT3", "VSFPT3"),

						new KeyValuePair<string, string>("VSMFT2", "VSFFT2"),
						new KeyValuePair<string, string>("VSMFT3", "VSFFT3"),

						new KeyValuePair<string, string>("JJSM", "JJSF"),
						new KeyValuePair<string, string>("JJPM", "JJPF"),
						new KeyValuePair<string, string>("JJLM", "JJLF"),

						// gender - to opposite gender
						new KeyValuePair<string, string>("VSFP", "VSMP"),
						new KeyValuePair<string, string>("VPLFP", "VPLMP"),

						new KeyValuePair<string, string>("VSFPT2", "VSMPT2"),
						new KeyValuePair<string, string>("VPLFPT2", "VPLMPT2"),

						new KeyValuePair<string, string>("VSFPT3", "VSMPT3"),

						new KeyValuePair<string, string>("VSFFT2", "VSMFT2"),
						new KeyValuePair<string, string>("VSFFT3", "VSMFT3"),

						new KeyValuePair<string, string>("JJSF", "JJSM"),
						new KeyValuePair<string, string>("JJPF", "JJPM"),
						new KeyValuePair<string, string>("JJLF", "JJLM"),
					});
			sInflectors.Add(genderInflector);

			// Eight pairs forming four two-way swaps, for example NNIL with NNIS and VVI with VVD.
			var diacriticsInflector = new MappedInflector(
				this,
				"SPECIAL:DIACRITICS",
				"SPECIAL:DIACRITICS:INFLECTOR_DESCRIPTION",
				new List<KeyValuePair<string, string>>
					{
						new KeyValuePair<string, string>("NNIL", "NNIS"),
						new KeyValuePair<string, string>("VVI", "VVD"),
						new KeyValuePair<string, string>("JJLM", "JJSM"),
						new KeyValuePair<string, string>("JJLF", "JJSF"),
						new KeyValuePair<string, string>("NNIS", "NNIL"),
						new KeyValuePair<string, string>("VVD", "VVI"),
						new KeyValuePair<string, string>("JJSF", "JJLF"),
						new KeyValuePair<string, string>("JJSM", "JJLM"),
					});
			sInflectors.Add(diacriticsInflector);

			// The list already holds fifteen inflectors at this point, so the single "SPECIAL"
			// group is yielded.
			if (sInflectors.Any())
			{
				yield return new KeyValuePair<string, IEnumerable<IInflector>>("SPECIAL", sInflectors);
			}
		}

		#region Inflectors

		/// <summary>
		/// This subclass and the other simple ones below only set the mark to append and their
		/// key-style Name and Description; the checks and the appending come from
		/// DiacriticsInflector.TryInflect.
		/// </summary>
		private class ShvaInflector : DiacriticsInflector
		{
			public ShvaInflector(HebrewLanguageModel hebrewLanguageModel) : base(hebrewLanguageModel)
			{
			}

			protected override string DiacriticChar => "\u05B0";

			public override string Name => "SPECIAL:SHVA";

			public override string Description => "SPECIAL:SHVA:INFLECTOR_DESCRIPTION";
		}

		private class HolamInflector : DiacriticsInflector
		{
			public HolamInflector(HebrewLanguageModel hebrewLanguageModel) : base(hebrewLanguageModel)
			{
			}

			protected override string DiacriticChar => "\u05B9";

			public override string Name => "SPECIAL:HOLAM";

			public override string Description => "SPECIAL:HOLAM:INFLECTOR_DESCRIPTION";
		}

		private class HiriqInflector : DiacriticsInflector
		{
			public HiriqInflector(HebrewLanguageModel hebrewLanguageModel) : base(hebrewLanguageModel)
			{
			}

			protected override string DiacriticChar => "\u05B4";

			public override string Name => "SPECIAL:HIRIQ";

			public override string Description => "SPECIAL:HIRIQ:INFLECTOR_DESCRIPTION";
		}

		private class TzereInflector : DiacriticsInflector
		{
			public TzereInflector(HebrewLanguageModel hebrewLanguageModel) : base(hebrewLanguageModel)
			{
			}

			protected override string DiacriticChar => "\u05B5";

			public override string Name => "SPECIAL:TZERE";

			public override string Description => "SPECIAL:TZERE:INFLECTOR_DESCRIPTION";
		}

		private class SegolInflector : DiacriticsInflector
		{
			public SegolInflector(HebrewLanguageModel hebrewLanguageModel) : base(hebrewLanguageModel)
			{
			}

			protected override string DiacriticChar => "\u05B6";

			public override string Name => "SPECIAL:SEGOL";

			public override string Description => "SPECIAL:SEGOL:INFLECTOR_DESCRIPTION";
		}

		private class PatachInflector : DiacriticsInflector
		{
			public PatachInflector(HebrewLanguageModel hebrewLanguageModel) : base(hebrewLanguageModel)
			{
			}

			protected override string DiacriticChar => "\u05B7";

			public override string Name => "SPECIAL:PATACH";

			public override string Description => "SPECIAL:PATACH:INFLECTOR_DESCRIPTION";
		}

		private class KamatzInflector : DiacriticsInflector
		{
			public KamatzInflector(HebrewLanguageModel hebrewLanguageModel) : base(hebrewLanguageModel)
			{
			}

			protected override string DiacriticChar => "\u05B8";

			public override string Name => "SPECIAL:KAMATZ";

			public override string Description => "SPECIAL:KAMATZ:INFLECTOR_DESCRIPTION";
		}

		private class SinDotInflector : DiacriticsInflector
		{
			/// <summary>
			/// This is the letter-plus-mark element that replaces a final bare letter, or the same
			/// letter carrying the other dot.
			/// </summary>
			private string CombinedDiacriticChar = "שׂ";

			public SinDotInflector(HebrewLanguageModel hebrewLanguageModel) : base(hebrewLanguageModel)
			{
			}

			protected override string DiacriticChar => "\u05C2";

			public override string Name => "SPECIAL:SINDOT";

			public override string Description => "SPECIAL:SINDOT:INFLECTOR_DESCRIPTION";

			/// <summary>
			/// Unlike the base, this method never appends. It rewrites the last element, or returns
			/// null when no rule matches.
			/// </summary>
			public override IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
			{
				var lastChar = "";
				var unicodeChars = wordToken.Text.GetUnicodeChars().ToList();
				if (!unicodeChars.Any())
				{
					return null;
				}

				var finalWordChar = unicodeChars[unicodeChars.Count - 1];
				if (!char.IsLetter(finalWordChar, 0) && !_languageModel.DiacriticChars.Contains(finalWordChar))
				{
					return null;
				}

				// When the word ends in the other dot on its own, that mark is swapped for this
				// one.
				if (finalWordChar == "\u05C1") // ׁ
				{
					lastChar = DiacriticChar;
				}
				else if (finalWordChar == "ש" || finalWordChar == "\u05E9\u05C1" /*שׁ*/)
				{
					// A final bare letter, or the letter carrying the other dot, is replaced by
					// the combined element.
					lastChar = CombinedDiacriticChar;
				}

				if (!string.IsNullOrEmpty(lastChar))
				{
					unicodeChars[unicodeChars.Count - 1] = lastChar;
					var retval = _languageModel.GetWordToken(wordToken, noInPlace);
					retval.Text = string.Concat(unicodeChars);
					return retval;
				}

				// Null also covers a word whose last element is already the combined element this
				// inflector produces.
				return null;
			}
		}

		private class ShinDotInflector : DiacriticsInflector
		{
			public ShinDotInflector(HebrewLanguageModel hebrewLanguageModel) : base(hebrewLanguageModel)
			{
			}

			protected override string DiacriticChar => "\u05C1";

			/// <summary>
			/// This is the letter-plus-mark element that replaces a final bare letter, or the same
			/// letter carrying the sin dot.
			/// </summary>
			private string CombinedDiacriticChar => "שׁ";

			public override string Name => "SPECIAL:SHINDOT";

			public override string Description => "SPECIAL:SHINDOT:INFLECTOR_DESCRIPTION";

			/// <summary>
			/// This mirrors SinDotInflector.TryInflect with the two dots swapped: a final lone
			/// U+05C2 becomes U+05C1, and a final letter or sin-dotted letter becomes
			/// CombinedDiacriticChar.
			/// </summary>
			public override IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
			{
				var lastChar = "";
				var unicodeChars = wordToken.Text.GetUnicodeChars().ToList();
				if (!unicodeChars.Any())
				{
					return null;
				}

				var finalWordChar = unicodeChars[unicodeChars.Count - 1];
				if (!char.IsLetter(finalWordChar, 0) && !_languageModel.DiacriticChars.Contains(finalWordChar))
				{
					return null;
				}

				if (finalWordChar == "\u05C2") // ׂ
				{
					lastChar = DiacriticChar;
				}
				else if (finalWordChar == "ש" || finalWordChar == "\u05E9\u05C2" /*שׂ*/)
				{
					lastChar = CombinedDiacriticChar;
				}

				if (!string.IsNullOrEmpty(lastChar))
				{
					unicodeChars[unicodeChars.Count - 1] = lastChar;
					var retval = _languageModel.GetWordToken(wordToken, noInPlace);
					retval.Text = string.Concat(unicodeChars);
					return retval;
				}

				return null;
			}
		}

		private class DageshInflector : DiacriticsInflector
		{
			public DageshInflector(HebrewLanguageModel hebrewLanguageModel) : base(hebrewLanguageModel)
			{
			}

			protected override string DiacriticChar => "\u05BC";

			public override string Name => "SPECIAL:DAGESH";

			public override string Description => "SPECIAL:DAGESH:INFLECTOR_DESCRIPTION";
		}

		private class ShurukInflector : DiacriticsInflector
		{
			public ShurukInflector(HebrewLanguageModel hebrewLanguageModel) : base(hebrewLanguageModel)
			{
			}

			/// <summary>
			/// This is two code points: the letter U+05D5 followed by the mark U+05BC. It appears
			/// in DiacriticChars, so a word ending in it passes the base check.
			/// </summary>
			protected override string DiacriticChar => "\u05D5\u05BC";

			public override string Name => "SPECIAL:SHURUK";

			public override string Description => "SPECIAL:SHURUK:INFLECTOR_DESCRIPTION";

			/// <summary>
			/// Once the emptiness and letter checks pass, this always returns a token, either by
			/// replacing a final U+05D5 or by appending.
			/// </summary>
			public override IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
			{
				var unicodeChars = wordToken.Text.GetUnicodeChars().ToList();
				if (!unicodeChars.Any())
				{
					return null;
				}

				var finalWordChar = unicodeChars[unicodeChars.Count - 1];
				if (!char.IsLetter(finalWordChar, 0) && !_languageModel.DiacriticChars.Contains(finalWordChar))
				{
					return null;
				}

				if (finalWordChar == "\u05D5" /*ו*/)
				{
					// A final U+05D5 is replaced by the two-code-point element rather than
					// followed by it, so the letter is not doubled.
					unicodeChars[unicodeChars.Count - 1] = DiacriticChar;
				}
				else
				{
					// Any other final letter or mark gets the full letter-plus-mark string
					// appended after it.
					unicodeChars.Add(DiacriticChar);
				}

				var retval = _languageModel.GetWordToken(wordToken, noInPlace);
				retval.Text = string.Concat(unicodeChars);
				return retval;
			}
		}

		private class KubutzInflector : DiacriticsInflector
		{
			public KubutzInflector(HebrewLanguageModel hebrewLanguageModel) : base(hebrewLanguageModel)
			{
			}

			protected override string DiacriticChar => "\u05BB";

			public override string Name => "SPECIAL:KUBUTZ";

			public override string Description => "SPECIAL:KUBUTZ:INFLECTOR_DESCRIPTION";
		}

		/// <summary>
		/// Provides the shared TryInflect logic; subclasses supply the mark through DiacriticChar
		/// and can override TryInflect.
		/// </summary>
		private class DiacriticsInflector : IInflector
		{
			protected readonly HebrewLanguageModel _languageModel;
			/// <summary>
			/// This set starts empty and nothing in this class adds to it.
			/// </summary>
			public HashSet<string> PosClassNames { get; } = new HashSet<string>();

			public DiacriticsInflector(HebrewLanguageModel hebrewLanguageModel)
			{
				_languageModel = hebrewLanguageModel;
			}

			/// <summary>
			/// With this default empty value, the base TryInflect returns a token whose text
			/// matches the input.
			/// </summary>
			protected virtual string DiacriticChar => "";

			public ILanguageModel LanguageModel => _languageModel;

			public virtual string Name => "";

			public virtual string Description => "";

			public virtual IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
			{
				// Elements are strings, so they can be compared with the two-code-point entries in
				// DiacriticChars.
				var unicodeChars = wordToken.Text.GetUnicodeChars().ToList();
				if (!unicodeChars.Any())
				{
					return null;
				}

				var finalWordChar = unicodeChars[unicodeChars.Count - 1];
				// char.IsLetter looks only at the element's first UTF-16 char. Hebrew points are
				// combining marks and not letters, so a word ending in a mark passes only when
				// that mark is listed in DiacriticChars.
				if (!char.IsLetter(finalWordChar, 0) && !_languageModel.DiacriticChars.Contains(finalWordChar))
				{
					return null;
				}

				// append - diacritics are after consonants
				unicodeChars.Add(DiacriticChar);
				// The text is assigned after the token is fetched, so the returned token carries
				// the edited text; for example, elements [x, y] become x, y, DiacriticChar joined
				// together.
				var retval = _languageModel.GetWordToken(wordToken, noInPlace);
				retval.Text = string.Concat(unicodeChars);
				return retval;
			}
		}

		#endregion
	}
}
