using System.Collections.Generic;

namespace Charity
{
    /// <summary>
    /// One node of the tag tree. A core may have several parents; the first one is its default
    /// parent. Composite names are written "Class:Parent.Child", as in "Form:X" or "Legacy:Label".
    /// </summary>
    public class TagCore
    {
        public string Name { get; set; }

        /// <summary>
        /// Position of the core within its containing space.
        /// </summary>
        public int Index { get; set; }

        public List<TagCore> Parents { get; } = new List<TagCore>();

        public int ParentCount => Parents.Count;

        public TagCore DefaultParent => Parents.Count > 0 ? Parents[0] : null;

        /// <summary>
        /// The class at the root of the branch this core belongs to.
        /// </summary>
        public TagClass TagClass
        {
            get
            {
                TagCore core = this;
                while (core != null && !(core is TagClass))
                    core = core.DefaultParent;
                return (TagClass)core;
            }
        }

        public TagCore(string name)
        {
            Name = name;
        }

        public void AddParent(TagCore parent)
        {
            Parents.Add(parent);
        }

        public string GetCompositeName() { return GetCompositeName(null, TagNameTypeEnum.Full); }

        public string GetCompositeName(TagNameTypeEnum nameType) { return GetCompositeName(null, nameType); }

        public string GetCompositeName(TagCore limitTagCore) { return GetCompositeName(limitTagCore, TagNameTypeEnum.Full); }

        /// <summary>
        /// Walks up through the default parents, or, when limitTagCore is given, through the
        /// parents that lead back to it. The limit itself is not named; the class is named with a
        /// colon when the walk reaches it.
        /// </summary>
        public string GetCompositeName(TagCore limitTagCore, TagNameTypeEnum nameType)
        {
            if (this is TagClass)
                return Name;

            List<string> names = new List<string>();
            TagCore core = this;
            while (core != null && !(core is TagClass) && core != limitTagCore)
            {
                names.Insert(0, core.Name);
                core = limitTagCore == null ? core.DefaultParent : core.GetParentLeadingTo(limitTagCore);
            }

            string path = string.Join(".", names);
            if (core is TagClass && core != limitTagCore)
                return core.Name + ":" + path;
            return path;
        }

        public string GetExtendedName() { return GetCompositeName(); }

        /// <summary>
        /// Returns the parent whose branch reaches target, or null when none does.
        /// </summary>
        private TagCore GetParentLeadingTo(TagCore target)
        {
            foreach (TagCore parent in Parents)
            {
                if (parent == target || parent.GetParentLeadingTo(target) != null)
                    return parent;
            }
            return null;
        }
    }
}
