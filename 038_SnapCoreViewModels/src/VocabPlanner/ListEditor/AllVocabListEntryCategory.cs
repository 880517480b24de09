/*
 * Builds the alphabetical category from every entry it is given, passing them to the base AddRange
 * sorted by entry text.
 */
using System.Collections.Generic;
using System.Linq;
using Snap.Core.EntityModel;

namespace Snap.Core.ViewModels.VocabPlanner.ListEditor
{
	public class AllVocabListEntryCategory : VocabListEntryCategory
	{
		public AllVocabListEntryCategory(IReadOnlyList<VocabListEntry> allEntries)
			: base("VocabListCategoryAlphabetical")
		{
			AddRange(allEntries.OrderBy(e => e.Text));
		}
	}
}
