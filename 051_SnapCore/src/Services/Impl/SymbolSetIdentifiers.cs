/*
 * Fixed GUIDs that identify symbol sets, one per region or display variant, shared as static
 * values so callers compare against the same identifiers. Each value is parsed once when the class
 * is first used.
 */
using System;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// The fields are static readonly rather than const because Guid is not a type C# allows as a
    /// compile-time constant.
    /// </summary>
    public static class SymbolSetIdentifiers
    {
        /// <summary>
        /// Unlike the fields after it, this one is named for a display variant rather than a
        /// country or region.
        /// </summary>
        public static readonly Guid PcsHighContrast = new Guid("B8E8BFFC-F771-4124-843E-3E26F339D254");
        public static readonly Guid PcsArabic = new Guid("0FDBA023-F57A-4221-A024-6222252EE434");
        public static readonly Guid PcsArgentina = new Guid("F0049F11-CE04-43F4-9867-63C22B9784B1");
        public static readonly Guid PcsAustralia = new Guid("9F633707-729D-4232-BAC8-699E5C7CDBA8");
        /// <summary>
        /// Guid parsing ignores letter case, so lower-case strings like this one give the same
        /// value as their upper-case form; equality between Guids compares values.
        /// </summary>
        public static readonly Guid PcsBrazil = new Guid("b5266884-31aa-4a2e-aac7-7a83d61f1180");
        public static readonly Guid PcsCanada = new Guid("fe320d7d-6cab-401d-9a9c-dba1af200291");
        public static readonly Guid PcsChile = new Guid("e29a07a2-ea71-40a4-af5c-59644d79fb3d");
        public static readonly Guid PcsChina = new Guid("03F5E087-3E17-450D-833B-65F2A2A23F67");
        public static readonly Guid PcsCzechRepublic = new Guid("FAEDCFFC-0D1C-45AD-B654-1565AFCC1CD6");
        public static readonly Guid PcsDenmark = new Guid("942a7edc-5737-41c2-b903-e144f258f72e");
        public static readonly Guid PcsFinland = new Guid("9704a19e-9783-43c9-9640-63afa4747395");
        public static readonly Guid PcsFrance = new Guid("a1859e4c-0632-4abd-be39-99e56cc64d75");
        public static readonly Guid PcsGermany = new Guid("a86c162a-e28a-485d-89d9-d34b21efbd7e");
        public static readonly Guid PcsIceland = new Guid("400B29F6-D57A-4B16-AFCF-3C3C18CB5C06");
        public static readonly Guid PcsIreland = new Guid("da52d8de-cae1-4f19-ba99-43731c9de471");
        public static readonly Guid PcsIsrael = new Guid("5fb9d912-49c6-4086-956c-503fcb99f1d3");
        public static readonly Guid PcsItaly = new Guid("8F284AE8-6629-4131-9FCC-6C333BCD0CDF");
        public static readonly Guid PcsJapan = new Guid("4D1253BE-9651-47C6-A44D-6026469FECFE");
        public static readonly Guid PcsLatvia = new Guid("7D461C36-F50C-4BB1-87FA-5BAD84FE01F1");
        public static readonly Guid PcsLithuania = new Guid("0DEBCDE4-8210-4C34-8D8A-43C2707EAE9B");
        public static readonly Guid PcsMexico = new Guid("cd679f54-69d9-4ca9-b336-bd1f33de9c9b");
        public static readonly Guid PcsNetherlands = new Guid("5c3df2dd-687f-408f-83b2-18d4ac2a2c1f");
        public static readonly Guid PcsNorway = new Guid("a815f5ad-dd07-4b35-b4b9-23f5c2f3e246");
        public static readonly Guid PcsPoland = new Guid("F920FB43-0AD0-41D7-9FE5-1FFD6E1C9843");
        public static readonly Guid PcsPortugal = new Guid("18edcf29-17c5-4293-9193-fdc5b625a76c");
        /// <summary>
        /// Scotland has its own identifier, distinct from PcsUk.
        /// </summary>
        public static readonly Guid PcsScotland = new Guid("7cdf3e42-784e-4cc1-bddc-5e2f8fe09e0a");
        public static readonly Guid PcsSlovenia = new Guid("935ce4d9-544f-4c02-84e4-46f06ef3275d");
        public static readonly Guid PcsSpain = new Guid("3ff89457-4f6d-4ef4-bc76-77e8743bc3fd");
        public static readonly Guid PcsSweden = new Guid("b957879a-60eb-4e85-b3c9-994d37e81cf6");
        public static readonly Guid PcsTurkey = new Guid("A307CD0D-3894-4832-9A68-B2D726EA5EA6");
        public static readonly Guid PcsUk = new Guid("5e4c5247-2dbc-4838-8805-26ea43e80490");
        /// <summary>
        /// PcsUkNewcastle and PcsUkWales are separate values, so a comparison with PcsUk alone will
        /// not match them.
        /// </summary>
        public static readonly Guid PcsUkNewcastle = new Guid("49eaba5f-abcb-40e5-aaf9-33b04980bd99");
        public static readonly Guid PcsUkWales = new Guid("DAA6475D-2177-4833-9520-DA9F92C39F97");
        public static readonly Guid PcsUkraine = new Guid("0160d2f3-58e5-429a-8150-85f1bec5928e");
    }
}
