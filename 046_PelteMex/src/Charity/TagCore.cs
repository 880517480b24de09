using System.Collections.Generic;

namespace Charity
{
    /// <summary>
    /// One node of the tag tree. A core may have several parents; the first one is its default
    /// parent. Composite names are written "Class:Parent.Child", as in "Form:X" or "Legacy:Label".
    /// </summary>
    public class TagCore : Tag
    {
        public string Name { get; set; }

        /// <summary>
        /// The family a library core is shown under.
        /// </summary>
        public string Style { get; set; }

        /// <summary>
        /// Set for category cores the user made, which are saved with the user's changes.
        /// </summary>
        public bool IsEditable { get; set; }

        public List<TagCore> Children { get; } = new List<TagCore>();

        public bool HasChildren => Children.Count > 0;

        /// <summary>
        /// The tokens registered through AddReference. SearchBoss browses by the tokens' own tags,
        /// which also covers tags added without a reference.
        /// </summary>
        private readonly List<Token> _references = new List<Token>();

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
            TagCore = this;
        }

        /// <summary>
        /// A core stands for itself wherever it is used as a tag.
        /// </summary>
        public override Tag CreateReferenceCopy()
        {
            return this;
        }

        public void AddParent(TagCore parent)
        {
            Parents.Add(parent);
            parent.Children.Add(this);
        }

        /// <summary>
        /// True for this core and every core below it.
        /// </summary>
        public bool IsWithin(TagCore ancestor)
        {
            return this == ancestor || GetParentLeadingTo(ancestor) != null;
        }

        /// <summary>
        /// The first core of the given name below this one, searched breadth first.
        /// </summary>
        public TagCore GetDescendant(string name)
        {
            Queue<TagCore> queue = new Queue<TagCore>(Children);
            while (queue.Count > 0)
            {
                TagCore core = queue.Dequeue();
                if (core.Name == name)
                    return core;
                foreach (TagCore child in core.Children)
                    queue.Enqueue(child);
            }
            return null;
        }

        /// <summary>
        /// Every core below this one, each once.
        /// </summary>
        public List<TagCore> GetTagCoreList()
        {
            List<TagCore> result = new List<TagCore>();
            Queue<TagCore> queue = new Queue<TagCore>(Children);
            while (queue.Count > 0)
            {
                TagCore core = queue.Dequeue();
                if (result.Contains(core))
                    continue;
                result.Add(core);
                foreach (TagCore child in core.Children)
                    queue.Enqueue(child);
            }
            return result;
        }

        public void AddReference(Token token, Tag tag, bool checkDuplicates)
        {
            if (!TagBoss.UseReferences)
                return;
            if (checkDuplicates && _references.Contains(token))
                return;
            _references.Add(token);
        }

        public void AddReference(TagReferenceType referenceType, Token token, Tag tag, bool checkDuplicates)
        {
            AddReference(token, tag, checkDuplicates);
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

        public new string GetExtendedName() { return GetCompositeName(); }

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
