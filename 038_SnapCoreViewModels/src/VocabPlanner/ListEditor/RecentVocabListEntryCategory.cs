/*
 * Builds the category of entries flagged Recent, sorted by text, and passes later-added entries on
 * to the base OnEntryAdded only when they are flagged Recent.
 */
using System.Collections.Generic;
using System.Linq;
using Snap.Core.EntityModel;

namespace Snap.Core.ViewModels.VocabPlanner.ListEditor
{
	public class RecentVocabListEntryCategory : VocabListEntryCategory
	{
		public RecentVocabListEntryCategory(IReadOnlyList<VocabListEntry> allEntries)
			: base("VocabListCategoryRecent")
		{
			AddRange(allEntries.Where(e => e.Recent).ToList().OrderBy(e => e.Text));
		}

		public override void OnEntryAdded(VocabListEntry entry)
		{
			if (!entry.Recent)
			{
				return;
			}

			base.OnEntryAdded(entry);
		}
	}
}
