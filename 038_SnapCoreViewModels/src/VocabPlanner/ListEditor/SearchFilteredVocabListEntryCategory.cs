using System;
using System.Collections.Generic;
using Snap.Core.EntityModel;

namespace Snap.Core.ViewModels.VocabPlanner.ListEditor
{
	public class SearchFilteredVocabListEntryCategory : VocabListEntryCategory
	{
		private readonly Func<VocabListEntry, bool> _shouldContainEntry;

		/// <summary>
		/// The initial entries are taken as already filtered. The predicate only screens entries
		/// added later.
		/// </summary>
		public SearchFilteredVocabListEntryCategory(IReadOnlyList<VocabListEntry> searchFilteredEntries, Func<VocabListEntry,bool> shouldAddEntryFunc)
			: base("VocabListCategorySearchResults")
		{
			_shouldContainEntry = shouldAddEntryFunc;
			AddRange(searchFilteredEntries);
		}

		public override void OnEntryAdded(VocabListEntry entry)
		{
			if (!_shouldContainEntry(entry))
			{
				return;
			}

			base.OnEntryAdded(entry);
		}
		
		/// <summary>
		/// Updates the set of vocab list entries stored in this category.  This is used as an optimization to prevent continually updating
		/// the underlying observable collection one entry at a time, resulting in excessive filter events that would increase the workload
		/// on expensive vocab list sorters.
		/// </summary>
		/// <param name="entries">The entries to add in.</param>
		public void UpdateEntries(IEnumerable<VocabListEntry> entries)
		{
			// Replaces the whole contents in one pass, and the predicate is not applied to these
			// entries.
			Clear();
			AddRange(entries);
		}
	}
}
