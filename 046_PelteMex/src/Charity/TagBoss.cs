// Stand-in for the reader of the vendor's tag definition files (their layout is not in the first commit): the tag files cannot be read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace Charity
{
    /// <summary>
    /// Holds the tag tree: one TagClass per root, found by composite name ("Class:A\B", or with
    /// "." between the parts as TagCore.GetCompositeName writes them).
    /// </summary>
    public class TagBoss
    {
        public static TagBoss Instance { get; } = new TagBoss();

        /// <summary>
        /// When set, tag cores keep the list of tokens tagged with them.
        /// </summary>
        public static bool UseReferences { get; set; } = true;

        public static bool UseKeysForXML { get; set; }

        public static bool UseKeysForBinary { get; set; }

        public static bool UseRigorousTagChecks { get; set; }

        private readonly Dictionary<string, TagClass> _tagClasses = new Dictionary<string, TagClass>();

        public TagClass CategoryTagClass => GetOrCreateTagClass("Category");

        public TagClass GenericTagClass => GetOrCreateTagClass("Generic");

        public TagClass GetTagClass(string name)
        {
            TagClass tagClass;
            _tagClasses.TryGetValue(name, out tagClass);
            return tagClass;
        }

        /// <summary>
        /// Returns null when the class or any part of the path is missing.
        /// </summary>
        public TagCore GetTagCore(string compositeName)
        {
            return FindTagCore(compositeName, false);
        }

        /// <summary>
        /// Returns the core, creating the class and any missing part of the path.
        /// </summary>
        public TagCore CreateTagCore(string compositeName)
        {
            return FindTagCore(compositeName, true);
        }

        private TagCore FindTagCore(string compositeName, bool create)
        {
            if (string.IsNullOrEmpty(compositeName))
                return null;
            int colon = compositeName.IndexOf(':');
            string className = colon < 0 ? compositeName : compositeName.Substring(0, colon);
            TagCore core = create ? GetOrCreateTagClass(className) : GetTagClass(className);
            if (core == null || colon < 0)
                return core;

            foreach (string name in compositeName.Substring(colon + 1).Split(new[] { '\\', '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                TagCore child = core.Children.Find(c => c.Name == name);
                if (child == null)
                {
                    if (!create)
                        return null;
                    child = new TagCore(name);
                    child.AddParent(core);
                }
                core = child;
            }
            return core;
        }

        private TagClass GetOrCreateTagClass(string name)
        {
            TagClass tagClass = GetTagClass(name);
            if (tagClass == null)
            {
                tagClass = new TagClass(name, TagFocusEnum.Generic);
                _tagClasses.Add(name, tagClass);
            }
            return tagClass;
        }

        /// <summary>
        /// No key dictionary is loaded here (see LoadKeysFromBinary), so there is nothing to clear.
        /// </summary>
        public void ClearKeyDictionary()
        {
        }

        public void LoadTagDefinitionsFromBinary(string name, ILanguageFileProvider provider)
        {
            throw new NotSupportedException("The tag definition file " + name + " cannot be read: its layout is unknown.");
        }

        public void LoadTagDefinitionsFromXML(string name, ILanguageFileProvider provider)
        {
            throw new NotSupportedException("The tag definition file " + name + " cannot be read: its layout is unknown.");
        }

        public void SaveKeysToXML(XmlWriter writer)
        {
            throw new NotSupportedException("Tag keys cannot be written: their layout is unknown.");
        }

        public void LoadKeyFromXML(XmlReader reader)
        {
            throw new NotSupportedException("Tag keys cannot be read: their layout is unknown.");
        }

        public void SaveKeysToBinary(BinaryWriter writer, int version)
        {
            throw new NotSupportedException("Tag keys cannot be written: their layout is unknown.");
        }

        public void LoadKeysFromBinary(BinaryReader reader, int version)
        {
            throw new NotSupportedException("Tag keys cannot be read: their layout is unknown.");
        }

        public static void SaveTagsToBinary(BinaryWriter writer, int version, Tag[] tags)
        {
            throw new NotSupportedException("Tag records cannot be written: their layout is unknown.");
        }

        public Tag[] LoadTagsFromBinary(BinaryReader reader, int version)
        {
            throw new NotSupportedException("Tag records cannot be read: their layout is unknown.");
        }
    }
}
