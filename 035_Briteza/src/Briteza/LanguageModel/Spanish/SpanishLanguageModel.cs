/*
 * Supplies the Spanish rules for the shared language model. Init opens the es_US lexicon, tagger
 * database and inflector strings, and passes them to the base Init together with a pronoun
 * contraction model and a Spanish tokenizer. TagMap and PosTaggerPosClassNameMap turn tagger tags
 * into short subclass codes such as JFS or VIP3S and into class names, and the special inflectors
 * and predictors are built on those codes. GetGrammarProcessors chains processors that each look
 * at a sentence, mostly near its start or end, and return a map from an existing token to its
 * replacement tokens, or null when nothing changes. LoadSpecialInflectorGroups registers gender,
 * number, verb and word-map inflectors. GetPredictedInflectors hands the preceding context to one
 * of two predictor models, which combine tag rules with a small subject and verb parse from
 * TreeParser.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using SQLite.Net;
using SQLite.Net.Interop;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.Spanish
{
	/// <summary>
	/// Adds Spanish grammar processors, inflectors and inflection prediction on top of
	/// Core.Impl.LanguageModel; the static word lists and maps are filled once in the static
	/// constructor and shared by every instance.
	/// </summary>
	public class SpanishLanguageModel : Core.Impl.LanguageModel
	{
		/// <summary>
		/// Declares null-subject support; GetNullSubjectInflector further down supplies the verb
		/// inflector and the check that goes with it.
		/// </summary>
		public override bool SupportsNullSubjectInflection { get { return true; } }
		/// <summary>
		/// Created in Init and used by the join branch of the direct object pronoun processor, so
		/// that processor depends on Init having completed.
		/// </summary>
		private PronounContractionModel _pronounContractionModel;
		/// <summary>
		/// Created lazily by GetPredictedInflectors and replaced whenever the requested model key
		/// selects the other predictor class; null until the first prediction.
		/// </summary>
		private SpanishInflectionPredictor _spanishInflectionPredictor;
		//
		//
		protected SpanishLanguageModel() { }
		//
		public SpanishLanguageModel(string rootPath,
			IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform,
			ISqliteUnicode sqliteUnicode,
			DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory,
			string name = "es_US"
		)
		{
			// name can be different than the supported language tag
			const string lexiconLanguage = "es_US";
			// All resource languages are fixed to es_US, so a model built with another name still
			// loads the es_US lexicon, inflector strings and tagger; name itself goes into the
			// culture, into the key under which the inflector strings are stored, and into the
			// base Init call.
			const string inflectorStringsLanguage = "es_US";
			const string posTaggerLanguage = "es_US";
			const string inflectionPredictorLanguage = "es_US";
			//
			Init(rootPath, name, lexiconLanguage, inflectorStringsLanguage, posTaggerLanguage, inflectionPredictorLanguage,
				wordPredictor, sqlitePlatform, sqliteUnicode, deepInflectionPredictorModelFactory);
		}
		//
		// LanguageModel Interface
		//
		//
		protected override string LanguageTagName => "Spanish";
		/// <summary>
		/// Maps each tag produced by the tagger to the short subclass code used by this model's
		/// inflectors, for example AQ0FS0 to JFS. Verb tags that differ only in their second letter
		/// share one code, so VAIP1S0, VMIP1S0 and VSIP1S0 all give VIP1S. Adjective tags without
		/// an M or F gender letter collapse to plain ADJ, and determiner tags without one collapse
		/// to DET. These values are the codes that the special inflectors and
		/// CreateVerbMappedInflectors combine, so renaming a value here means renaming it there
		/// too.
		/// </summary>
		protected override IReadOnlyDictionary<string, string> TagMap { get; } = new Dictionary<string, string>
		{
			{"AO0FP0", "JFP"},
			{"AO0FS0", "JFS"},
			{"AO0MP0", "JMP"},
			{"AO0MS0", "JMS"},
			{"AQ0000", "ADJ"},
			{"AQ0CN0", "ADJ"},
			{"AQ0CP0", "ADJ"},
			{"AQ0CS0", "ADJ"},
			{"AQ0FP0", "JFP"},
			{"AQ0FPP", "JFP"},
			{"AQ0FS0", "JFS"},
			{"AQ0FSP", "JFS"},
			{"AQ0MP0", "JMP"},
			{"AQ0MPP", "JMP"},
			{"AQ0MS0", "JMS"},
			{"AQ0MSP", "JMS"},
			{"AQACS0", "ADJ"},
			{"AQAFP0", "JFP"},
			{"AQAFS0", "JFS"},
			{"AQAMP0", "JMP"},
			{"AQAMS0", "JMS"},
			{"AQDFP0", "JFP"},
			{"AQDFS0", "JFS"},
			{"AQDMP0", "JMP"},
			{"AQDMS0", "JMS"},
			{"AQSFP0", "JFP"},
			{"AQSFS0", "JFS"},
			{"AQSMP0", "JMP"},
			{"AQSMS0", "JMS"},
			{"AQXCP0", "ADJ"},
			{"AQXCS0", "ADJ"},
			{"AQXFP0", "JFP"},
			{"AQXFS0", "JFS"},
			{"AQXMP0", "JMP"},
			{"AQXMS0", "JMS"},
			{"CC", "CONJ"},
			{"CS", "CONJ"},
			{"DA0FP0", "DFP"},
			{"DA0FS0", "DFS"},
			{"DA0MP0", "DMP"},
			{"DA0MS0", "DMS"},
			{"DA0NS0", "DET"},
			{"DD0CP0", "DET"},
			{"DD0CS0", "DET"},
			{"DD0FP0", "DFP"},
			{"DD0FS0", "DFS"},
			{"DD0MP0", "DMP"},
			{"DD0MS0", "DMS"},
			{"DE0CN0", "DET"},
			{"DE0FP0", "DFP"},
			{"DE0FS0", "DFS"},
			{"DE0MP0", "DMP"},
			{"DE0MS0", "DMS"},
			{"DI0CP0", "DET"},
			{"DI0CS0", "DET"},
			{"DI0FP0", "DFP"},
			{"DI0FS0", "DFS"},
			{"DI0MP0", "DMP"},
			{"DI0MS0", "DMS"},
			{"DP1CPS", "DET"},
			{"DP1CSS", "DET"},
			{"DP1FPP", "DFP"},
			{"DP1FSP", "DFS"},
			{"DP1MPP", "DMP"},
			{"DP1MSP", "DMS"},
			{"DP2CPS", "DET"},
			{"DP2CSS", "DET"},
			{"DP2FPP", "DFP"},
			{"DP2FSP", "DFS"},
			{"DP2MPP", "DMP"},
			{"DP2MSP", "DMS"},
			{"DP3CP0", "DET"},
			{"DP3CS0", "DET"},
			{"DT0CN0", "DET"},
			{"DT0CP0", "DET"},
			{"DT0CS0", "DET"},
			{"DT0FP0", "DFP"},
			{"DT0FS0", "DFS"},
			{"DT0MP0", "DMP"},
			{"DT0MS0", "DMS"},
			{"NC00000", "NOUN"},
			{"NCCN000", "NOUN"},
			{"NCCP000", "NOUN"},
			{"NCCP00A", "NOUN"},
			{"NCCS000", "NOUN"},
			{"NCCS00A", "NOUN"},
			{"NCFN000", "NOUN"},
			{"NCFP000", "NFP"},
			{"NCFP00A", "NFP"},
			{"NCFP00D", "NFP"},
			{"NCFP00X", "NFP"},
			{"NCFS000", "NFS"},
			{"NCFS00A", "NFS"},
			{"NCFS00D", "NFS"},
			{"NCFS00X", "NFS"},
			{"NCMN000", "NOUN"},
			{"NCMP000", "NMP"},
			{"NCMP00A", "NMP"},
			{"NCMP00D", "NMP"},
			{"NCMP00X", "NMP"},
			{"NCMS000", "NMS"},
			{"NCMS00A", "NMS"},
			{"NCMS00D", "NMS"},
			{"NCMS00X", "NMS"},
			{"NP00000", "NOUN"},
			{"RG", "ADV"},
			{"RN", "ADV"},
			{"SPS00", "PREP"},
			{"VAG0000", "VG"},
			{"VAIC1P0", "VIC1P"},
			{"VAIC1S0", "VIC1S"},
			{"VAIC2P0", "VIC2P"},
			{"VAIC2S0", "VIC2S"},
			{"VAIC3P0", "VIC3P"},
			{"VAIF1P0", "VIF1P"},
			{"VAIF1S0", "VIF1S"},
			{"VAIF2P0", "VIF2P"},
			{"VAIF2S0", "VIF2S"},
			{"VAIF3P0", "VIF3P"},
			{"VAIF3S0", "VIF3S"},
			{"VAII1P0", "VII1P"},
			{"VAII1S0", "VII1S"},
			{"VAII2P0", "VII2P"},
			{"VAII2S0", "VII2S"},
			{"VAII3P0", "VII3P"},
			{"VAIP1P0", "VIP1P"},
			{"VAIP1S0", "VIP1S"},
			{"VAIP2P0", "VIP2P"},
			{"VAIP2S0", "VIP2S"},
			{"VAIP3P0", "VIP3P"},
			{"VAIP3S0", "VIP3S"},
			{"VAIS1P0", "VIS1P"},
			{"VAIS1S0", "VIS1S"},
			{"VAIS2P0", "VIS2P"},
			{"VAIS2S0", "VIS2S"},
			{"VAIS3P0", "VIS3P"},
			{"VAIS3S0", "VIS3S"},
			{"VAM02P0", "VMM2P"},
			{"VAM02S0", "VMM2S"},
			{"VAM03P0", "VMM3P"},
			{"VAM03S0", "VMM3S"},
			{"VAN0000", "VR"},
			{"VAP00PM", "VPMP"},
			{"VAP00SF", "VPFS"},
			{"VAP00SM", "VPMS"},
			{"VASI1P0", "VSI1P"},
			{"VASI1S0", "VSI1S"},
			{"VASI2P0", "VSI2P"},
			{"VASI2S0", "VSI2S"},
			{"VASI3P0", "VSI3P"},
			{"VASP1P0", "VSP1P"},
			{"VASP1S0", "VSP1S"},
			{"VASP2P0", "VSP2P"},
			{"VASP2S0", "VSP2S"},
			{"VASP3P0", "VSP3P"},
			{"VMG0000", "VG"},
			{"VMIC1P0", "VIC1P"},
			{"VMIC1S0", "VIC1S"},
			{"VMIC2P0", "VIC2P"},
			{"VMIC2S0", "VIC2S"},
			{"VMIC3P0", "VIC3P"},
			{"VMIC3S0", "VIC3S"},
			{"VMIF1P0", "VIF1P"},
			{"VMIF1S0", "VIF1S"},
			{"VMIF2P0", "VIF2P"},
			{"VMIF2S0", "VIF2S"},
			{"VMIF3P0", "VIF3P"},
			{"VMIF3S0", "VIF3S"},
			{"VMII1P0", "VII1P"},
			{"VMII1S0", "VII1S"},
			{"VMII2P0", "VII2P"},
			{"VMII2S0", "VII2S"},
			{"VMII3P0", "VII3P"},
			{"VMII3S0", "VII3S"},
			{"VMIP1P0", "VIP1P"},
			{"VMIP1S0", "VIP1S"},
			{"VMIP2P0", "VIP2P"},
			{"VMIP2S0", "VIP2S"},
			{"VMIP3P0", "VIP3P"},
			{"VMIP3S0", "VIP3S"},
			{"VMIS1P0", "VIS1P"},
			{"VMIS1S0", "VIS1S"},
			{"VMIS2P0", "VIS2P"},
			{"VMIS2S0", "VIS2S"},
			{"VMIS3P0", "VIS3P"},
			{"VMIS3S0", "VIS3S"},
			{"VMM01P0", "VMM1P"},
			{"VMM02P0", "VMM2P"},
			{"VMM02S0", "VMM2S"},
			{"VMM03P0", "VMM3P"},
			{"VMM03S0", "VMM3S"},
			{"VMN0000", "VR"},
			{"VMP00PF", "VPFP"},
			{"VMP00PM", "VPMP"},
			{"VMP00SF", "VPFS"},
			{"VMP00SM", "VPMS"},
			{"VMSI1P0", "VSI1P"},
			{"VMSI1S0", "VSI1S"},
			{"VMSI2P0", "VSI2P"},
			{"VMSI2S0", "VSI2S"},
			{"VMSI3P0", "VSI3P"},
			{"VMSI3S0", "VSI3S"},
			{"VMSP1P0", "VSP1P"},
			{"VMSP1S0", "VSP1S"},
			{"VMSP2P0", "VSP2P"},
			{"VMSP2S0", "VSP2S"},
			{"VMSP3P0", "VSP3P"},
			{"VMSP3S0", "VSP3S"},
			{"VSG0000", "VG"},
			{"VSIC1P0", "VIC1P"},
			{"VSIC1S0", "VIC1S"},
			{"VSIC2S0", "VIC2S"},
			{"VSIC3P0", "VIC3P"},
			{"VSIF1P0", "VIF1P"},
			{"VSIF1S0", "VIF1S"},
			{"VSIF2P0", "VIF2P"},
			{"VSIF2S0", "VIF2S"},
			{"VSIF3P0", "VIF3P"},
			{"VSIF3S0", "VIF3S"},
			{"VSII1P0", "VII1P"},
			{"VSII1S0", "VII1S"},
			{"VSII2S0", "VII2S"},
			{"VSII3P0", "VII3P"},
			{"VSIP1P0", "VIP1P"},
			{"VSIP1S0", "VIP1S"},
			{"VSIP2P0", "VIP2P"},
			{"VSIP2S0", "VIP2S"},
			{"VSIP3P0", "VIP3P"},
			{"VSIP3S0", "VIP3S"},
			{"VSIS1P0", "VIS1P"},
			{"VSIS1S0", "VIS1S"},
			{"VSIS2P0", "VIS2P"},
			{"VSIS2S0", "VIS2S"},
			{"VSIS3P0", "VIS3P"},
			{"VSIS3S0", "VIS3S"},
			{"VSM02P0", "VMM2P"},
			{"VSM02S0", "VMM2S"},
			{"VSM03P0", "VMM3P"},
			{"VSM03S0", "VMM3S"},
			{"VSN0000", "VR"},
			{"VSP00SM", "VPMS"},
			{"VSSI1P0", "VSI1P"},
			{"VSSI1S0", "VSI1S"},
			{"VSSI2P0", "VSI2P"},
			{"VSSI2S0", "VSI2S"},
			{"VSSI3P0", "VSI3P"},
			{"VSSP1P0", "VSP1P"},
			{"VSSP1S0", "VSP1S"},
			{"VSSP2P0", "VSP2P"},
			{"VSSP2S0", "VSP2S"},
			{"VSSP3P0", "VSP3P"}
		};
		/// <summary>
		/// Masculine singular noun subclass; AlternativeFormsGrammarProcessor reads a lexeme's form
		/// at this subclass to check that the last word is written exactly in that form.
		/// </summary>
		private static readonly IPosSubclass NmsPosSubclass = new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("NOUN", "NMS");
		/// <summary>
		/// Only these four class names are handed to the base class for symbol search.
		/// </summary>
		protected override IReadOnlyList<string> SymbolSearchPosCategoryNames { get; } = new List<string> { "ADJ", "ADV", "NOUN", "VERB" };
		//
		protected override IReadOnlyDictionary<string, string> PosTaggerPosClassNameMap { get; } = new Dictionary<string, string>
		{
			{"AO0FP0", "ADJECTIVE"},
			{"AO0FS0", "ADJECTIVE"},
			{"AO0MP0", "ADJECTIVE"},
			{"AO0MS0", "ADJECTIVE"},
			{"AQ0000", "ADJECTIVE"},
			{"AQ0CN0", "ADJECTIVE"},
			{"AQ0CP0", "ADJECTIVE"},
			{"AQ0CS0", "ADJECTIVE"},
			{"AQ0FP0", "ADJECTIVE"},
			{"AQ0FPP", "ADJECTIVE"},
			{"AQ0FS0", "ADJECTIVE"},
			{"AQ0FSP", "ADJECTIVE"},
			{"AQ0MP0", "ADJECTIVE"},
			{"AQ0MPP", "ADJECTIVE"},
			{"AQ0MS0", "ADJECTIVE"},
			{"AQ0MSP", "ADJECTIVE"},
			{"AQACS0", "ADJECTIVE"},
			{"AQAFP0", "ADJECTIVE"},
			{"AQAFS0", "ADJECTIVE"},
			{"AQAMP0", "ADJECTIVE"},
			{"AQAMS0", "ADJECTIVE"},
			{"AQDFP0", "ADJECTIVE"},
			{"AQDFS0", "ADJECTIVE"},
			{"AQDMP0", "ADJECTIVE"},
			{"AQDMS0", "ADJECTIVE"},
			{"AQSFP0", "ADJECTIVE"},
			{"AQSFS0", "ADJECTIVE"},
			{"AQSMP0", "ADJECTIVE"},
			{"AQSMS0", "ADJECTIVE"},
			{"AQXCP0", "ADJECTIVE"},
			{"AQXCS0", "ADJECTIVE"},
			{"AQXFP0", "ADJECTIVE"},
			{"AQXFS0", "ADJECTIVE"},
			{"AQXMP0", "ADJECTIVE"},
			{"AQXMS0", "ADJECTIVE"},
			{"CC", "CONJUNCTION"},
			{"CS", "CONJUNCTION"},
			{"DA0FP0", "DETERMINER"},
			{"DA0FS0", "DETERMINER"},
			{"DA0MP0", "DETERMINER"},
			{"DA0MS0", "DETERMINER"},
			{"DA0NS0", "DETERMINER"},
			{"DD0CP0", "DETERMINER"},
			{"DD0CS0", "DETERMINER"},
			{"DD0FP0", "DETERMINER"},
			{"DD0FS0", "DETERMINER"},
			{"DD0MP0", "DETERMINER"},
			{"DD0MS0", "DETERMINER"},
			{"DE0CN0", "DETERMINER"},
			{"DE0FP0", "DETERMINER"},
			{"DE0FS0", "DETERMINER"},
			{"DE0MP0", "DETERMINER"},
			{"DE0MS0", "DETERMINER"},
			{"DI0CP0", "DETERMINER"},
			{"DI0CS0", "DETERMINER"},
			{"DI0FP0", "DETERMINER"},
			{"DI0FS0", "DETERMINER"},
			{"DI0MP0", "DETERMINER"},
			{"DI0MS0", "DETERMINER"},
			{"DP1CPS", "DETERMINER"},
			{"DP1CSS", "DETERMINER"},
			{"DP1FPP", "DETERMINER"},
			{"DP1FSP", "DETERMINER"},
			{"DP1MPP", "DETERMINER"},
			{"DP1MSP", "DETERMINER"},
			{"DP2CPS", "DETERMINER"},
			{"DP2CSS", "DETERMINER"},
			{"DP2FPP", "DETERMINER"},
			{"DP2FSP", "DETERMINER"},
			{"DP2MPP", "DETERMINER"},
			{"DP2MSP", "DETERMINER"},
			{"DP3CP0", "DETERMINER"},
			{"DP3CS0", "DETERMINER"},
			{"DT0CN0", "DETERMINER"},
			{"DT0CP0", "DETERMINER"},
			{"DT0CS0", "DETERMINER"},
			{"DT0FP0", "DETERMINER"},
			{"DT0FS0", "DETERMINER"},
			{"DT0MP0", "DETERMINER"},
			{"DT0MS0", "DETERMINER"},
			{"NC00000", "NOUN"},
			{"NCCN000", "NOUN"},
			{"NCCP000", "NOUN"},
			{"NCCP00A", "NOUN"},
			{"NCCS000", "NOUN"},
			{"NCCS00A", "NOUN"},
			{"NCFN000", "NOUN"},
			{"NCFP000", "NOUN"},
			{"NCFP00A", "NOUN"},
			{"NCFP00D", "NOUN"},
			{"NCFP00X", "NOUN"},
			{"NCFS000", "NOUN"},
			{"NCFS00A", "NOUN"},
			{"NCFS00D", "NOUN"},
			{"NCFS00X", "NOUN"},
			{"NCMN000", "NOUN"},
			{"NCMP000", "NOUN"},
			{"NCMP00A", "NOUN"},
			{"NCMP00D", "NOUN"},
			{"NCMP00X", "NOUN"},
			{"NCMS000", "NOUN"},
			{"NCMS00A", "NOUN"},
			{"NCMS00D", "NOUN"},
			{"NCMS00X", "NOUN"},
			{"NP00000", "NOUN"},
			{"RG", "ADVERB"},
			{"RN", "ADVERB"},
			{"SPS00", "PREPOSITION"},
			{"VAG0000", "VERB"},
			{"VAIC1P0", "VERB"},
			{"VAIC1S0", "VERB"},
			{"VAIC2P0", "VERB"},
			{"VAIC2S0", "VERB"},
			{"VAIC3P0", "VERB"},
			{"VAIF1P0", "VERB"},
			{"VAIF1S0", "VERB"},
			{"VAIF2P0", "VERB"},
			{"VAIF2S0", "VERB"},
			{"VAIF3P0", "VERB"},
			{"VAIF3S0", "VERB"},
			{"VAII1P0", "VERB"},
			{"VAII1S0", "VERB"},
			{"VAII2P0", "VERB"},
			{"VAII2S0", "VERB"},
			{"VAII3P0", "VERB"},
			{"VAIP1P0", "VERB"},
			{"VAIP1S0", "VERB"},
			{"VAIP2P0", "VERB"},
			{"VAIP2S0", "VERB"},
			{"VAIP3P0", "VERB"},
			{"VAIP3S0", "VERB"},
			{"VAIS1P0", "VERB"},
			{"VAIS1S0", "VERB"},
			{"VAIS2P0", "VERB"},
			{"VAIS2S0", "VERB"},
			{"VAIS3P0", "VERB"},
			{"VAIS3S0", "VERB"},
			{"VAM02P0", "VERB"},
			{"VAM02S0", "VERB"},
			{"VAM03P0", "VERB"},
			{"VAM03S0", "VERB"},
			{"VAN0000", "VERB"},
			{"VAP00PM", "VERB"},
			{"VAP00SF", "VERB"},
			{"VAP00SM", "VERB"},
			{"VASI1P0", "VERB"},
			{"VASI1S0", "VERB"},
			{"VASI2P0", "VERB"},
			{"VASI2S0", "VERB"},
			{"VASI3P0", "VERB"},
			{"VASP1P0", "VERB"},
			{"VASP1S0", "VERB"},
			{"VASP2P0", "VERB"},
			{"VASP2S0", "VERB"},
			{"VASP3P0", "VERB"},
			{"VMG0000", "VERB"},
			{"VMIC1P0", "VERB"},
			{"VMIC1S0", "VERB"},
			{"VMIC2P0", "VERB"},
			{"VMIC2S0", "VERB"},
			{"VMIC3P0", "VERB"},
			{"VMIC3S0", "VERB"},
			{"VMIF1P0", "VERB"},
			{"VMIF1S0", "VERB"},
			{"VMIF2P0", "VERB"},
			{"VMIF2S0", "VERB"},
			{"VMIF3P0", "VERB"},
			{"VMIF3S0", "VERB"},
			{"VMII1P0", "VERB"},
			{"VMII1S0", "VERB"},
			{"VMII2P0", "VERB"},
			{"VMII2S0", "VERB"},
			{"VMII3P0", "VERB"},
			{"VMII3S0", "VERB"},
			{"VMIP1P0", "VERB"},
			{"VMIP1S0", "VERB"},
			{"VMIP2P0", "VERB"},
			{"VMIP2S0", "VERB"},
			{"VMIP3P0", "VERB"},
			{"VMIP3S0", "VERB"},
			{"VMIS1P0", "VERB"},
			{"VMIS1S0", "VERB"},
			{"VMIS2P0", "VERB"},
			{"VMIS2S0", "VERB"},
			{"VMIS3P0", "VERB"},
			{"VMIS3S0", "VERB"},
			{"VMM01P0", "VERB"},
			{"VMM02P0", "VERB"},
			{"VMM02S0", "VERB"},
			{"VMM03P0", "VERB"},
			{"VMM03S0", "VERB"},
			{"VMN0000", "VERB"},
			{"VMP00PF", "VERB"},
			{"VMP00PM", "VERB"},
			{"VMP00SF", "VERB"},
			{"VMP00SM", "VERB"},
			{"VMSI1P0", "VERB"},
			{"VMSI1S0", "VERB"},
			{"VMSI2P0", "VERB"},
			{"VMSI2S0", "VERB"},
			{"VMSI3P0", "VERB"},
			{"VMSI3S0", "VERB"},
			{"VMSP1P0", "VERB"},
			{"VMSP1S0", "VERB"},
			{"VMSP2P0", "VERB"},
			{"VMSP2S0", "VERB"},
			{"VMSP3P0", "VERB"},
			{"VMSP3S0", "VERB"},
			{"VSG0000", "VERB"},
			{"VSIC1P0", "VERB"},
			{"VSIC1S0", "VERB"},
			{"VSIC2S0", "VERB"},
			{"VSIC3P0", "VERB"},
			{"VSIF1P0", "VERB"},
			{"VSIF1S0", "VERB"},
			{"VSIF2P0", "VERB"},
			{"VSIF2S0", "VERB"},
			{"VSIF3P0", "VERB"},
			{"VSIF3S0", "VERB"},
			{"VSII1P0", "VERB"},
			{"VSII1S0", "VERB"},
			{"VSII2S0", "VERB"},
			{"VSII3P0", "VERB"},
			{"VSIP1P0", "VERB"},
			{"VSIP1S0", "VERB"},
			{"VSIP2P0", "VERB"},
			{"VSIP2S0", "VERB"},
			{"VSIP3P0", "VERB"},
			{"VSIP3S0", "VERB"},
			{"VSIS1P0", "VERB"},
			{"VSIS1S0", "VERB"},
			{"VSIS2P0", "VERB"},
			{"VSIS2S0", "VERB"},
			{"VSIS3P0", "VERB"},
			{"VSIS3S0", "VERB"},
			{"VSM02P0", "VERB"},
			{"VSM02S0", "VERB"},
			{"VSM03P0", "VERB"},
			{"VSM03S0", "VERB"},
			{"VSN0000", "VERB"},
			{"VSP00SM", "VERB"},
			{"VSSI1P0", "VERB"},
			{"VSSI1S0", "VERB"},
			{"VSSI2P0", "VERB"},
			{"VSSI2S0", "VERB"},
			{"VSSI3P0", "VERB"},
			{"VSSP1P0", "VERB"},
			{"VSSP1S0", "VERB"},
			{"VSSP2P0", "VERB"},
			{"VSSP2S0", "VERB"},
			{"VSSP3P0", "VERB"}
		};
		//
		private IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> AlternativeFormsGrammarProcessor(IReadOnlyList<WordToken> sentence)
		{
			// "un" alternative form
			if(sentence.Count < 2)
				return null;
			// Looks at the last two tokens. The second to last must be a full form listed in
			// AlternativeShortFormsMap, and the last must be a masculine singular noun. For bueno
			// followed by libro, with libro listed as a masculine singular noun, the pair becomes
			// buen libro and libro itself is untouched.
			var wordTokenOne = sentence[sentence.Count - 2];
			var normalizedWordOne = TokenNormalizer.Normalize(wordTokenOne.Text);
			string alternativeShortFormWord;
			// Any word outside the map, including an already shortened form like buen, ends
			// processing here.
			if(!AlternativeShortFormsMap.TryGetValue(normalizedWordOne, out alternativeShortFormWord))
				return null;
			//
			var wordTokenTwo = sentence[sentence.Count - 1];
			// A token without a NOUN lexeme gives null here, and the null-conditional indexer then
			// leaves normalizedTwoLemmaForm null instead of throwing.
			var lexemeNms = wordTokenTwo.GetLexeme("NOUN", true);
			var normalizedTwoLemmaForm = lexemeNms?[NmsPosSubclass];
			if(normalizedTwoLemmaForm == null)
				return null;
			// The noun must be written exactly in its masculine singular form, so a plural such as
			// libros, or a noun whose lexeme has no masculine singular form, stops the rewrite.
			if(!normalizedTwoLemmaForm.Equals(TokenNormalizer.Normalize(wordTokenTwo.Text)))
				return null;
			//
			alternativeShortFormWord = Tokenizer.MatchFirstCharUpper(alternativeShortFormWord, wordTokenOne.Text);
			// The replacement is built from the original token through the WordToken constructor,
			// with only Text set. MatchFirstCharUpper carries over the original capital, so Bueno
			// becomes Buen.
			var result = new Dictionary<WordToken, IReadOnlyList<WordToken>>
			{
				[wordTokenOne] = new List<WordToken>
				{
					new WordToken(wordTokenOne) { Text = alternativeShortFormWord }
				}
			};
			// word before might also need the short form, for example "hace muchos años" or "ha pintado tres veces lo mismo"
			if(sentence.Count > 2)
			{
				// The third token from the end is tested against the same map with no noun check,
				// so uno bueno libro yields replacements for both uno and bueno;
				// alternativeShortFormWord is reused and overwritten by this lookup.
				var wordTokenThird = sentence[sentence.Count - 3];
				var wordBeforeNormalized = TokenNormalizer.Normalize(wordTokenThird.Text);
				if(AlternativeShortFormsMap.TryGetValue(wordBeforeNormalized, out alternativeShortFormWord))
				{
					// Capitalisation here is matched against the third token's own text, not the
					// second's.
					alternativeShortFormWord = Tokenizer.MatchFirstCharUpper(alternativeShortFormWord, wordTokenThird.Text);
					result[wordTokenThird] = new List<WordToken>
					{
						new WordToken(wordTokenThird) { Text = alternativeShortFormWord }
					};
				}
			}
			//
			return result;
		}
		//
		private IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> DirectOjectPronounGrammarProcessor(IReadOnlyList<WordToken> sentence)
		{
			// Split is tried first on the last two tokens; join needs a third token and runs only
			// when split produced nothing, so one call never both splits and joins.
			if(sentence.Count < 2)
				return null;
			// split
			var splitResult = GetDirectOjectPronounSplitProcessorDict(sentence[sentence.Count - 2], sentence[sentence.Count - 1]);
			if(splitResult != null)
				return splitResult;
			if(sentence.Count < 3)
				return null;
			// join
			return GetDirectOjectPronounJoinProcessorDict(sentence[sentence.Count - 3], sentence[sentence.Count - 2], sentence[sentence.Count - 1]);
		}
		//
		private IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> GetDirectOjectPronounSplitProcessorDict(WordToken firstToken, WordToken secondToken)
		{
			// If first token is not a contraction, then nothing to do
			if(firstToken.SubordinateContractionTokens == null)
				return null;
			// SubordinateContractionTokens holds the two parts of a contracted token, and Item2 is
			// the attached pronoun. It is lowercased with the model culture before the lookup, so
			// only lo, la, los and las can be split here; contractions with me, te, le and the
			// like never are.
			var secondNormalized = CultureInfo.TextInfo.ToLower(firstToken.SubordinateContractionTokens.Item2.Text);
			if(!AmbiguousDirectObjectPronouns.Contains(secondNormalized))
				return null;
			// It is a direct object pronoun, check vs first word not splitting exceptions
			var normalizedSecondWord = CultureInfo.TextInfo.ToLower(secondToken.Text);
			// It is a direct pronoun split
			if(IsDirectObjectPronounSplittingWord(CultureInfo.TextInfo.ToLower(secondToken.Text)))
				return new Dictionary<WordToken, IReadOnlyList<WordToken>>
				{
					[firstToken] = new List<WordToken> { firstToken.SubordinateContractionTokens.Item1, firstToken.SubordinateContractionTokens.Item2 }
				};
			// Reached when the next word is not a splitting word; the contraction stays as typed.
			return null;
		}
		//
		private IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> GetDirectOjectPronounJoinProcessorDict(WordToken firstToken, WordToken secondToken,
			WordToken thirdToken)
		{
			// If third is not a word that splits a direct object pronoun then nothing to do
			if(IsDirectObjectPronounSplittingWord(CultureInfo.TextInfo.ToLower(thirdToken.Text)))
				return null; //  no changes
			// GetContraction's signature requires the usage and ending outputs, but they are not
			// read afterwards.
			ContractionUsage contractionUsage;
			bool usedSecondWordEnding;
			// Join mirrors split. It fires when the word after the pair is not a splitting word,
			// for example an adverb ending in mente, and asks the pronoun contraction model to
			// fuse the first two tokens; the model returns null when no contraction exists.
			var contractedText = _pronounContractionModel.GetContraction(firstToken.Text, secondToken.Text,
				out contractionUsage, out usedSecondWordEnding);
			// no contraction possible, leave as is
			if(contractedText == null)
				return null; // no changes
			//
			contractedText = Tokenizer.MatchFirstCharUpper(contractedText, firstToken.Text);
			// Contracted form
			var contractionTokens = new WordToken(contractedText,
				GetWordToken(firstToken, false),
				GetWordToken(secondToken, false),
				this, false);
			// The first token is replaced by the contracted token, which is built from
			// GetWordToken copies of both parts; the second token maps to an empty list, leaving
			// no replacement for it.
			return new Dictionary<WordToken, IReadOnlyList<WordToken>>
			{
				[firstToken] = new List<WordToken>(new[] { contractionTokens }),
				[secondToken] = new List<WordToken>()
			};
		}
		//
		private bool IsDirectObjectPronounSplittingWord(string normalizedWord)
		{
			// Ends with mente?
			if(normalizedWord.Length > 5 && normalizedWord.EndsWith("mente", StringComparison.Ordinal))
				return false; // No Split
			// Single non-word character?
			if(normalizedWord.Length == 1 && Tokenizer.IsInterwordPunctuation(normalizedWord))
				return false; // No Split
			// Is it an exception?
			if(NonMenteAdverbs.Contains(normalizedWord))
				return false; // No Split
			//
			if(Prepositions.Contains(normalizedWord))
				return false; // No Split
			//
			if(SubjectPronouns.Contains(normalizedWord))
				return false; // No Split
			//
			if(OtherNonSplittingWords.Contains(normalizedWord))
				return false; // No Split
			// Is it a gerund?
			if(Lexicon.IsMemberOfPosSubclass(normalizedWord, "VG", ""))
				return false; // No Split
			// The checks go from cheap string and set tests to the lexicon lookup for gerunds, and
			// a word that passes none of them counts as splitting. The mente test needs more than
			// five characters, so the bare word mente is not excluded by it, although IsAdverb
			// accepts it. Callers pass lowercased text.
			return true;
		}
		//
		//
		private IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> OandYGrammarProcessor(IReadOnlyList<WordToken> sentence)
		{
			// Needs at least a conjunction and a following word. The conjunction is the second to
			// last token and must be exactly one character long, which rules out longer tokens
			// before any rule lookup.
			if(sentence.Count < 2)
				return null;
			var secondLastWordToken = sentence[sentence.Count - 2];
			var secondLastWord = secondLastWordToken.Text;
			if(secondLastWord.Length != 1)
				return null;
			Tuple<Func<string, bool>, string> rule;
			// OandYRules is keyed separately by lower and upper case letters, so the replacement
			// keeps the case of the typed conjunction; for example Y before Hijo becomes E.
			if(!OandYRules.TryGetValue(secondLastWord, out rule))
				return null;
			// The following word is normalized (lowercased) because the sound prefixes are
			// lowercase. y followed by hijo matches the prefix hi and becomes e, while u followed
			// by casa matches no o prefix and reverts to o.
			var normalizedLastWord = TokenNormalizer.Normalize(sentence[sentence.Count - 1].Text);
			var ruleFunc = rule.Item1;
			var replaceString = rule.Item2;
			if(!ruleFunc(normalizedLastWord))
				return null;
			// The replacement token is built from the replacement string alone rather than from
			// the original token.
			return new Dictionary<WordToken, IReadOnlyList<WordToken>>
			{
				{
					secondLastWordToken,
					new List<WordToken>
					{
						new WordToken(replaceString, this)
					}
				}
			};
		}
		//
		//
		private static bool BeginsWithOSound(string normalizedWord)
		{
			// StartsWith is passed as a method group, so each prefix is tested with the
			// single-string overload; ho covers a word written with a leading h.
			return OSoundPrefixes.Any(normalizedWord.StartsWith);
		}
		private static bool BeginsWithYSound(string normalizedWord)
		{
			return YSoundPrefixes.Any(normalizedWord.StartsWith);
		}
		//
		//
		//
		//
		private IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> QuestionWordAccentGrammarProcessor(IReadOnlyList<WordToken> sentence)
		{
			// Adding an accent takes priority; removal is only attempted when the add step finds
			// nothing to change.
			return QuestionWordAddAccentGrammarProcessor(sentence) ?? QuestionWordRemoveAccentGrammarProcessor(sentence);
		}
		private IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> QuestionWordAddAccentGrammarProcessor(IReadOnlyList<WordToken> sentence)
		{
			// A question or exclamation is recognised in one of two ways. If the first token is an
			// opening ¿ or ¡, the candidate word sits at index 1. Otherwise a closing ? or ! as
			// the last token puts the candidate at index 0. The two ends are never compared with
			// each other.
			if(sentence.Count < 2)
				return null;
			var firstIndex = 0;
			bool hasQuestionSignal = false;
			if(sentence[0].Text.Equals("¿") || sentence[0].Text.Equals("¡"))
			{
				hasQuestionSignal = true;
				firstIndex = 1;
			}
			else
			{
				var lastWord = sentence.Last();
				if(lastWord.Text.Equals("?") || lastWord.Text.Equals("!"))
					hasQuestionSignal = true;
			}
			if(!hasQuestionSignal)
				return null;
			// locate the question word
			var wordToken = sentence[firstIndex];
			var normalizedWord = CultureInfo.TextInfo.ToLower(wordToken.Text);
			string replaceWord;
			// When the candidate is not an unaccented question word, one preposition is allowed in
			// front of it, so ¿ de donde ... becomes ¿ de dónde ...; any other word leaves the
			// sentence as is.
			if(!QuestionWordAccentMap.TryGetValue(normalizedWord, out replaceWord))
			{
				// Check if it is a preposition heading it
				if(!Prepositions.Contains(normalizedWord))
					return null;
				firstIndex += 1;
				// Guards the index after skipping the preposition, for a sentence that ends right
				// after it.
				if(firstIndex == sentence.Count)
					return null;
				wordToken = sentence[firstIndex];
				normalizedWord = CultureInfo.TextInfo.ToLower(wordToken.Text);
				if(!QuestionWordAccentMap.TryGetValue(normalizedWord, out replaceWord))
					return null;
			}
			// The new token is built from the plain text and then given the accented word with the
			// first letter's case copied, so Donde becomes Dónde.
			var newWordToken = new WordToken(wordToken.Text, this);
			newWordToken.Text = Tokenizer.MatchFirstCharUpper(replaceWord, wordToken.Text);
			// We have replacement
			var kvp = new Dictionary<WordToken, IReadOnlyList<WordToken>>
			{
				[wordToken] = new List<WordToken> { newWordToken }
			};
			return kvp;
		}
		//
		private IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> QuestionWordRemoveAccentGrammarProcessor(IReadOnlyList<WordToken> sentence)
		{
			// Removal needs no question mark. It looks only at the first token, or at the second
			// after a leading preposition, and maps an accented question word back to its plain
			// form.
			if(sentence.Count < 1)
				return null;
			// A sentence opened by ¿ or ¡ has that mark at index 0, which is neither in the
			// reverse map nor a preposition, so removal never applies to it.
			var wordToken = sentence[0];
			var wordTokenNormalized = CultureInfo.TextInfo.ToLower(wordToken.Text);
			// locate the accented question word
			string replaceWord;
			if(!QuestionWordAccentReverseMap.TryGetValue(wordTokenNormalized, out replaceWord))
			{
				if(!Prepositions.Contains(wordTokenNormalized))
					return null;
				if(sentence.Count < 2)
					return null;
				wordToken = sentence[1];
				wordTokenNormalized = CultureInfo.TextInfo.ToLower(wordToken.Text);
				if(!QuestionWordAccentReverseMap.TryGetValue(wordTokenNormalized, out replaceWord))
					return null;
			}
			//
			if(wordTokenNormalized.Equals(CultureInfo.TextInfo.ToLower(wordToken.KeyText)))
				return null;
			// The Accent is redundant remove it
			// We have replacement
			var newWordToken = new WordToken(Tokenizer.MatchFirstCharUpper(replaceWord, wordToken.Text), this);
			// Reached only after the token's lowercased KeyText was found to differ from its
			// accented text; when the two are equal the accent is kept and null is returned.
			var kvp = new Dictionary<WordToken, IReadOnlyList<WordToken>>
			{
				[wordToken] = new List<WordToken> { newWordToken }
			};
			return kvp;
		}
		//
		protected void Init(string rootPath, string name,
			string lexiconLanguage, string inflectorStringsLanguage, string posTaggerLanguage, string inflectionPredictorLanguage,
			IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform, ISqliteUnicode sqliteUnicode,
			DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory)
		{
			// The culture comes from the model name, not from the es_US resource language, and
			// drives lowercasing, lexicon collation, the tokenizer and the keyboard modifier.
			var cultureInfo = new CultureInfo(LanguageUtilities.ConformToDotNet(name));
			// The first delegate lowercases with the local culture. The second reports whether a
			// word is already lowercase, and reads the CultureInfo property each time it runs.
			var tokenNormalizer = new ConcreteTokenNormalizer(word => cultureInfo.TextInfo.ToLower(word),
				word => word.Equals(CultureInfo.TextInfo.ToLower(word)));
			// Lexicon.db3 under the es_US resource folder is opened read-only, and the callback
			// registers a Unicode no-case collation for the culture on the connection.
			var lexiconPath = LanguageUtilities.GetStaticLanguageResourcePath(rootPath, lexiconLanguage, "Lexicon.db3");
			var lexicon = new Core.Impl.Lexicon(sqlitePlatform, lexiconPath,
				db => sqliteUnicode.EnableUnicodeNoCaseCollation(db, (cultureInfo.Name)), SQLiteOpenFlags.ReadOnly);
			// Inflector strings are stored under the model name but read from the file named for
			// the es_US language, InflectorStrings-es_US.json.
			_inflectorStrings[name] = LoadInflectorStrings(LanguageUtilities.
				GetStaticLanguageResourcePath(rootPath, inflectorStringsLanguage, "InflectorStrings-" + inflectorStringsLanguage + ".json"));
			// Built before the contraction collection because both that collection and the direct
			// object pronoun processor use this same instance; it shares the normalizer and the
			// lexicon.
			_pronounContractionModel = new PronounContractionModel(tokenNormalizer, lexicon);
			// The pronoun model is listed ahead of the lexicon, which also serves as a contraction
			// model.
			var contractionModelCollection = new ContractionModelCollection(new IContractionModel[] { _pronounContractionModel, lexicon });
			var tokenizer = new SpanishTokenizer(cultureInfo);
			// The tagger database PosTagger.db3 is opened through the same SQLite platform as the
			// lexicon.
			var posTagger = new PosTagger(LanguageUtilities.GetStaticLanguageResourcePath(rootPath, posTaggerLanguage, "PosTagger.db3"), sqlitePlatform);
			// Modifier1Map, filled in the static constructor, pairs each vowel with its
			// acute-accented form for the keyboard modifier.
			var keyboardKeyModifier = new KeyboardKeyModifier(cultureInfo, Modifier1Map, null);
			// The base Init runs last, after every Spanish component exists and
			// _pronounContractionModel is set.
			Init(name, cultureInfo, keyboardKeyModifier, tokenNormalizer, lexicon, contractionModelCollection, tokenizer,
				posTagger, wordPredictor, deepInflectionPredictorModelFactory);
		}
		//
		protected override IEnumerable<KeyValuePair<string, IEnumerable<IInflector>>> LoadSpecialInflectorGroups()
		{
			// Collects every special inflector into the one SPECIAL group. Each MappedInflector
			// gets a name, a description key, pairs of source and target subclass codes, and
			// optionally pronoun inflectors that act on attached clitics; every one of them
			// receives the trailing false.
			var specialInflectors = new List<IInflector>();
			// Quantity
			var singularInflector = new MappedInflector(this, "SPECIAL:SNG", "SPECIAL:SNG:INFLECTOR_DESCRIPTION",
				new List<KeyValuePair<string, string>>
				{
					new KeyValuePair<string, string>("DMP", "DMS"),
					new KeyValuePair<string, string>("DFP", "DFS"),
					new KeyValuePair<string, string>("PMP", "PMS"),
					new KeyValuePair<string, string>("PFP", "PFS"),
					new KeyValuePair<string, string>("NMP", "NMS"),
					new KeyValuePair<string, string>("NFP", "NFS"),
					new KeyValuePair<string, string>("JMP", "JMS"),
					new KeyValuePair<string, string>("JFP", "JFS"),
					new KeyValuePair<string, string>("VPMP", "VPMS"),
					new KeyValuePair<string, string>("VPFP", "VPFS")
				},
				new[] { new ObjectPronounGenderInflector.Singular(this) }, false);
			// Singular pairs each plural code with its singular for determiners, pronouns, nouns,
			// adjectives and participles, for example NFP to NFS, while the Singular pronoun
			// inflector turns los into lo inside a contraction.
			specialInflectors.Add(singularInflector);
			var pluralInflector = new MappedInflector(this, "SPECIAL:PLU", "SPECIAL:PLU:INFLECTOR_DESCRIPTION",
				new List<KeyValuePair<string, string>>
				{
					new KeyValuePair<string, string>("DMS", "DMP"),
					new KeyValuePair<string, string>("DFS", "DFP"),
					new KeyValuePair<string, string>("PMS", "PMP"),
					new KeyValuePair<string, string>("PFS", "PFP"),
					new KeyValuePair<string, string>("NMS", "NMP"),
					new KeyValuePair<string, string>("NFS", "NFP"),
					new KeyValuePair<string, string>("JMS", "JMP"),
					new KeyValuePair<string, string>("JFS", "JFP"),
					new KeyValuePair<string, string>("VPMS", "VPMP"),
					new KeyValuePair<string, string>("VPFS", "VPFP")
				},
				new[] { new ObjectPronounGenderInflector.Plural(this) }, false);
			// Plural is the exact inverse list, and its pronoun inflector turns lo into los.
			specialInflectors.Add(pluralInflector);
			var quantityInflector = new MappedInflector(this, "SPECIAL:QTY", "SPECIAL:QTY:INFLECTOR_DESCRIPTION",
				new List<KeyValuePair<string, string>>
				{
					new KeyValuePair<string, string>("DMP", "DMS"),
					new KeyValuePair<string, string>("DFP", "DFS"),
					new KeyValuePair<string, string>("PMP", "PMS"),
					new KeyValuePair<string, string>("PFP", "PFS"),
					new KeyValuePair<string, string>("NMP", "NMS"),
					new KeyValuePair<string, string>("NFP", "NFS"),
					new KeyValuePair<string, string>("JMP", "JMS"),
					new KeyValuePair<string, string>("JFP", "JFS"),
					new KeyValuePair<string, string>("VPMP", "VPMS"),
					new KeyValuePair<string, string>("VPFP", "VPFS"),
					new KeyValuePair<string, string>("DMS", "DMP"),
					new KeyValuePair<string, string>("DFS", "DFP"),
					new KeyValuePair<string, string>("NMS", "NMP"),
					new KeyValuePair<string, string>("NFS", "NFP"),
					new KeyValuePair<string, string>("JMS", "JMP"),
					new KeyValuePair<string, string>("JFS", "JFP"),
					new KeyValuePair<string, string>("VPMS", "VPMP"),
					new KeyValuePair<string, string>("VPFS", "VPFP"),
					new KeyValuePair<string, string>("PMS", "PMP"),
					new KeyValuePair<string, string>("PFS", "PFP")
				},
				null, false);
			// Quantity lists pairs in both directions and has no pronoun inflector, so each
			// singular code and its plural both have a pair leading to the other.
			specialInflectors.Add(quantityInflector);
			// Gender
			var masculineInflector = new MappedInflector(this, "SPECIAL:MASC", "SPECIAL:MASC:INFLECTOR_DESCRIPTION",
				new List<KeyValuePair<string, string>>
				{
					new KeyValuePair<string, string>("DFS", "DMS"),
					new KeyValuePair<string, string>("DFP", "DMP"),
					new KeyValuePair<string, string>("PFS", "PMS"),
					new KeyValuePair<string, string>("PFP", "PMP"),
					new KeyValuePair<string, string>("NFS", "NMS"),
					new KeyValuePair<string, string>("NFP", "NMP"),
					new KeyValuePair<string, string>("JFS", "JMS"),
					new KeyValuePair<string, string>("JFP", "JMP"),
					new KeyValuePair<string, string>("VPFS", "VPMS"),
					new KeyValuePair<string, string>("VPFP", "VPMP")
				},
				new[] { new ObjectPronounGenderInflector.Masculine(this) }, false);
			// Masculine maps each feminine code to the masculine code with the same number.
			specialInflectors.Add(masculineInflector);
			var feminineInflector = new MappedInflector(this, "SPECIAL:FEM", "SPECIAL:FEM:INFLECTOR_DESCRIPTION",
				new List<KeyValuePair<string, string>>
				{
					new KeyValuePair<string, string>("DMS", "DFS"),
					new KeyValuePair<string, string>("DMP", "DFP"),
					new KeyValuePair<string, string>("PMS", "PFS"),
					new KeyValuePair<string, string>("PMP", "PFP"),
					new KeyValuePair<string, string>("NMS", "NFS"),
					new KeyValuePair<string, string>("NMP", "NFP"),
					new KeyValuePair<string, string>("JMS", "JFS"),
					new KeyValuePair<string, string>("JMP", "JFP"),
					new KeyValuePair<string, string>("VPMS", "VPFS"),
					new KeyValuePair<string, string>("VPMP", "VPFP")
				},
				new[] { new ObjectPronounGenderInflector.Feminine(this) }, false);
			// Feminine is the inverse list of Masculine.
			specialInflectors.Add(feminineInflector);
			var genderInflector = new MappedInflector(this, "SPECIAL:GEND", "SPECIAL:GEND:INFLECTOR_DESCRIPTION",
				new List<KeyValuePair<string, string>>
				{
					new KeyValuePair<string, string>("DMS", "DFS"),
					new KeyValuePair<string, string>("DMP", "DFP"),
					new KeyValuePair<string, string>("PMS", "PFS"),
					new KeyValuePair<string, string>("PMP", "PFP"),
					new KeyValuePair<string, string>("NMS", "NFS"),
					new KeyValuePair<string, string>("NMP", "NFP"),
					new KeyValuePair<string, string>("JMS", "JFS"),
					new KeyValuePair<string, string>("JMP", "JFP"),
					new KeyValuePair<string, string>("VPMS", "VPFS"),
					new KeyValuePair<string, string>("VPMP", "VPFP"),
					new KeyValuePair<string, string>("DFS", "DMS"),
					new KeyValuePair<string, string>("DFP", "DMP"),
					new KeyValuePair<string, string>("PFS", "PMS"),
					new KeyValuePair<string, string>("PFP", "PMP"),
					new KeyValuePair<string, string>("NFS", "NMS"),
					new KeyValuePair<string, string>("NFP", "NMP"),
					new KeyValuePair<string, string>("JFS", "JMS"),
					new KeyValuePair<string, string>("JFP", "JMP"),
					new KeyValuePair<string, string>("VPFS", "VPMS"),
					new KeyValuePair<string, string>("VPFP", "VPMP")
				},
				null, false);
			// Like Quantity, Gender carries pairs in both directions and no pronoun inflector.
			specialInflectors.Add(genderInflector);
			// Gender and quantity together
			var prefixes = new List<string> { "D", "P", "N", "J", "VP" };
			// Each combined inflector maps all four gender and number codes of every prefix to one
			// target, the target itself included. For target MS the lambda gives 5 prefixes times
			// 4 suffixes, which is 20 pairs, such as NFP to NMS and NMS to NMS.
			var suffixes = new List<string> { "MS", "MP", "FS", "FP" };
			Func<string, IReadOnlyList<KeyValuePair<string, string>>> createGenderAndQuantityMap = targetSuffix =>
			{
				var kvps = new List<KeyValuePair<string, string>>();
				foreach(var prefix in prefixes)
				{
					foreach(var suffix in suffixes)
					{
						var kvp = new KeyValuePair<string, string>(prefix + suffix, prefix + targetSuffix);
						kvps.Add(kvp);
					}
				}
				return kvps;
			};
			specialInflectors.Add(new MappedInflector(this, "SPECIAL:MASC_SNG", "SPECIAL:MASC_SNG:INFLECTOR_DESCRIPTION",
				createGenderAndQuantityMap("MS"), new[] { new ObjectPronounGenderInflector.MasculineSingular(this) }, false));
			specialInflectors.Add(new MappedInflector(this, "SPECIAL:MASC_PLU", "SPECIAL:MASC_PLU:INFLECTOR_DESCRIPTION",
				createGenderAndQuantityMap("MP"), new[] { new ObjectPronounGenderInflector.MasculinePlural(this) }, false));
			specialInflectors.Add(new MappedInflector(this, "SPECIAL:FEM_SNG", "SPECIAL:FEM_SNG:INFLECTOR_DESCRIPTION",
				createGenderAndQuantityMap("FS"), new[] { new ObjectPronounGenderInflector.FeminineSingular(this) }, false));
			specialInflectors.Add(new MappedInflector(this, "SPECIAL:FEM_PLU", "SPECIAL:FEM_PLU:INFLECTOR_DESCRIPTION",
				createGenderAndQuantityMap("FP"), new[] { new ObjectPronounGenderInflector.FemininePlural(this) }, false));
			// Verb mood, tense and person
			var verbInflectors = CreateVerbMappedInflectors("SPECIAL").ToList();
			// Adds the mood-tense and person inflectors built from the lexicon's subclasses;
			// ToList has already run that iterator, so it reads Lexicon at this point.
			specialInflectors.AddRange(verbInflectors);
			// Others
			specialInflectors.Add(new MenteInflector(this));
			// Diminutives, superlatives and demonyms come from word maps stored in the lexicon,
			// each limited to the listed classes; the two flags are set differently for demonyms
			// than for the other two.
			specialInflectors.Add(new WordMapInflector(this, Lexicon.GetWordMap("Diminutives"), "SPECIAL:DIM", "SPECIAL:DIM:INFLECTOR_DESCRIPTION",
				new[] { "ADJ", "NOUN", "ADV", "VERB" }, true, false));
			specialInflectors.Add(new WordMapInflector(this, Lexicon.GetWordMap("Superlatives"), "SPECIAL:SUP", "SPECIAL:SUP:INFLECTOR_DESCRIPTION",
				new[] { "ADJ", "VERB" }, true, false));
			specialInflectors.Add(new WordMapInflector(this, Lexicon.GetWordMap("Demonyms"), "SPECIAL:DemonymInflector", "SPECIAL:DemonymInflector:INFLECTOR_DESCRIPTION",
				new[] { "NOUN", "ADJ" }, false, true));
			//
			if(specialInflectors.Count != 0)
				yield return new KeyValuePair<string, IEnumerable<IInflector>>("SPECIAL", specialInflectors);
		}
		//
		private IEnumerable<IInflector> CreateVerbMappedInflectors(string categoryKey)
		{
			// Collects every subclass name the lexicon knows, so only verb codes that actually
			// exist there, such as VIP1S, take part in the pairs below.
			var validPosSubclasses = new HashSet<string>(Lexicon.PosClasses.SelectMany(x => x).Select(x => x.Name));
			#region // help lists that don't change the order during the loop
			// Two-letter mood-tense codes as they appear in TagMap values, with MM for the
			// imperative; this list order is the order in which the inflectors are produced.
			var orderedMoodTenses = new List<string>
			{
				"IP",
				"IS",
				"II",
				"IF",
				"IC",
				"SP",
				"SI",
				"MM"
			};
			// Persons as a digit plus S or P; this order fixes the order of the person inflectors
			// and of their pairs.
			var orderedPersons = new List<string>
			{
				"1S",
				"3S",
				"2S",
				"1P",
				"3P",
				"2P"
			};
			// VR, VG and the four participle codes carry no person, so each is mapped to one
			// chosen personal form instead.
			var orderedNonPersonalInflections = new List<string>
			{
				"VR",
				"VG",
				"VPMS",
				"VPMP",
				"VPFS",
				"VPFP"
			};
			#endregion
			// First there are the Mood-Tense-person inflectors
			foreach(var moodTense in orderedMoodTenses)
			{
				// For each target mood-tense, every existing form of the same person in any
				// mood-tense, the target included, is paired with the target form. A missing
				// target is skipped, except for the imperative, which falls back to 2S. If the
				// lexicon has no VMM1S, then VIP1S, VIS1S and the other 1S forms all map to VMM2S.
				var kvps = new List<KeyValuePair<string, string>>();
				foreach(var person in orderedPersons)
				{
					foreach(var otherMoodTense in orderedMoodTenses)
					{
						var fromInflection = "V" + otherMoodTense + person;
						var toInflection = "V" + moodTense + person;
						// If source inflection does not exist then continue to next pair
						if(!validPosSubclasses.Contains(fromInflection))
							continue;
						// If target inflection does not exist then use 2 person singular
						if(!validPosSubclasses.Contains(toInflection))
						{
							// Not all verb imperative cases exist
							// ignore non imperative tense, only imperative missing
							if(!moodTense.Equals("MM"))
								continue;
							toInflection = "V" + moodTense + "2S";
						}
						//
						kvps.Add(new KeyValuePair<string, string>(fromInflection, toInflection));
					}
				}
				// Forms without a person go to the 1S form of the target, or to 2S for the
				// imperative, and only when that form exists; for SPECIAL:VIP this gives VG to
				// VIP1S.
				var verbPersonalInflection = moodTense.Equals("MM") ? "V" + moodTense + "2S" : "V" + moodTense + "1S";
				//
				if(validPosSubclasses.Contains(verbPersonalInflection))
					foreach(var nonPersonalInflection in orderedNonPersonalInflections)
						kvps.Add(new KeyValuePair<string, string>(nonPersonalInflection, verbPersonalInflection));
				// Names look like SPECIAL:VIP, with the description key
				// SPECIAL:VIP:INFLECTOR_DESCRIPTION.
				var categoryName = categoryKey + ":V" + moodTense;
				var categoryDescriptionKey = categoryKey + ":V" + moodTense + ":INFLECTOR_DESCRIPTION";
				yield return new MappedInflector(this, categoryName, categoryDescriptionKey, kvps, null, false);
			}
			// Then there are the person inflectors
			foreach(var person in orderedPersons)
			{
				// Person inflectors keep the mood-tense and change only person and number. For
				// target 3P, VIP1S, VIP3S and the rest map to VIP3P, and any pair whose source or
				// target is missing is skipped, so a person with no imperative form gets no MM
				// pair.
				var kvps = new List<KeyValuePair<string, string>>();
				foreach(var moodTense in orderedMoodTenses)
				{
					foreach(var inflectedPerson in orderedPersons)
					{
						var fromInflection = "V" + moodTense + inflectedPerson;
						var toInflection = "V" + moodTense + person;
						// If some of these does not exist then continue with next pairing
						if(!validPosSubclasses.Contains(fromInflection) || !validPosSubclasses.Contains(toInflection))
							continue;
						//
						kvps.Add(new KeyValuePair<string, string>(fromInflection, toInflection));
					}
				}
				// Forms without a person map to VIP plus the target person, without the existence
				// check used in the mood-tense loop; for SPECIAL:V2P this gives VR to VIP2P.
				var verbPersonalInflection = "VIP" + person;
				foreach(var nonPersonalInflection in orderedNonPersonalInflections)
					kvps.Add(new KeyValuePair<string, string>(nonPersonalInflection, verbPersonalInflection));
				//
				var categoryName = categoryKey + ":V" + person;
				var categoryDescriptionKey = categoryKey + ":V" + person + ":INFLECTOR_DESCRIPTION";
				yield return new MappedInflector(this, categoryName, categoryDescriptionKey, kvps, null, false);
			}
		}
		//
		protected override IEnumerable<IInflector> GetPredictedInflectors(IReadOnlyList<ITaggedToken> precedingContextMorphemes, int modelKey = 0)
		{
			// Model key 1 selects SpanishInflectionPredictorModel1 and every other value selects
			// Model0. The existing instance is kept while its type matches, so its TreeParser is
			// reused across calls.
			if(modelKey == 1)
			{
				if(!(_spanishInflectionPredictor is SpanishInflectionPredictorModel1))
					_spanishInflectionPredictor = new SpanishInflectionPredictorModel1(this);
			}
			else
			{
				if(!(_spanishInflectionPredictor is SpanishInflectionPredictorModel0))
					_spanishInflectionPredictor = new SpanishInflectionPredictorModel0(this);
			}
			return _spanishInflectionPredictor.GetPredictedInflectors(precedingContextMorphemes);
		}
		//
		protected override IEnumerable<GrammarProcessor> GetGrammarProcessors()
		{
			// The order is relevant, since errors corrected by some may generate new cases that can be solved by another
			// First undo the inverted punctuation
			yield return UpsideDownPunctuationGrammarProcessor;
			// Runs after the punctuation processor, whose inserted or removed opening mark changes
			// what the accent processor finds at index 0.
			yield return QuestionWordAccentGrammarProcessor;
			// Then "o" vs "u"
			yield return OandYGrammarProcessor;
			// Then "gran" vs "grande", and other short forms of adjectives
			yield return AlternativeFormsGrammarProcessor;
			// The base processors run between the Spanish short-form processor and the pronoun
			// processor.
			foreach(var gp in base.GetGrammarProcessors())
				yield return gp;
			// finally direct pronoun errors are corrected
			yield return DirectOjectPronounGrammarProcessor;
		}
		//
		public bool IsEstarForm(string normalizedWord)
		{
			// These three checks are exact membership tests against the static lists of estar, ser
			// and haber forms; callers pass normalized text.
			return EstarForms.Contains(normalizedWord);
		}
		public bool IsSerForm(string normalizedWord)
		{
			return SerForms.Contains(normalizedWord);
		}
		public bool IsHaberForm(string normalizedWord)
		{
			return HaberForms.Contains(normalizedWord);
		}
		public bool IsObjectPronoun(string normalizedWord)
		{
			return ObjectPronouns.Contains(normalizedWord);
		}
		public bool IsAdverb(string normalizedWord)
		{
			// An adverb is either listed under ADV in the lexicon, or is longer than four
			// characters and ends in mente, so the word mente alone qualifies here.
			return Lexicon.IsMemberOf(normalizedWord, "ADV") || (normalizedWord.Length > 4 && normalizedWord.EndsWith("mente"));
		}
		public bool IsSubjectVerbInterveningWord(string normalizedWord)
		{
			// Object pronouns and adverbs are the words that the validation function of
			// GetNullSubjectInflector allows between a dropped subject and its verb.
			return IsObjectPronoun(normalizedWord) || IsAdverb(normalizedWord);
		}
		public override bool GetNullSubjectInflector(string subject, out IInflector inflector,
			out Func<IReadOnlyList<IWordToken>, int, bool> validateFunc)
		{
			// Both outputs are cleared first, so every false return leaves them null.
			validateFunc = null;
			inflector = null;
			var subjectNormalized = TokenNormalizer.Normalize(subject);
			string verbSubjectInflector;
			// The normalized subject pronoun selects an inflector name, for example VERB:VIP1S for
			// yo; an unknown pronoun, or a name not registered in InflectorCollection, returns
			// false.
			if(!SubjectInflectorMap.TryGetValue(subjectNormalized, out verbSubjectInflector))
				return false;
			if(!InflectorCollection.InflectorForName.TryGetValue(verbSubjectInflector, out inflector))
				return false;
			// Validation function always required when inflector is
			validateFunc = (context, inflectorIndex) => context.Count != 0 &&
				context.Count >= inflectorIndex &&
				context.Skip(inflectorIndex).Select(wt => TokenNormalizer.Normalize(wt.Text)).All(IsSubjectVerbInterveningWord);
			// The validation accepts a context that is not empty, is at least as long as
			// inflectorIndex, and has only object pronouns or adverbs from inflectorIndex on. With
			// inflectorIndex equal to the count, Skip leaves nothing and All is true.
			return true;
		}
		//
		protected abstract class ObjectPronounGenderInflector : IInflector
		{
			/// <summary>
			/// Changes only the clitic of a contracted token, so PosClassNames holds PRONOUN alone;
			/// each subclass supplies the map from old to new pronoun text.
			/// </summary>
			protected ObjectPronounGenderInflector(SpanishLanguageModel languageModel, IReadOnlyDictionary<string, string> map)
			{
				_languageModel = languageModel;
				PosClassNames = new HashSet<string>(new[] { "PRONOUN" });
				_map = map;
			}
			//
			public ILanguageModel LanguageModel { get { return _languageModel; } }
			/// <summary>
			/// Name and Description return the same constant string for every subclass.
			/// </summary>
			public string Name { get { return "ANONYMOUS"; } }
			public string Description { get { return "ANONYMOUS"; } }
			public HashSet<string> PosClassNames { get; }
			public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
			{
				// GetWordToken returns the token to change, with noInPlace passed through; only a
				// token that has subordinate contraction parts carries a pronoun in Item2.
				var inflectableToken = _languageModel.GetWordToken(wordToken, noInPlace);
				var objectPronounToken = inflectableToken.SubordinateContractionTokens?.Item2;
				if(objectPronounToken == null)
					return null;
				string newPronoun;
				// The lookup uses the pronoun text as written, so with SingularToPlural lo becomes
				// los; a pronoun missing from the map returns null.
				if(!_map.TryGetValue(objectPronounToken.Text, out newPronoun))
					return null;
				// The pronoun part is changed first, then TryGetContraction rebuilds the
				// contraction from the verb part and the new pronoun; whatever that call returns,
				// null included, is the result.
				objectPronounToken.Text = newPronoun;
				ContractionUsage contractionUsage;
				bool usedSecondWordEnding;
				return _languageModel.TryGetContraction(inflectableToken.SubordinateContractionTokens.Item1, objectPronounToken, out contractionUsage, out usedSecondWordEnding);
			}
			private readonly SpanishLanguageModel _languageModel;
			private readonly IReadOnlyDictionary<string, string> _map;
			//
			protected static readonly IReadOnlyDictionary<string, string> SingularToPlural = new Dictionary<string, string>
			{
				{ "lo", "los" },
				{ "la", "las" },
				{ "le", "les" }
			};
			protected static readonly IReadOnlyDictionary<string, string> PluralToSingular = new Dictionary<string, string>
			{
				{ "los", "lo" },
				{ "las", "la" },
				{ "les", "le" }
			};
			/// <summary>
			/// The gender-only maps leave le and les out, so those clitics give null under
			/// Masculine and Feminine.
			/// </summary>
			protected static readonly IReadOnlyDictionary<string, string> MasculineToFeminine = new Dictionary<string, string>
			{
				{ "lo", "la" },
				{ "los", "las" }
			};
			protected static readonly IReadOnlyDictionary<string, string> FeminineToMasculine = new Dictionary<string, string>
			{
				{ "la", "lo" },
				{ "las", "los" }
			};
			/// <summary>
			/// The combined maps send every other lo or la form to the target form, and keep le and
			/// les in their own series while changing only the number, so les gives le for
			/// masculine singular.
			/// </summary>
			protected static readonly IReadOnlyDictionary<string, string> ToMasculineSingular = new Dictionary<string, string>
			{
				{ "la", "lo" },
				{ "los", "lo" },
				{ "las", "lo" },
				{ "les", "le" }
			};
			protected static readonly IReadOnlyDictionary<string, string> ToMasculinePlural = new Dictionary<string, string>
			{
				{ "lo", "los" },
				{ "la", "los" },
				{ "le", "les" },
				{ "las", "los" }
			};
			protected static readonly IReadOnlyDictionary<string, string> ToFeminineSingular = new Dictionary<string, string>
			{
				{ "lo", "la" },
				{ "los", "la" },
				{ "las", "la" },
				{ "les", "le" }
			};
			protected static readonly IReadOnlyDictionary<string, string> ToFemininePlural = new Dictionary<string, string>
			{
				{ "lo", "las" },
				{ "la", "las" },
				{ "le", "les" },
				{ "los", "las" }
			};
			//
			public class Singular : ObjectPronounGenderInflector
			{
				/// <summary>
				/// Each subclass is named for its target and passes the map that leads into it;
				/// Singular uses PluralToSingular, and Feminine uses MasculineToFeminine.
				/// </summary>
				public Singular(SpanishLanguageModel spanishLanguageModel) : base(spanishLanguageModel, PluralToSingular) { }
			}
			public class Plural : ObjectPronounGenderInflector
			{
				public Plural(SpanishLanguageModel spanishLanguageModel) : base(spanishLanguageModel, SingularToPlural) { }
			}
			public class Masculine : ObjectPronounGenderInflector
			{
				public Masculine(SpanishLanguageModel spanishLanguageModel) : base(spanishLanguageModel, FeminineToMasculine) { }
			}
			public class Feminine : ObjectPronounGenderInflector
			{
				public Feminine(SpanishLanguageModel spanishLanguageModel) : base(spanishLanguageModel, MasculineToFeminine) { }
			}
			public class MasculineSingular : ObjectPronounGenderInflector
			{
				public MasculineSingular(SpanishLanguageModel spanishLanguageModel) : base(spanishLanguageModel, ToMasculineSingular) { }
			}
			public class MasculinePlural : ObjectPronounGenderInflector
			{
				public MasculinePlural(SpanishLanguageModel spanishLanguageModel) : base(spanishLanguageModel, ToMasculinePlural) { }
			}
			public class FeminineSingular : ObjectPronounGenderInflector
			{
				public FeminineSingular(SpanishLanguageModel spanishLanguageModel) : base(spanishLanguageModel, ToFeminineSingular) { }
			}
			public class FemininePlural : ObjectPronounGenderInflector
			{
				public FemininePlural(SpanishLanguageModel spanishLanguageModel) : base(spanishLanguageModel, ToFemininePlural) { }
			}
		}
		//
		private sealed class MenteInflector : IInflector
		{
			/// <summary>
			/// Appends mente to the feminine singular form of an adjective, or of the participle
			/// that the token is written in, and is registered under SPECIAL:MENTE.
			/// </summary>
			private readonly SpanishLanguageModel _spanishLanguageModel;
			//
			public MenteInflector(SpanishLanguageModel languageModel)
			{
				_spanishLanguageModel = languageModel;
			}
			//
			public string Name { get { return "SPECIAL:MENTE"; } }
			public string Description { get { return "SPECIAL:MENTE:INFLECTOR_DESCRIPTION"; } }
			//
			public ILanguageModel LanguageModel { get { return _spanishLanguageModel; } }
			/// <summary>
			/// Applies to the classes of its two source subclasses, ADJ and VERB.
			/// </summary>
			public HashSet<string> PosClassNames { get { return StaticPosClassNames; } }
			//
			private static readonly IPosSubclass JfsPosSubclass = new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("ADJ", "JFS");
			private static readonly IPosSubclass VpfsPosSubclass = new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VPFS");
			/// <summary>
			/// All four participle subclasses, used to confirm that the token is written as one of
			/// its lexeme's participles.
			/// </summary>
			private static readonly IReadOnlyList<IPosSubclass> ParticipleForms = new List<IPosSubclass>
			{
				new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VPMS"),
				new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VPMP"),
				VpfsPosSubclass,
				new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VPFP")
			};
			private static readonly HashSet<string> StaticPosClassNames = new HashSet<string>{ JfsPosSubclass.ClassName, VpfsPosSubclass.ClassName };
			public IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
			{
				var inflectableToken = _spanishLanguageModel.GetWordToken(wordToken, noInPlace);
				// Try first with JFS (ADJF word)
				var flatWord = inflectableToken.GetLexeme(JfsPosSubclass.ClassName, true)?[JfsPosSubclass];
				// Any token whose ADJ lexeme has a JFS form takes this path, whatever form it is
				// written in; rápidos and rápido both become rápidamente when the lexeme's JFS
				// form is rápida.
				if(flatWord != null)
				{
					inflectableToken.Text = flatWord + "mente";
					return inflectableToken;
				}
				// Is it a known participle form?
				var formLexeme = inflectableToken.GetLexeme(ParticipleForms.First().ClassName, true);
				// The participle path needs a VERB lexeme and a token whose normalized key text
				// equals one of the four participle forms, so a finite verb form is rejected. The
				// VPFS form is then used: cansados gives cansadamente when VPFS is cansada.
				if(formLexeme == null)
					return null;
				if(!ParticipleForms.Select(posSubclass => formLexeme[posSubclass]).Where(participleFormWord => participleFormWord != null).
					Any(participleFormWord => inflectableToken.NormalizedKeyText.Equals(participleFormWord)))
					return null;
				//
				var verbAdverbString = formLexeme[VpfsPosSubclass];
				// A lexeme without a VPFS form stops here.
				if(verbAdverbString == null)
					return null;
				//
				inflectableToken.Text = verbAdverbString + "mente";
				// The text is changed on inflectableToken, the token GetWordToken produced for the
				// given noInPlace setting.
				return inflectableToken;
			}
		}
		//
		//
		private IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> UpsideDownPunctuationGrammarProcessor(IReadOnlyList<WordToken> sentence)
		{
			// The ¿ ? pair is checked before the ¡ ! pair, and the first correction found is
			// returned; a sentence of fewer than two tokens is skipped.
			if(sentence.Count < 2)
				return null;
			string lastWord = sentence[sentence.Count - 1].Text;
			string firstWord = sentence[0].Text;
			foreach(var kvp in EndPuctuationTuples)
			{
				// '¿' and '?' use '?' as its end mark, '¡' and '!' use '!' as its end mark
				var firstMark = kvp.Item1;
				var lastMark = kvp.Item2;
				var beginMarkMatch = firstWord.Equals(firstMark);
				var endMarkMatch = lastWord.Equals(lastMark);
				// A closing mark without its opening mark inserts the opening mark before the
				// first token, so Qué hora es ? gives ¿ Qué hora es ?. An opening mark without its
				// closing mark is dropped by mapping the first token to an empty list. For ¡ Hola
				// ?, the first pair already fires, because ? ends the sentence and ¡ is not ¿, so
				// ¿ is inserted in front.
				if(endMarkMatch && !beginMarkMatch)
					return new Dictionary<WordToken, IReadOnlyList<WordToken>>
					{
						[sentence.First()] = new List<WordToken>(new[] { new WordToken(firstMark, this), sentence.First() })
					};
				if(beginMarkMatch && !endMarkMatch)
					return new Dictionary<WordToken, IReadOnlyList<WordToken>>
					{
						[sentence.First()] = new List<WordToken>()
					};
			}
			// Reached when each pair has both marks or neither.
			return null;
		}
		//
		private static readonly Dictionary<string, string> AlternativeShortFormsMap;
		/// <summary>
		/// Pronouns that may be split off a contraction; le and les are absent, so the pronoun
		/// processor never splits contractions with them.
		/// </summary>
		private static readonly IWordSet AmbiguousDirectObjectPronouns;
		private static readonly IWordSet SubjectPronouns;
		/// <summary>
		/// Used by the splitting check and by both question-word processors, which allow one
		/// preposition before the question word.
		/// </summary>
		private static readonly IWordSet Prepositions;
		private static readonly IWordSet NonMenteAdverbs;
		private static readonly IWordSet OtherNonSplittingWords;
		/// <summary>
		/// Each rule pairs a test on the following word with the replacement conjunction; the
		/// entries for u and e change the conjunction back when the following word does not call
		/// for the change.
		/// </summary>
		private static readonly IReadOnlyDictionary<string, Tuple<Func<string, bool>, string>> OandYRules;
		private static readonly IReadOnlyList<string> OSoundPrefixes;
		private static readonly IReadOnlyList<string> YSoundPrefixes;
		/// <summary>
		/// QuestionWordAccentReverseMap has to stay the exact inverse of this map, or adding and
		/// removing accents would not undo each other.
		/// </summary>
		private static readonly IReadOnlyDictionary<string, string> QuestionWordAccentMap;
		private static readonly IReadOnlyDictionary<string, string> QuestionWordAccentReverseMap;
		private static IReadOnlyDictionary<string, string> Modifier1Map;
		private static readonly IWordSet EstarForms;
		private static readonly IWordSet SerForms;
		private static readonly IWordSet HaberForms;
		/// <summary>
		/// A plain HashSet of object pronouns, read by IsObjectPronoun and, through it, by the
		/// null-subject validation.
		/// </summary>
		private static readonly HashSet<string> ObjectPronouns;
		/// <summary>
		/// Maps a subject pronoun to an inflector name; the names have to match entries in
		/// InflectorCollection.
		/// </summary>
		private static readonly IReadOnlyDictionary<string, string> SubjectInflectorMap;
		/// <summary>
		/// Pairs of opening and closing marks, in the order UpsideDownPunctuationGrammarProcessor
		/// tries them.
		/// </summary>
		private static readonly IReadOnlyList<Tuple<string, string>> EndPuctuationTuples;
		//
		static SpanishLanguageModel()
		{
			// All static tables are filled here, once per type, before any instance can use them;
			// the short forms pair, for example, uno with un and grande with gran.
			AlternativeShortFormsMap = new Dictionary<string, string>
			{
				{ "uno", "un" },
				{ "ninguno", "ningún" },
				{ "alguno", "algún" },
				{ "primero", "primer" },
				{ "bueno", "buen" },
				{ "grande", "gran" },
				{ "malo", "mal" }
			};
			AmbiguousDirectObjectPronouns = new WordSet { "lo", "la", "los", "las" };
			// Written with their accents; the splitting check compares lowercased text against
			// them.
			SubjectPronouns = new WordSet { "yo", "tú", "usted", "él", "ella", "nosotros", "nosotras", "vosotros", "vosotras", "ustedes", "ellos", "ellas" };
			//
			Prepositions = new WordSet { "a", "ante", "bajo", "cabe", "como", "con", "contra", "de", "del", "desde", "desque", "durante", "en", "entre", "excepto",
				"hacia", "hasta", "mediante", "menos", "para", "por", "pro", "salvo", "según", "sin", "so", "sobre", "tras", "versus", "vía" };
			// Adverbs that do not end in mente. Together with the prepositions, subject pronouns
			// and other words below, they keep a following contraction whole and cause a pronoun
			// pair before them to be joined.
			NonMenteAdverbs = new WordSet { "abajo","acaso","acullá","acá","adelante","además","adentro","adondequiera","adrede","afuera","ahora","ahí",
				"alderredor","algo","allá","allí","alrededor","alto","anoche","antaño","anteanoche","anteayer","antes","aparte","apenas","aposta","aprisa","aquí","arredro",
				"arriba","asimismo","así","atrás","aun","avante","ayer","aún","bajo","bastante","bien","casi","cerca","claro","comoquiera","cuan","cuantimás","cuanto",
				"cuasi","cuán","debajo","delante","demasiado","dentro","deprisa","despacio","después","detrás","dondequiera","doquier","doquiera","encima","enfrente",
				"enhorabuena","enhoramala","enseguida","entonces","entretanto","exclusive","extramuros","frente","fuera","fuerte","gratis","harto","hasta","hogaño",
				"hoy","ibídem","igual","inclusive","incluso","incontinenti","infraganti","intramuros","jamás","junto","justo","lejos","luego","mal","mañana","medio",
				"mejor","menos","mientras","mismo","mucho","muy","más","máxime","ni","no","nomás","nunca","online","otrora","otrosí","peor","poco","primero","pronto",
				"pues","quizá","quizás","rápido","recién","requetebién","seguro","según","sic","siempre","siquiera","sobremanera","solo","sí","sólo","también",
				"tampoco","tan","tanto","tarde","temprano","todavía","todo","verbigracia","viceversa","ya","ídem" };
			// Conjunctions and other function words that also count as non-splitting.
			OtherNonSplittingWords = new WordSet { "adonde", "aunque", "conforme", "conque", "cuando", "donde", "e", "empero", "ergo", "mas", "o", "ora",
				"pero", "porque", "sea", "si", "sino", "siquier", "u", "y", "ó" };
			//
			OandYRules = new Dictionary<string, Tuple<Func<string, bool>, string>>
			{
				{"o", new Tuple<Func<string, bool>, string>(BeginsWithOSound, "u") },
				{"y", new Tuple<Func<string, bool>, string>(BeginsWithYSound, "e") },
				{"u", new Tuple<Func<string, bool>, string>(s => !BeginsWithOSound(s), "o") },
				{"e", new Tuple<Func<string, bool>, string>(s => !BeginsWithYSound(s), "y") },
				{"O", new Tuple<Func<string, bool>, string>(BeginsWithOSound, "U") },
				{"Y", new Tuple<Func<string, bool>, string>(BeginsWithYSound, "E") },
				{"U", new Tuple<Func<string, bool>, string>(s => !BeginsWithOSound(s), "O") },
				{"E", new Tuple<Func<string, bool>, string>(s => !BeginsWithYSound(s), "Y") },
			};
			// The prefixes are lowercase because the word is normalized before it is tested.
			OSoundPrefixes = new List<string> { "o", "ho" };
			YSoundPrefixes = new List<string> { "i", "hi" };
			// Unaccented question words and their accented forms, looked up by lowercased text.
			QuestionWordAccentMap = new Dictionary<string, string>
			{
				{"quien", "quién" },
				{"quienes", "quiénes" },
				{"que", "qué" },
				{"cual", "cuál" },
				{"cuales", "cuáles" },
				{"cuando", "cuándo" },
				{"donde", "dónde" },
				{"adonde", "adónde" },
				{"como", "cómo" },
				{"cuanto", "cuánto" },
				{"cuanta", "cuánta" },
				{"cuantos", "cuántos" },
				{"cuantas", "cuántas" }
			};
			QuestionWordAccentReverseMap = new Dictionary<string, string>
			{
				{"quién", "quien" },
				{"quiénes", "quienes" },
				{"qué", "que" },
				{"cuál", "cual" },
				{"cuáles", "cuales" },
				{"cuándo", "cuando" },
				{"dónde", "donde" },
				{"adónde", "adonde" },
				{"cómo", "como" },
				{"cuánto", "cuanto" },
				{"cuánta", "cuanta" },
				{"cuántos", "cuantos" },
				{"cuántas", "cuantas" }
			};
			// Lower and upper case vowels with their acute forms, handed to KeyboardKeyModifier in
			// Init.
			Modifier1Map = new Dictionary<string, string>
			{
				{"a", "á" },
				{"e", "é" },
				{"i", "í" },
				{"o", "ó" },
				{"u", "ú" },
				{"A", "Á" },
				{"E", "É" },
				{"I", "Í" },
				{"O", "Ó" },
				{"U", "Ú" }
			};
			//
			EstarForms = new WordSet { "está", "estaba", "estabais", "estábamos", "estaban", "estabas", "estad", "estado", "estáis", "estamos", "están", "estando",
				"estar", "estará", "estarán", "estarás", "estaré", "estaréis", "estaremos", "estaría", "estaríais", "estaríamos", "estarían", "estarías", "estás", "esté",
				"estéis", "estemos", "estén", "estés", "estoy", "estuve", "estuviera", "estuvierais", "estuviéramos", "estuvieran", "estuvieras", "estuvieron", "estuviese",
				"estuvieseis", "estuviésemos", "estuviesen", "estuvieses", "estuvimos", "estuviste", "estuvisteis", "estuvo" };
			// Ser forms; the predictor offers subject agreement inflectors when the last word is
			// one of them.
			SerForms = new WordSet { "era", "erais", "éramos", "eran", "eras", "eres", "es", "fue", "fuera", "fuerais", "fuéramos", "fueran", "fueras", "fueron", "fui",
				"fuimos", "fuiste", "fuisteis", "sé", "sea", "seáis", "seamos", "sean", "seas", "sed", "ser", "será", "serán", "serás", "seré", "seréis", "seremos", "sería",
				"seríais", "seríamos", "serían", "serías", "sido", "siendo", "sois", "somos", "son", "soy" };
			// Haber forms select the participle inflector in the predictor; hay is not among them.
			HaberForms = new WordSet { "ha", "habéis", "haber", "había", "habíais", "habíamos", "habían", "habías", "habida", "habidas", "habido", "habidos",
				"habiendo", "habrá", "habrán", "habrás", "habré", "habréis", "habremos", "habría", "habríais", "habríamos", "habrían", "habrías", "han", "has", "haya",
				"hayáis", "hayamos", "hayan", "hayas", "he", "hemos", "hube", "hubiera", "hubierais", "hubiéramos", "hubieran", "hubieras", "hubieron", "hubimos", "hubiste",
				"hubisteis", "hubo" };
			// Includes nos, os, me, te and se, which the clitic maps of the pronoun inflectors do
			// not handle.
			ObjectPronouns = new HashSet<string>{ "nos", "los", "las", "les", "me", "te", "lo", "la", "os", "le", "se" };
			//
			//
			EndPuctuationTuples = new List<Tuple<string, string>>
			{
				new Tuple<string, string>("¿", "?"),
				new Tuple<string, string>("¡", "!")
			};
			//
			SubjectInflectorMap = new Dictionary<string, string>
			{
				{ "yo", "VERB:VIP1S" },
				{ "tú", "VERB:VIP2S" },
				{ "él", "VERB:VIP3S" },
				{ "ella", "VERB:VIP3S" },
				{ "usted", "VERB:VIP3S" },
				{ "nosotros", "VERB:VIP1P" },
				{ "nosotras", "VERB:VIP1P" },
				{ "vosotros", "VERB:VIP2P" },
				{ "vosotras", "VERB:VIP2P" },
				{ "ellos", "VERB:VIP3P" },
				{ "ellas", "VERB:VIP3P" },
				{ "ustedes", "VERB:VIP3P" }
			};
		}
		//
		//
		private abstract class SpanishInflectionPredictor
		{
			/// <summary>
			/// Each predictor owns its own TreeParser and keeps the model for normalization,
			/// lexicon lookups and word lists.
			/// </summary>
			protected SpanishInflectionPredictor(SpanishLanguageModel spanishLanguageModel)
			{
				_treeParser = new TreeParser(spanishLanguageModel);
				_spanishLanguageModel = spanishLanguageModel;
			}
			//
			protected virtual bool TryFactoryPostDeterminerInflector(string normalizedLastWord, string lastTag,
				out IInflector inflector)
			{
				//
				char posibleGender;
				// posibleGender receives the number letter and posibleQuantity the gender letter.
				// The call at the end passes posibleQuantity as gender and posibleGender as
				// quantity, so DA0FP0 (tag[3] F, tag[4] P) ends up as gender F, quantity P and
				// target FP.
				char posibleQuantity;
				// A determiner tag takes priority. Otherwise los, la and las are recognised by
				// their text whatever their tag, and el or any other word yields no inflector.
				if(lastTag.Length > 4 && lastTag[0] == 'D')
				{
					posibleGender = lastTag[4] == 'P' ? 'P' : 'S';
					posibleQuantity = lastTag[3] == 'F' ? 'F' : lastTag[3] == 'M' ? 'M' : 'N';
				}
				else if(normalizedLastWord.Equals("los"))
				{
					posibleGender = 'P';
					posibleQuantity = 'M';
				}
				else if(normalizedLastWord.Equals("la"))
				{
					posibleGender = 'S';
					posibleQuantity = 'F';
				}
				else if(normalizedLastWord.Equals("las"))
				{
					posibleGender = 'P';
					posibleQuantity = 'F';
				}
				else
				{
					inflector = null;
					return false;
				}
				//
				inflector = FactoryAllGenderAndQuantityAgreementInflector(posibleQuantity, posibleGender);
				return true;
			}
			//
			protected virtual bool TryFactoryPostNounAdjectiveInflector(string normalizedLastWord, string lastTag,
				out IInflector inflector)
			{
				// Noun tags carry gender at index 2 and number at index 3, so NCFP000 gives FP; a
				// common or unmarked gender letter falls back to M.
				if(lastTag.Length > 3 && lastTag[0] == 'N')
				{
					var gender = lastTag[2] == 'F' ? 'F' : 'M';
					var quantity = lastTag[3] == 'P' ? 'P' : 'S';
					inflector = FactoryAdjectiveAgreementInflector($"{gender}{quantity}");
					return true;
				}
				inflector = null;
				return false;
			}
			//
			protected virtual bool TryFactoryPostPrepositionVerbInflector(string normalizedLastWord, string lastTag, out IInflector inflector)
			{
				// After a preposition (S) or conjunction (C) tag, the next verb is pushed to VR.
				if(lastTag.Length > 0 && (lastTag[0] == 'S' || lastTag[0] == 'C'))
				{
					inflector = FactoryConditionalVerbFormInflector("VR");
					return true;
				}
				inflector = null;
				return false;
			}
			//
			protected virtual bool TryFactoryPostVerbVerbInflector(string normalizedLastWord, string lastTag, out IInflector inflector)
			{
				// After any verb tag the target is also VR; in GetPredictedInflectors this rule is
				// checked after the haber and estar rules, so those take precedence.
				if(lastTag.Length > 0 && lastTag[0] == 'V')
				{
					inflector = FactoryConditionalVerbFormInflector("VR");
					return true;
				}
				inflector = null;
				return false;
			}
			//
			protected virtual bool TryFactoryPostHaberVerbInflector(string normalizedLastWord, string lastTag, out IInflector inflector)
			{
				// After a form of haber, the target is the participle VPMS; hay is excluded
				// explicitly.
				if(_spanishLanguageModel.IsHaberForm(normalizedLastWord) && !normalizedLastWord.Equals("hay"))
				{
					inflector = FactoryConditionalVerbFormInflector("VPMS");
					return true;
				}
				inflector = null;
				return false;
			}
			//
			protected virtual bool TryFactoryPostEstarVerbInflector(string normalizedLastWord, string lastTag, out IInflector inflector)
			{
				// After a form of estar, the target is the gerund VG; the wrapper refuses tokens
				// that are ADV lemma forms before it delegates to the plain verb-form inflector.
				if(_spanishLanguageModel.IsEstarForm(normalizedLastWord))
				{
					var gerundInflector = FactoryConditionalVerbFormInflector("VG");
					Func<WordToken, WordToken> func = wordToken =>
					{
						// This filter is needed, because when an adjective is inflected, it first chooses ADJ or VERB it makes no semantic sense to has both
						if(wordToken.IsLemmaForm("ADV", true))
							return null;
						return gerundInflector.TryInflect(wordToken, false) as WordToken;
					};
					inflector = new InlineAnonymousInflector(_spanishLanguageModel, new[] { "VERB" }, func);
					return true;
				}
				inflector = null;
				return false;
			}
			//
			protected static readonly IReadOnlyDictionary<string, string> SubjectVerbInflections = new Dictionary<string, string>
			{
				{"S1SM", "VIP1S"},
				{"S1SF", "VIP1S"},
				{"S1SN", "VIP1S"},
				{"S1PM", "VIP1P"},
				{"S1PF", "VIP1P"},
				{"S1PN", "VIP1P"},
				{"S2SM", "VIP2S"},
				{"S2SF", "VIP2S"},
				{"S2SN", "VIP2S"},
				{"S2PM", "VIP2P"},
				{"S2PF", "VIP2P"},
				{"S2PN", "VIP2P"},
				{"S3SM", "VIP3S"},
				{"S3SF", "VIP3S"},
				{"S3SN", "VIP3S"},
				{"S3PM", "VIP3P"},
				{"S3PF", "VIP3P"},
				{"S3PN", "VIP3P"}
			};
			/// <summary>
			/// Participle subclasses; the conditional verb-form inflector leaves a word written in
			/// one of them unchanged.
			/// </summary>
			protected static readonly IReadOnlyList<IPosSubclass> VerbParticiplePosSubclasses = new List<IPosSubclass>
			{
				new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VPMS"),
				new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VPFS"),
				new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VPMP"),
				new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VPFP")
			};
			/// <summary>
			/// Singular noun subclasses; a word whose key text is one of these forms is not treated
			/// as a verb.
			/// </summary>
			protected static readonly IReadOnlyList<IPosSubclass> NounSingularPosSubclasses = new List<IPosSubclass>
			{
				new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("NOUN", "NMS"),
				new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("NOUN", "NFS")
			};
			//
			protected virtual bool TryFactorySubjectVerbInflection(TreeToken token, out IInflector inflector)
			{
				// TreeParser subject tags such as S3PF map to the VIP form of their person and
				// number, with gender ignored; any other tag gives no inflector.
				string inflection;
				if(SubjectVerbInflections.TryGetValue(token.Tag, out inflection))
				{
					inflector = FactoryConditionalVerbFormInflector(inflection);
					return true;
				}
				inflector = null;
				return false;
			}
			//
			protected virtual IInflector FactoryAllGenderAndQuantityAgreementInflector(char gender, char quantity)
			{
				// Gender N from the parser leaves gender open. Masculine sources then go to the
				// masculine target, and only a feminine noun stays feminine, so gender N with
				// quantity P gives JMP, VPMP, PMP, NMP, and NFP for an NFS noun. For any other
				// gender both strings are the same, such as FP.
				string quantityString, genderString;
				if(gender == 'N')
				{
					quantityString = $"M{quantity}";
					genderString = $"F{quantity}";
				}
				else
					quantityString = genderString = $"{gender}{quantity}";
				//
				IReadOnlyList<Tuple<IPosSubclass, IPosSubclass>> orderedMapping = new List<Tuple<IPosSubclass, IPosSubclass>>
				{
					new Tuple<IPosSubclass, IPosSubclass>(new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("ADJ", "JMS"), new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("ADJ", "J" + quantityString)),
					new Tuple<IPosSubclass, IPosSubclass>(new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VPMS"), new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VP" + quantityString)),
					new Tuple<IPosSubclass, IPosSubclass>(new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("PRONOUN", "PMS"), new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("PRONOUN", "P" + quantityString)),
					new Tuple<IPosSubclass, IPosSubclass>(new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("NOUN", "NMS"), new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("NOUN", "N" + quantityString)),
					new Tuple<IPosSubclass, IPosSubclass>(new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("NOUN", "NFS"), new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("NOUN", "N" + genderString))
				};
				// Tries each source subclass in order and stops at the first whose form equals the
				// token's key text, returning the token whether or not DictionaryInflect
				// succeeded; a token in its VERB lemma form is left untouched.
				Func<WordToken, WordToken> func = wordToken =>
				{
					if(wordToken.IsLemmaForm("VERB", true))
						return null;
					foreach(var posSubclassTuple in orderedMapping)
					{
						var fromPosSubclass = posSubclassTuple.Item1;
						var toPosSubclass = posSubclassTuple.Item2;
						bool matchedFromPosSubclass;
						TryInflectFrom(wordToken, fromPosSubclass, toPosSubclass, out matchedFromPosSubclass);
						if(matchedFromPosSubclass)
							return wordToken;
					}
					return null;
				};
				return new InlineAnonymousInflector(_spanishLanguageModel, new[] { "NOUN", "ADJ", "VERB" }, func);
			}
			//
			protected virtual IInflector FactoryAdjectiveAgreementInflector(string genderAndQuantity)
			{
				// Adjectives and pronouns are inflected directly from any of their forms; verbs
				// only when the word is written as the masculine singular participle.
				var adjPosSubclass = new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("ADJ", "J" + genderAndQuantity);
				var pronounPosSubclass = new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("PRONOUN", "P" + genderAndQuantity);
				var verbFromPosSubclass = new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VPMS");
				var verbToPosSubclass = new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VP" + genderAndQuantity);
				//
				Func<WordToken, WordToken> func = wordToken =>
				{
					// First by ADJ
					if(wordToken.DictionaryInflect(adjPosSubclass, true))
						return wordToken;
					if(wordToken.DictionaryInflect(pronounPosSubclass, true))
						return wordToken;
					if(TryInflectFrom(wordToken, verbFromPosSubclass, verbToPosSubclass))
						return wordToken;
					return null;
				};
				return new InlineAnonymousInflector(_spanishLanguageModel, new[] { "ADJ", "VERB", "PRONOUN" }, func);
			}
			//
			//
			protected virtual IInflector FactoryConditionalVerbFormInflector(string verbPosSubclassName)
			{
				// A token that is not in its VERB lemma form is inflected only if it has a VERB
				// lexeme and is not written as a singular noun, an ADJ lemma or a participle. A
				// lemma form goes straight to DictionaryInflect.
				var verbPosSubclass = new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", verbPosSubclassName);
				Func<WordToken, WordToken> func = wordToken =>
				{
					if(!wordToken.IsLemmaForm("VERB", true))
					{
						var verbLexeme = wordToken.GetLexeme("VERB", true);
						// If not VERB lexeme, then don't even try
						if(verbLexeme == null)
							return null;
						// The key verb form should not be ambiguous with another word class
						if(KeyTextIsForm(wordToken, "NOUN", NounSingularPosSubclasses))
							return null;
						// ADJ, then don't even try
						if(wordToken.IsLemmaForm("ADJ", true))
							return null;
						// Participles are left as they are
						if(KeyTextIsForm(wordToken, "VERB", VerbParticiplePosSubclasses))
							return null;
					}
					if(!wordToken.DictionaryInflect(verbPosSubclass, true))
						return null;
					return wordToken;
				};
				return new InlineAnonymousInflector(_spanishLanguageModel, new[] { "VERB" }, func);
			}
			//
			protected static bool TryInflectFrom(WordToken wordToken, IPosSubclass fromPosSubclass, IPosSubclass toPosSubclass)
			{
				bool matchedFromPosSubclass;
				return TryInflectFrom(wordToken, fromPosSubclass, toPosSubclass, out matchedFromPosSubclass);
			}
			//
			protected static bool TryInflectFrom(WordToken wordToken, IPosSubclass fromPosSubclass, IPosSubclass toPosSubclass,
				out bool matchedFromPosSubclass)
			{
				// matchedFromPosSubclass reports the form match on its own, so callers can stop at
				// a matching source even when the inflection itself fails.
				if(KeyTextIsForm(wordToken, fromPosSubclass))
				{
					matchedFromPosSubclass = true;
					return wordToken.DictionaryInflect(toPosSubclass, true);
				}
				matchedFromPosSubclass = false;
				return false;
			}
			//
			protected static bool KeyTextIsForm(WordToken wordToken, IPosSubclass posSubclass)
			{
				// Both KeyText and NormalizedKeyText are compared with the lexeme's form, so a
				// capitalised word still matches.
				var lexeme = wordToken.GetLexeme(posSubclass.ClassName, true);
				if(lexeme != null)
				{
					var form = lexeme[posSubclass];
					if(wordToken.KeyText.Equals(form) || wordToken.NormalizedKeyText.Equals(form))
						return true;
				}
				return false;
			}
			//
			protected static bool KeyTextIsForm(WordToken wordToken, string posClassName, IEnumerable<IPosSubclass> posSubclasses)
			{
				// The same test over several subclasses of one lexeme, true at the first match.
				var lexeme = wordToken.GetLexeme(posClassName, true);
				if(lexeme != null)
				{
					foreach(var posSubclass in posSubclasses)
					{
						var form = lexeme[posSubclass];
						if(wordToken.KeyText.Equals(form) || wordToken.NormalizedKeyText.Equals(form))
							return true;
					}
				}
				return false;
			}
			//
			protected static bool TryInflectFromLemma(WordToken wordToken, IPosSubclass toPosSubclass)
			{
				// Like TryInflectFrom, except that the source must be the lexeme's lemma rather
				// than a given subclass form.
				bool matchedLemma;
				return TryInflectFromLemma(wordToken, toPosSubclass, out matchedLemma);
			}
			//
			protected static bool TryInflectFromLemma(WordToken wordToken, IPosSubclass toPosSubclass, out bool matchedLemma)
			{
				var lexeme = wordToken.GetLexeme(toPosSubclass.ClassName, true);
				if(lexeme != null)
				{
					var lemma = lexeme.Lemma;
					if(wordToken.KeyText.Equals(lemma) || wordToken.NormalizedKeyText.Equals(lemma))
					{
						matchedLemma = true;
						return wordToken.DictionaryInflect(toPosSubclass, true);
					}
				}
				matchedLemma = false;
				return false;
			}
			//
			//
			protected readonly TreeParser _treeParser;
			protected readonly SpanishLanguageModel _spanishLanguageModel;
			//
			public virtual IEnumerable<IInflector> GetPredictedInflectors(IReadOnlyList<ITaggedToken> precedingContextTokens)
			{
				// An empty context yields nothing.
				if(precedingContextTokens.Count == 0)
					yield break;
				//
				// If VERB is found predict the pronoun person ending inflection
				bool needVerbInflection = true;
				bool lastWordIsEstar = false;
				var lastToken = precedingContextTokens[precedingContextTokens.Count - 1];
				var normalizedLastWord = _spanishLanguageModel.TokenNormalizer.Normalize(lastToken.Text);
				IInflector inflector = null;
				// Only the first matching rule for the last token applies, in this order:
				// determiner, noun, preposition or conjunction, haber, estar, any verb. The four
				// rules that produce a verb form clear needVerbInflection, so the subject's verb
				// inflector is not offered as well, and estar also sets lastWordIsEstar.
				if(TryFactoryPostDeterminerInflector(normalizedLastWord, lastToken.Tag, out inflector))
					yield return inflector;
				else if(TryFactoryPostNounAdjectiveInflector(normalizedLastWord, lastToken.Tag, out inflector))
					yield return inflector;
				else if(TryFactoryPostPrepositionVerbInflector(normalizedLastWord, lastToken.Tag, out inflector))
				{
					yield return inflector;
					needVerbInflection = false;
				}
				else if(TryFactoryPostHaberVerbInflector(normalizedLastWord, lastToken.Tag, out inflector))
				{
					yield return inflector;
					needVerbInflection = false;
				}
				else if(TryFactoryPostEstarVerbInflector(normalizedLastWord, lastToken.Tag, out inflector))
				{
					yield return inflector;
					needVerbInflection = false;
					lastWordIsEstar = true;
				}
				else if(TryFactoryPostVerbVerbInflector(normalizedLastWord, lastToken.Tag, out inflector))
				{
					yield return inflector;
					needVerbInflection = false;
				}
				// The parse covers the whole context; an empty result, which is also what a
				// parsing exception produces, ends prediction after any tag-based inflector.
				var parseTree = _treeParser.Parse(precedingContextTokens);
				if(parseTree.Count == 0)
					yield break;
				// Turns a subject tag into an adjective gender and number, so S3PF gives FP; any
				// gender letter other than F becomes M.
				Func<string, string> transformTag = subjectTag =>
				{
					return $"{(subjectTag[3] == 'F' ? 'F' : 'M')}{(subjectTag[2])}";
				};
				var lastWordIsSer = _spanishLanguageModel.IsSerForm(normalizedLastWord);
				// Spanish Subject Determiner Inflector
				var lastSubTree = parseTree[parseTree.Count - 1];
				// If the context ends in a subject, the subject's verb inflector is offered unless
				// a verb rule already fired. With las hermanas, tagged DA0FP0 and NCFP000, the
				// noun rule first offers adjective FP, and if the parser reduces the pair to one
				// S3PF subtree, the VIP3P inflector follows.
				if(lastSubTree.Tag[0] == 'S')
				{
					// if there is a preposition form before the subject, then the user wants the subject wrong on purpose
					if(needVerbInflection && TryFactorySubjectVerbInflection(lastSubTree, out inflector))
						yield return inflector;
					if(lastWordIsSer)
						yield return FactoryAllGenderAndQuantityAgreementInflector(lastSubTree.Tag[3], lastSubTree.Tag[2]);
				}
				else if(parseTree.Count > 1)
				{
					// For a subject followed by a verb, as in las hermanas son: after estar or
					// ser, the adjective inflector for the subject's gender and number is offered,
					// and after ser also the full agreement inflector.
					var nextToLast = parseTree[parseTree.Count - 2];
					if(nextToLast.Tag[0] == 'S' && lastSubTree.Tag[0] == 'V')
					{
						if(lastWordIsEstar | lastWordIsSer)
							yield return FactoryAdjectiveAgreementInflector(transformTag(nextToLast.Tag));
						if(lastWordIsSer)
							yield return FactoryAllGenderAndQuantityAgreementInflector(nextToLast.Tag[3], nextToLast.Tag[2]);
					}
					else if(nextToLast.Tag[0] == 'S' && lastSubTree.Tag[0] == 'R')
					{
						// A subject followed by a relative R subtree gets verb agreement with that
						// subject.
						if(TryFactorySubjectVerbInflection(nextToLast, out inflector))
							yield return inflector;
					}
					else if(parseTree.Count > 2)
					{
						// A subject, then R, then a verb, with the last word a ser form, gets
						// agreement with the subject three subtrees back.
						var aFew = parseTree[parseTree.Count - 3];
						if(aFew.Tag[0] == 'S' && nextToLast.Tag[0] == 'R' && lastSubTree.Tag[0] == 'V' && lastWordIsSer)
							yield return FactoryAllGenderAndQuantityAgreementInflector(aFew.Tag[3], aFew.Tag[2]);
					}
				}
			}
		}
		//
		//
		//
		//
		private class SpanishInflectionPredictorModel0 : SpanishInflectionPredictor
		{
			/// <summary>
			/// Uses the base rules unchanged; selected for every model key other than 1.
			/// </summary>
			public SpanishInflectionPredictorModel0(SpanishLanguageModel spanishLanguageModel) : base(spanishLanguageModel) { }
		}
		//
		//
		//
		//
		private class SpanishInflectionPredictorModel1 : SpanishInflectionPredictor
		{
			/// <summary>
			/// Model1 narrows verb handling to tokens whose key text is the VR or VIP3S form of a
			/// VERB lexeme.
			/// </summary>
			public SpanishInflectionPredictorModel1(SpanishLanguageModel spanishLanguageModel) : base(spanishLanguageModel) { }
			private static readonly IReadOnlyList<IPosSubclass> VerbKeyPosSubclasses = new List<IPosSubclass>
			{
				new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VR"),
				new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VIP3S"),
			};
			/// <summary>
			/// Unlike the base version there is no lemma check; only a token written as VR or VIP3S
			/// is inflected, so a word already in another person stays as it is.
			/// </summary>
			protected override IInflector FactoryConditionalVerbFormInflector(string verbPosSubclassName)
			{
				Func<WordToken, WordToken> func = wordToken =>
				{
					if(KeyTextIsForm(wordToken, "VERB", VerbKeyPosSubclasses))
					{
						var verbPosSubclass = new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", verbPosSubclassName);
						if(!wordToken.DictionaryInflect(verbPosSubclass, true))
							return null;
						return wordToken;
					}
					return null;
				};
				return new InlineAnonymousInflector(_spanishLanguageModel, new[] { "VERB" }, func);
			}
			/// <summary>
			/// Adjectives must be written as JMS to be inflected, whereas the base version accepts
			/// any adjective form.
			/// </summary>
			protected override IInflector FactoryAdjectiveAgreementInflector(string genderAndQuantity)
			{
				var adjFromPosSubclass = new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("ADJ", "JMS");
				var adjToPosSubclass = new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("ADJ", "J" + genderAndQuantity);
				var pronounPosSubclass = new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("PRONOUN", "P" + genderAndQuantity);
				var verbFromPosSubclass = new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VPMS");
				var verbToPosSubclass = new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VP" + genderAndQuantity);
				//
				Func<WordToken, WordToken> func = wordToken =>
				{
					if(TryInflectFrom(wordToken, adjFromPosSubclass, adjToPosSubclass))
						return wordToken;
					if(wordToken.DictionaryInflect(pronounPosSubclass, true))
						return wordToken;
					if(TryInflectFrom(wordToken, verbFromPosSubclass, verbToPosSubclass))
						return wordToken;
					return null;
				};
				return new InlineAnonymousInflector(_spanishLanguageModel, new[] { "ADJ", "VERB", "PRONOUN" }, func);
			}
			/// <summary>
			/// The same mapping as the base version, but the exclusion test uses the VR and VIP3S
			/// forms instead of the VERB lemma form.
			/// </summary>
			protected override IInflector FactoryAllGenderAndQuantityAgreementInflector(char gender, char quantity)
			{
				string quantityString, genderString;
				if(gender == 'N')
				{
					quantityString = $"M{quantity}";
					genderString = $"F{quantity}";
				}
				else
					quantityString = genderString = $"{gender}{quantity}";
				//
				IReadOnlyList<Tuple<IPosSubclass, IPosSubclass>> orderedMapping = new List<Tuple<IPosSubclass, IPosSubclass>>
				{
					new Tuple<IPosSubclass, IPosSubclass>(new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("ADJ", "JMS"), new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("ADJ", "J" + quantityString)),
					new Tuple<IPosSubclass, IPosSubclass>(new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VPMS"), new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("VERB", "VP" + quantityString)),
					new Tuple<IPosSubclass, IPosSubclass>(new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("PRONOUN", "PMS"), new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("PRONOUN", "P" + quantityString)),
					new Tuple<IPosSubclass, IPosSubclass>(new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("NOUN", "NMS"), new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("NOUN", "N" + quantityString)),
					new Tuple<IPosSubclass, IPosSubclass>(new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("NOUN", "NFS"), new Briteza.LanguageModel.Core.Impl.LanguageModel.PosSubclassImpl("NOUN", "N" + genderString))
				};
				Func<WordToken, WordToken> func = wordToken =>
				{
					if(KeyTextIsForm(wordToken, "VERB", VerbKeyPosSubclasses))
						return null;
					foreach(var posSubclassTuple in orderedMapping)
					{
						var fromPosSubclass = posSubclassTuple.Item1;
						var toPosSubclass = posSubclassTuple.Item2;
						bool matchedFromPosSubclass;
						TryInflectFrom(wordToken, fromPosSubclass, toPosSubclass, out matchedFromPosSubclass);
						if(matchedFromPosSubclass)
							return wordToken;
					}
					return null;
				};
				return new InlineAnonymousInflector(_spanishLanguageModel, new[] { "NOUN", "ADJ", "VERB" }, func);
			}
		}
		//
		//
		//
		//
		public class TreeParser
		{
			public TreeParser(SpanishLanguageModel spanishLanguageModel)
			{
				_spanishLanguageModel = spanishLanguageModel;
			}
			//
			public IReadOnlyList<TreeToken> Parse(IEnumerable<ITaggedToken> sentenceMorphemes)
			{
				// Preprocesses the tagged morphemes into parser tags and reduces them with
				// OrderedProductions; any exception during the call gives an empty list, which
				// GetPredictedInflectors treats as no parse.
				try
				{
					return Core.Impl.ScanningParser.Parse(Preprocess(sentenceMorphemes, _spanishLanguageModel.TokenNormalizer), OrderedProductions, i => "---", i => "---");
				}
				catch
				{
					return new List<TreeToken>();
				}
			}
			//
			public void Test()
			{
				// Runs the tokenizer, tagger and parser over fixed sample sentences, one growing
				// prefix at a time, and discards the results; nothing is returned or checked.
				var sentences = new List<string>{ "Las hermanas de mi padre son locas .",
																					"Los bomberos llevan camisas rojas .",
																					"Este verano quiero viajar en un barco .",
																					"Lo que me gustaría es viajar en un avión ."};
				foreach(var sentenceText in sentences)
				{
					var words = _spanishLanguageModel.Tokenizer.SentenceTokenize(sentenceText).Select(sentence => sentence.Select(t => new WordToken(t, _spanishLanguageModel)));
					foreach(var sentence in words)
					{
						// The tagged morphemes of each word token are flattened into one list per
						// sentence.
						var morphemes = sentence.SelectMany(wt => wt.TaggedMorphemes).ToList();
						for(var i = 0; i < morphemes.Count; ++i)
						{
							// Each prefix is tagged on its own before parsing, because Parse reads
							// each morpheme's Tag and prediction only sees preceding context.
							var morphemesStep = morphemes.Take(i + 1).ToList();
							_spanishLanguageModel.PosTagger.Tag(morphemesStep, false);
							var parseTree = Parse(morphemesStep);
							foreach(var treeToken in parseTree)
							{
							}
						}
					}
				}
			}
			//
			private static IEnumerable<ITaggedToken> Preprocess(IEnumerable<ITaggedToken> sentenceMorphemes, ITokenNormalizer tokenNormalizer)
			{
				// Turns tagger tags into parser tags. Morphemes that match no branch, such as
				// adverbs, participles, gerunds and pronouns other than the subject pronouns,
				// produce nothing and vanish from the parse.
				foreach(var morpheme in sentenceMorphemes)
				{
					var text = morpheme.Text;
					var tag = morpheme.Tag;
					// Punctuation
					if(tag[0] == 'F')
						yield return new TreeToken("F", text, null);
					// A determiner starts a third person subject
					else if(tag[0] == 'D')
					{
						// In determiner tags number sits at index 4 and gender at index 3, so
						// DA0FP0 gives S3PF; a gender letter other than F or M gives N.
						var quantity = tag[4] == 'P' ? 'P' : 'S';
						var gender = tag[3] == 'F' ? 'F' : tag[3] == 'M' ? 'M' : 'N';
						yield return new TreeToken("S3" + quantity + gender, text, null);
					}
					else if(tag[0] == 'N')
					{
						// Proper nouns
						if(tag[1] == 'P')
							yield return new TreeToken("S3SN", text, null);
						else
							yield return new TreeToken("S3" + tag[3] + tag[2], text, null);
					}
					else if(tag[0] == 'W')
						yield return new TreeToken("S3SM", text, null);
					else if(tag[0] == 'P' && tag[1] == 'R')
						yield return new TreeToken("R", text, null);
					// Prepositions
					else if(tag[0] == 'S')
						yield return new TreeToken("P", text, null);
					else if(tag[0] == 'A')
						yield return new TreeToken("A", text, null);
					// Verbs, except participles and gerunds
					else if(tag[0] == 'V' && tag[2] != 'P' && tag[2] != 'G')
					{
						// Participles (P) and gerunds (G) at index 2 never reach this point.
						// Letter N at index 2 gives VR; otherwise the tag becomes V plus the
						// person and number at indices 4 and 5, so VMIP3S0 gives V3S and mood and
						// tense are dropped.
						if(tag[2] == 'N')
							yield return new TreeToken("VR", text, null);
						else
							yield return new TreeToken("V" + tag.Substring(4, 2), text, null);
					}
					else
					{
						// Remaining tags are matched by text. Subject pronouns come first, with
						// yo, tú and usted defaulting to masculine and usted and ustedes counted
						// as third person. Conjunctions then split into Y for y or e, O for o or
						// u, and C for the rest.
						var normalizedText = tokenNormalizer.Normalize(text);
						string subjectTag;
						if(SubjectPronounMap.TryGetValue(normalizedText, out subjectTag))
							yield return new TreeToken(subjectTag, text, null);
						else if(tag[0] == 'C')
						{
							if(normalizedText.Equals("y") || normalizedText.Equals("e"))
								yield return new TreeToken("Y", text, null);
							else if(normalizedText.Equals("o") || normalizedText.Equals("u"))
								yield return new TreeToken("O", text, null);
							else
								yield return new TreeToken("C", text, null);
						}
					}
				}
			}
			//
			private static readonly Dictionary<string, string> SubjectPronounMap = new Dictionary<string, string>
			{
				{ "ella", "S3SF" },
				{ "ellas", "S3PF" },
				{ "él", "S3SM" },
				{ "ellos", "S3PM" },
				{ "nosotras", "S1PF" },
				{ "nosotros", "S1PM" },
				{ "tú", "S2SM" },
				{ "usted", "S3SM" },
				{ "ustedes", "S3PM" },
				{ "vosotras", "S2PF" },
				{ "vosotros", "S2PM" },
				{ "yo", "S1SM" },
			};
			/// <summary>
			/// Listed in this order. A subject next to an adjective keeps the subject tag. Two
			/// adjacent subjects merge into the first one's person and number, with gender M if
			/// either is M, else F if either is F, else N. Subjects joined by Y or O become plural:
			/// first person if either is first, otherwise third, so tú y él (S2SM, S3SM) gives
			/// S3PM. Adjacent verbs, or verbs around C, keep the first verb's tag. Verb-subject,
			/// verb-P-subject and subject-P-subject look one token further and refuse when that
			/// token is R. Subject-R-verb needs matching person. Two prepositions merge.
			/// </summary>
			private static readonly IReadOnlyList<ScanningParser.IProduction> OrderedProductions = new List<ScanningParser.IProduction>
			{
				new ScanningParser.InlineProduction(0, 2, 0, false, tokens =>
				{
					return (IsSubject(tokens[0]) && tokens[1].Tag[0] == 'A') ? new TreeToken(tokens[0].Tag, tokens) : null;
				}),
				// An adjective before the subject argument does not change the subject persondness
				new ScanningParser.InlineProduction(0, 2, 0, false, tokens => tokens[0].Tag[0] == 'A' && IsSubject(tokens[1]) ? new TreeToken(tokens[1].Tag, tokens) : null),
				// When there is a conjunction, their both Subjects coexist, ellos and ella, then the verb should be plural with the master gender of all subjects
				new ScanningParser.InlineProduction(0, 2, 0, false, tokens => IsSubject(tokens[0]) && IsSubject(tokens[1]) ?
								new TreeToken(tokens[0].Tag.Substring(0, 3) + (tokens[0].Tag[3] == 'M' || tokens[1].Tag[3] == 'M' ? 'M' : tokens[0].Tag[3] == 'F' || tokens[1].Tag[3] == 'F' ? 'F' : 'N'), tokens) : null),
				new ScanningParser.InlineProduction(0, 3, 0, false, tokens => IsSubject(tokens[0]) && tokens[1].Tag == "Y" && IsSubject(tokens[2]) ?
					new TreeToken(tokens[0].Tag[1] == '1' || tokens[2].Tag[1] == '1' ? ("S1P" + ((tokens[0].Tag[3] == 'M' || tokens[2].Tag[3] == 'M') ? 'M' : (tokens[0].Tag[3] == 'F' || tokens[2].Tag[3] == 'F') ? 'F' : 'N')) : ("S3P" + ((tokens[0].Tag[3] == 'M' || tokens[2].Tag[3] == 'M') ? 'M' : (tokens[0].Tag[3] == 'F' || tokens[2].Tag[3] == 'F') ? 'F' : 'N')), tokens) : null),
				new ScanningParser.InlineProduction(0, 3, 0, false, tokens => IsSubject(tokens[0]) && tokens[1].Tag == "O" && IsSubject(tokens[2]) ?
					new TreeToken(tokens[0].Tag[1] == '1' || tokens[2].Tag[1] == '1' ? ("S1P" + ((tokens[0].Tag[3] == 'M' || tokens[2].Tag[3] == 'M') ? 'M' : (tokens[0].Tag[3] == 'F' || tokens[2].Tag[3] == 'F') ? 'F' : 'N')) : ("S3P" + ((tokens[0].Tag[3] == 'M' || tokens[2].Tag[3] == 'M') ? 'M' : (tokens[0].Tag[3] == 'F' || tokens[2].Tag[3] == 'F') ? 'F' : 'N')), tokens) : null),
				// When there is a conjunction, their both Verbs coexist, the later affects the former
				new ScanningParser.InlineProduction(0, 2, 0, false, tokens => IsVerb(tokens[0]) && IsVerb(tokens[1]) ?
					new TreeToken(tokens[0].Tag, tokens) : null),
				new ScanningParser.InlineProduction(0, 3, 0, false, tokens => IsVerb(tokens[0]) && tokens[1].Tag == "C" && IsVerb(tokens[2]) ?
					new TreeToken(tokens[0].Tag, tokens) : null),
					//
					// Match subject and verb in same sentence level
				// From sentence, the first verb is the criterion for tag member inheritance, hence that needs to be ahead
				new ScanningParser.InlineProduction(0, 2, 1, false, tokens => IsVerb(tokens[0]) && IsSubject(tokens[1]) && tokens[2].Tag != "R"  ? new TreeToken(tokens[0].Tag, tokens.Take(2)) : null),
				new ScanningParser.InlineProduction(0, 3, 1, false, tokens => IsVerb(tokens[0]) && tokens[1].Tag == "P" && IsSubject(tokens[2]) && tokens[3].Tag != "R" ?
					new TreeToken(tokens[0].Tag, tokens.Take(3)) : null),
				new ScanningParser.InlineProduction(0, 3, 0, false, tokens => (IsSubject(tokens[0]) && (tokens[1].Tag == "R") && IsVerb(tokens[2]) && GetSubjectPerson(tokens[0].Tag) == GetVerbPerson(tokens[2].Tag)) ?
					new TreeToken(tokens[0].Tag, tokens) : null),
				new ScanningParser.InlineProduction(0, 3, 1, false, tokens => IsSubject(tokens[0]) && (tokens[1].Tag == "P") && IsSubject(tokens[2]) && tokens[3].Tag != "R" ?
					new TreeToken(tokens[0].Tag, tokens.Take(3)) : null),
					//
				// preposition at the end
				new ScanningParser.InlineProduction(0, 2, 0, false, tokens => tokens[0].Tag == "P" && tokens[1].Tag == "P" ? new TreeToken(tokens[0].Tag, tokens) : null)
			};
			//
			private static bool IsSubject(ITaggedToken token)
			{
				// Subject tags start with S, so S1SM through S3PN all qualify.
				return token.Tag[0] == 'S';
			}
			//
			private static bool IsVerb(ITaggedToken token)
			{
				// Any tag starting with V counts as a verb, VR included.
				return token.Tag[0] == 'V';
			}
			//
			private static string GetVerbPerson(string verbTag)
			{
				// Takes characters 1 and 2 of a verb tag, so V3S gives 3S; VR is only two
				// characters long and gives an empty string, so it never matches a subject.
				if(verbTag.Length <= 2)
					return string.Empty;
				return verbTag.Substring(1, 2);
			}
			/// <summary>
			/// S3PF gives 3P, which compares directly with the person and number taken from a verb
			/// tag.
			/// </summary>
			private static string GetSubjectPerson(string subjectTag)
			{
				if(subjectTag.Length <= 2)
					return string.Empty;
				return subjectTag.Substring(1, 2);
			}
			//
			private readonly SpanishLanguageModel _spanishLanguageModel;
		}
	}
}
