/*
 * Builds the category of entries whose Valid flag is false, sorted by text, and passes later-added
 * entries on to the base OnEntryAdded only while they are still invalid.
 */
using System.Collections.Generic;
using System.Linq;
using Snap.Core.EntityModel;

namespace Snap.Core.ViewModels.VocabPlanner.ListEditor
{
	public class InvalidVocabListEntryCategory : VocabListEntryCategory
	{
		public InvalidVocabListEntryCategory(IReadOnlyList<VocabListEntry> allEntries)
			: base("VocabListCategoryMissing")
		{
			AddRange(allEntries.Where(e => !e.Valid).ToList().OrderBy(e => e.Text));
		}

		public override void OnEntryAdded(VocabListEntry entry)
		{
			if (entry.Valid)
			{
				return;
			}

			base.OnEntryAdded(entry);
		}
	}
}
