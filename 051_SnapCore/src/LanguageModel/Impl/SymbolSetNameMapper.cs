/*
 * Maps each known symbol set, identified by a GUID, to two string keys: a display name key and a
 * description key. The table is a static dictionary filled by a collection initializer when the
 * class is first used. Both lookups read it with TryGetValue and return string.Empty for any GUID
 * not listed. The prefix field and the table are public, writable static members, so a change made
 * by any caller applies to the whole process.
 */
using System;
using System.Collections.Generic;

namespace Snap.Core.LanguageModel.Impl
{
    public static class SymbolSetNameMapper
    {
        // All names should have the same prefix for lookup in the code
        public static string PCSCountriesSetPrefix = "PCSCountries";
        
        /// <summary>
        /// Item1 holds the name key and Item2 the description key. The Guid constructor accepts hex
        /// digits in either case and keys compare by value, so the mixed-case literals below need
        /// no normalising. An entry whose GUID is already present makes the initializer throw,
        /// which shows up as a TypeInitializationException on first use of the class. Most keys
        /// pair a set name with _NameKey and _DescKey, but the all-countries entry's description
        /// key ends in _DescKey2. Two entries in the Countries group also do not start with
        /// PCSCountriesSetPrefix, so neither suffix nor prefix reliably derives a key.
        /// </summary>
        public static Dictionary<Guid, Tuple<string, string>> SymbolSetMapper = new Dictionary<Guid, Tuple<string, string>>
        {
            // Misc
            { new Guid("7a1a3c6f-2d73-43a5-b4a6-852cb0862e7a"), new Tuple<string, string>("SnapExtendedSymbols_NameKey", "SnapExtendedSymbols_DescKey") },
            { new Guid("b8e8bffc-f771-4124-843e-3e26f339d254"), new Tuple<string, string>("PCSHighContrastSymbols_NameKey", "PCSHighContrastSymbols_DescKey") },
            { new Guid("a8871e1d-8436-4f24-825b-7b9eb7507505"), new Tuple<string, string>("PCSSignLanguageSymbols_NameKey", "PCSSignLanguageSymbols_DescKey") },
            { new Guid("61297220-875d-4f56-b9b2-11d1015d2d6b"), new Tuple<string, string>("PCSSafeguardSymbols_NameKey", "PCSSafeguardSymbols_DescKey") },
            
            // Countries
            { new Guid("F0049F11-CE04-43F4-9867-63C22B9784B1"), new Tuple<string, string>("PCSCountriesArgentina_NameKey", "PCSCountriesArgentina_DescKey") },
            { new Guid("9f633707-729d-4232-bac8-699e5c7cdba8"), new Tuple<string, string>("PCSCountriesAustralia_NameKey", "PCSCountriesAustralia_DescKey") },
            { new Guid("e1026589-f51c-446e-bd64-898f5cf6209b"), new Tuple<string, string>("PCSCountriesAustria_NameKey", "PCSCountriesAustria_DescKey") },
            { new Guid("b5266884-31aa-4a2e-aac7-7a83d61f1180"), new Tuple<string, string>("PCSCountriesBrazil_NameKey", "PCSCountriesBrazil_DescKey") },
            { new Guid("fe320d7d-6cab-401d-9a9c-dba1af200291"), new Tuple<string, string>("PCSCountriesCanada_NameKey", "PCSCountriesCanada_DescKey") },
            { new Guid("e29a07a2-ea71-40a4-af5c-59644d79fb3d"), new Tuple<string, string>("PCSCountriesChile_NameKey", "PCSCountriesChile_DescKey") },
            { new Guid("faedcffc-0d1c-45ad-b654-1565afcc1cd6"), new Tuple<string, string>("PCSCountriesCzechia_NameKey", "PCSCountriesCzechia_DescKey") },
            { new Guid("942a7edc-5737-41c2-b903-e144f258f72e"), new Tuple<string, string>("PCSCountriesDenmark_NameKey", "PCSCountriesDenmark_DescKey") },
            { new Guid("9704a19e-9783-43c9-9640-63afa4747395"), new Tuple<string, string>("PCSCountriesFinland_NameKey", "PCSCountriesFinland_DescKey") },
            { new Guid("a1859e4c-0632-4abd-be39-99e56cc64d75"), new Tuple<string, string>("PCSCountriesFrance_NameKey", "PCSCountriesFrance_DescKey") },
            { new Guid("a86c162a-e28a-485d-89d9-d34b21efbd7e"), new Tuple<string, string>("PCSCountriesGermany_NameKey", "PCSCountriesGermany_DescKey") },
            { new Guid("1f14af98-de46-49c7-a0e1-e86c05abe676"), new Tuple<string, string>("PCSCountriesHungary_NameKey", "PCSCountriesHungary_DescKey") },
            { new Guid("400b29f6-d57a-4b16-afcf-3c3c18cb5c06"), new Tuple<string, string>("PCSCountriesIceland_NameKey", "PCSCountriesIceland_DescKey") },
            { new Guid("abb4671b-1baa-47b6-b3a9-84e75f6120f8"), new Tuple<string, string>("PCSCountriesIndia_NameKey", "PCSCountriesIndia_DescKey") },
            { new Guid("da52d8de-cae1-4f19-ba99-43731c9de471"), new Tuple<string, string>("PCSCountriesIreland_NameKey", "PCSCountriesIreland_DescKey") },
            { new Guid("5fb9d912-49c6-4086-956c-503fcb99f1d3"), new Tuple<string, string>("PCSCountriesIsrael_NameKey", "PCSCountriesIsrael_DescKey") },
            { new Guid("8f284ae8-6629-4131-9fcc-6c333bcd0cdf"), new Tuple<string, string>("PCSCountriesItaly_NameKey", "PCSCountriesItaly_DescKey") },
            { new Guid("4d1253be-9651-47c6-a44d-6026469fecfe"), new Tuple<string, string>("PCSCountriesJapan_NameKey", "PCSCountriesJapan_DescKey") },
            { new Guid("fcbfde27-6778-4dbc-972a-a984fa1e3413"), new Tuple<string, string>("PCSCountriesMalaysia_NameKey", "PCSCountriesMalaysia_DescKey") },
            { new Guid("cd679f54-69d9-4ca9-b336-bd1f33de9c9b"), new Tuple<string, string>("PCSCountriesMexico_NameKey", "PCSCountriesMexico_DescKey") },
            { new Guid("5c3df2dd-687f-408f-83b2-18d4ac2a2c1f"), new Tuple<string, string>("PCSCountriesNetherlands_NameKey", "PCSCountriesNetherlands_DescKey") },
            { new Guid("ec7add9e-a7ba-4329-b78b-753350730964"), new Tuple<string, string>("PCSCountriesNewZealand_NameKey", "PCSCountriesNewZealand_DescKey") },
            { new Guid("a815f5ad-dd07-4b35-b4b9-23f5c2f3e246"), new Tuple<string, string>("PCSCountriesNorway_NameKey", "PCSCountriesNorway_DescKey") },
            { new Guid("f920fb43-0ad0-41d7-9fe5-1ffd6e1c9843"), new Tuple<string, string>("PCSCountriesPoland_NameKey", "PCSCountriesPoland_DescKey") },
            { new Guid("85060B74-21EF-4D25-9AA2-B1D9BE26D84D"), new Tuple<string, string>("PCSCountriesRussia_NameKey", "PCSCountriesRussia_DescKey") },
            { new Guid("7cdf3e42-784e-4cc1-bddc-5e2f8fe09e0a"), new Tuple<string, string>("PCSCountriesScotland_NameKey", "PCSCountriesScotland_DescKey") },
            { new Guid("3ff89457-4f6d-4ef4-bc76-77e8743bc3fd"), new Tuple<string, string>("PCSCountriesSpain_NameKey", "PCSCountriesSpain_DescKey") },
            { new Guid("b957879a-60eb-4e85-b3c9-994d37e81cf6"), new Tuple<string, string>("PCSCountriesSweden_NameKey", "PCSCountriesSweden_DescKey") },
            { new Guid("5e4c5247-2dbc-4838-8805-26ea43e80490"), new Tuple<string, string>("PCSCountriesUK_NameKey", "PCSCountriesUK_DescKey") },
            { new Guid("49eaba5f-abcb-40e5-aaf9-33b04980bd99"), new Tuple<string, string>("PCSCountriesUK_Newcastle_NameKey", "PCSCountriesUK_Newcastle_DescKey") },
            { new Guid("71130c83-1357-4a17-866d-088b6bc74c14"), new Tuple<string, string>("PCSCountriesAll_NameKey", "PCSCountriesAll_DescKey2") },
            { new Guid("241BC587-CB6A-46A0-BAEC-A5277C944C7F"), new Tuple<string, string>("SnapAphasiaPhotos_NameKey", "SnapAphasiaPhotos_DescKey") },
            { new Guid("7B8F38D3-0A05-45DB-A0B7-376C14FB8E24"), new Tuple<string, string>("BoardmakerSymbols_NameKey", "BoardmakerSymbols_DescKey") },
            { new Guid("DAA6475D-2177-4833-9520-DA9F92C39F97"), new Tuple<string, string>("PCSCountriesWales_NameKey", "PCSCountriesWales_DescKey") },
            { new Guid("03F5E087-3E17-450D-833B-65F2A2A23F67"), new Tuple<string, string>("PCSCountriesChina_NameKey", "PCSCountriesChina_DescKey") },
            { new Guid("0FDBA023-F57A-4221-A024-6222252EE434"), new Tuple<string, string>("PCSCountriesArabic_NameKey", "PCSCountriesArabic_DescKey") },
            { new Guid("71E700F2-C93A-4F7C-A9AB-A5D1264EA2A1"), new Tuple<string, string>("PCSCountriesBelgium_NameKey", "PCSCountriesBelgium_DescKey") },
            { new Guid("A307CD0D-3894-4832-9A68-B2D726EA5EA6"), new Tuple<string, string>("PCSCountriesTurkey_NameKey", "PCSCountriesTurkey_DescKey") },
            { new Guid("935ce4d9-544f-4c02-84e4-46f06ef3275d"), new Tuple<string, string>("PCSCountriesSlovenia_NameKey", "PCSCountriesSlovenia_DescKey") },
            { new Guid("0160d2f3-58e5-429a-8150-85f1bec5928e"), new Tuple<string, string>("PCSCountriesUkraine_NameKey", "PCSCountriesUkraine_DescKey") },
            { new Guid("f05ca23b-2019-473e-b357-d1b36dc9f207"), new Tuple<string, string>("PCSCountriesBulgaria_NameKey", "PCSCountriesBulgaria_DescKey") },
            { new Guid("c7d92f08-0315-4ef1-a8bd-4b248bd78cbc"), new Tuple<string, string>("PCSCountriesEstonia_NameKey", "PCSCountriesEstonia_DescKey") },
            { new Guid("18edcf29-17c5-4293-9193-fdc5b625a76c"), new Tuple<string, string>("PCSCountriesPortugal_NameKey", "PCSCountriesPortugal_DescKey") }, 
            { new Guid("7D461C36-F50C-4BB1-87FA-5BAD84FE01F1"), new Tuple<string, string>("PCSCountriesLatvia_NameKey", "PCSCountriesLatvia_DescKey") }, 
            { new Guid("0DEBCDE4-8210-4C34-8D8A-43C2707EAE9B"), new Tuple<string, string>("PCSCountriesLithuania_NameKey", "PCSCountriesLithuania_DescKey") }, 
            { new Guid("e6bf064b-be02-42ed-b14f-fa0b979b38db"), new Tuple<string, string>("PCSCountriesSouthAfrica_NameKey", "PCSCountriesSouthAfrica_DescKey") },
        };

        /// <summary>
        /// Returns Item1 for a listed GUID. The tuple is read only when TryGetValue succeeded, so
        /// an unlisted GUID never reaches the null default left in key.
        /// </summary>
        public static string GetDisplayNameKey(Guid symbol)
        {
            // TryGetValue avoids the KeyNotFoundException that the indexer would throw for an
            // unlisted GUID.
            var symbolQuery = SymbolSetMapper.TryGetValue(symbol, out var key);

            return symbolQuery ? key.Item1 : string.Empty;
        }

         /// <summary>
         /// Same lookup as GetDisplayNameKey, returning Item2 instead; each method does its own
         /// dictionary lookup.
         /// </summary>
         public static string GetDescriptionKey(Guid symbol)
        {
            var symbolQuery = SymbolSetMapper.TryGetValue(symbol, out var key);

            return symbolQuery ? key.Item2 : string.Empty;
        }
    }
}
