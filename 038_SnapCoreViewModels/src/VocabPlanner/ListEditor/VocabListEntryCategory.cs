namespace Snap.Core.ViewModels.VocabPlanner.ListEditor;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using EntityModel;
using Locale;

/// <summary>
/// Each group is itself the observable list of its entries and an IGrouping keyed by a localization
/// key, so it can be bound directly as a group of a grouped list.
/// </summary>
public abstract class VocabListEntryCategory : ObservableCollection<VocabListEntry>, IGrouping<string, VocabListEntry>,
    ILocalizable
{
    private string _name;

    /// <summary>
    /// Initializes a new instance of the <see cref="VocabListEntryCategory"/> class.
    /// </summary>
    /// <param name="key">The key for the category.</param>
    protected VocabListEntryCategory(string key)
    {
        // Key is set before Localize, which looks it up to fill Name.
        Key = key;

        Localize();
    }

    /// <summary>
    /// Gets the name of the category.
    /// </summary>
    public string Name
    {
        get => _name;
        private set
        {
            if (string.Equals(_name, value, StringComparison.Ordinal))
            {
                return;
            }

            _name = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
        }
    }

    /// <summary>
    /// Gets the key for the category.
    /// </summary>
    public string Key { get; }

    /// <summary>
    /// Localize the string of the category.
    /// </summary>
    public void Localize()
    {
        // Name is re-read for Strings.Culture, so calling this after a culture change relabels the
        // group.
        Name = Localizer.Instance.Localize(Key, Strings.Culture);
    }

    /// <summary>
    /// Called when a new entry is added to the vocab list.
    /// </summary>
    /// <param name="entry">The added entry.</param>
    public virtual void OnEntryAdded(VocabListEntry entry)
    {
        Insert(FindInsertionIndex(entry), entry);
    }

    /// <summary>
    /// Called when an entry is removed from the vocab list.
    /// </summary>
    /// <param name="entry">The removed entry.</param>
    public virtual void OnEntryRemoved(VocabListEntry entry)
    {
        // Matched by Text, not by reference; only the first entry with that text is removed.
        VocabListEntry correspondingEntry = Items.FirstOrDefault(e => string.Equals(e.Text, entry.Text));
        if (correspondingEntry != null)
        {
            Remove(correspondingEntry);
        }
    }

    /// <summary>
    /// Finds the correct insertion index for the given entry based on the current ordering of the entries.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <returns>The insertion index.</returns>
    protected int FindInsertionIndex(VocabListEntry entry)
    {
        if (!this.Any())
        {
            return 0;
        }

        int i = 0;
        VocabListEntry current = this.ElementAtOrDefault(i);

        // A linear scan that keeps the group sorted by culture-aware string CompareTo. Equal text
        // goes after existing entries. For example, inserting "bat" into [apple, cat] returns 1.
        while (current != null && entry.Text.CompareTo(current.Text) >= 0)
        {
            i++;
            current = i < Count ? this.ElementAtOrDefault(i) : null;
        }

        return i;
    }

    /// <summary>
    /// Adds the given <paramref name="entries"/> into this entry category.
    /// </summary>
    /// <param name="entries">The entries to add.</param>
    protected void AddRange(IEnumerable<VocabListEntry> entries)
    {
        // Appends in the given order without sorting, raising one change notification per entry.
        foreach (VocabListEntry entry in entries)
        {
            Add(entry);
        }
    }
}
