/*
 * Builds small TagCore trees under TagClass roots and checks extended and composite names, the
 * joined description of a tag list, exact-match identity, and SortRule signs and text. PlainTag is
 * a minimal concrete Tag around a core, and Child adds parents in the order given.
 */
using Charity;
using Xunit;

namespace Program.Tests.PelteMex
{
    public class CharityTagTests
    {
        private sealed class PlainTag : Tag
        {
            public PlainTag(TagCore core) { TagCore = core; }
            public override Tag CreateReferenceCopy() => new PlainTag(TagCore);
        }

        /// <summary>
        /// The first parent passed in acts as the default parent, as the naming of Plural shows.
        /// </summary>
        private static TagCore Child(string name, params TagCore[] parents)
        {
            var core = new TagCore(name);
            foreach (var parent in parents)
                core.AddParent(parent);
            return core;
        }

        [Fact]
        public void ExtendedName_FollowsTheDefaultParentAndStarsTagsWithSeveralParents()
        {
            var voc = new TagClass("Voc", TagFocusEnum.Generic);
            var noun = Child("Noun", voc);
            var rel = Child("Rel", voc);
            var antonym = Child("Antonym", rel);
            var plural = Child("Plural", noun, rel);

            // The name is the class, a colon, then the path through default parents joined by "."
            // ("Voc:Rel.Antonym").
            Assert.Equal("Voc:Rel.Antonym", new PlainTag(antonym).GetExtendedName());
            // Plural has the parents Noun and Rel. The first one is followed, and "*" marks that
            // there are more parents.
            Assert.Equal("Voc:Noun.Plural*", new PlainTag(plural).GetExtendedName());
            // Limited to the Rel branch, the second parent is taken and the limit itself is not named.
            Assert.Equal("Plural", plural.GetCompositeName(rel));
        }

        [Fact]
        public void TagsDescription_SkipsTagsWithoutCoreAndNamesEmptyInput()
        {
            var voc = new TagClass("Voc", TagFocusEnum.Generic);
            var tags = new Tag[] { new PlainTag(Child("A", voc)), new PlainTag(null), new PlainTag(Child("B", voc)) };

            // A tag with a null core is skipped and the rest are joined with ", ". Both an empty
            // list and null give "<empty>".
            Assert.Equal("Voc:A, Voc:B", Tag.GetTagsDescription(tags));
            Assert.Equal("<empty>", Tag.GetTagsDescription(new Tag[0]));
            Assert.Equal("<empty>", Tag.GetTagsDescription(null));
        }

        [Fact]
        public void ExactMatch_ComparesCoresByReference()
        {
            var voc = new TagClass("Voc", TagFocusEnum.Generic);
            var core = Child("A", voc);

            Assert.True(new PlainTag(core).IsExactMatch(new PlainTag(core)));
            // A core with the same name and class, but a different instance, does not match.
            Assert.False(new PlainTag(core).IsExactMatch(new PlainTag(Child("A", voc))));
        }

        [Fact]
        public void SortRule_ReversingSwapsTheComparisonSignsAndNamesTheTagClass()
        {
            var form = new TagClass("Form", TagFocusEnum.Generic);
            var rule = new SortRule(Child("X", form), SortTypeEnum.TagClass);

            // By default LessThan is -1. Reversing swaps the signs, so LessThan becomes 1 and
            // GreaterThan becomes -1.
            Assert.Equal(-1, rule.LessThan);
            rule.IsReversed = true;
            Assert.Equal(1, rule.LessThan);
            Assert.Equal(-1, rule.GreaterThan);
            // A TagClass rule shows the class name, while an ExactTagCore rule shows the full tag
            // name, and a rule with no core reports Generic focus.
            Assert.Equal("TagClass Form", rule.ToString());
            Assert.Equal("ExactTagCore Form:X", new SortRule(rule.TagCore, SortTypeEnum.ExactTagCore).ToString());
            Assert.Equal(TagFocusEnum.Generic, new SortRule(SortTypeEnum.TagClass).TagFocus);
        }
    }
}
