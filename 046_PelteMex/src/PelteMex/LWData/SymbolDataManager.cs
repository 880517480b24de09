// Stand-in for the reader of the vendor's symbol library files (their layout is not in the first commit): an existing library file cannot be opened.
using System;
using System.Collections.Generic;
using System.IO;

namespace PelteMex.LWData
{
  /// <summary>
  /// One symbol library file. The library file layout is unknown here, so files cannot be
  /// opened; a library made in memory (LanguageBoss.AddUserLibrary) holds its folder and records.
  /// </summary>
  public class SymbolDataManager
  {
    /// <summary>
    /// Players look for symbols in the folder where the last one was found first.
    /// </summary>
    public static bool UseLastFoundSymbolFolder { get; set; }

    public DataManager.DataFolder RootFolder { get; set; }

    public SymbolDataFolder SymbolFolder { get; set; }

    public bool IsReadOnly => SymbolFolder == null || SymbolFolder.IsReadOnly;
    public string FamilyName => SymbolFolder?.FamilyName;
    public string LibraryName => SymbolFolder?.LibraryName;
    public string DisplayName => SymbolFolder?.LibraryName;
    public List<string> CompositeNameList => SymbolFolder == null ? new List<string>() : SymbolFolder.CompositeNameList;

    /// <summary>
    /// True when the library settings switch one of the library's names on, the same test
    /// LanguageBoss.UpdateLibraryList filters by.
    /// </summary>
    public bool IsActive
    {
      get
      {
        Dictionary<string, bool> librarySettings = LWDataManager.LanguageManager.GetLibrarySettings();
        foreach (string compositeName in CompositeNameList)
          if (librarySettings.ContainsKey(compositeName) && librarySettings[compositeName])
            return true;
        return false;
      }
    }

    /// <summary>
    /// The number of symbol records in the library's folder.
    /// </summary>
    public int SymbolCount
    {
      get
      {
        int count = 0;
        if (SymbolFolder != null)
          foreach (DataManager.DataRecord record in SymbolFolder.Records)
            if (record is SymbolDataRecord)
              count++;
        return count;
      }
    }

    public void Open(Stream stream, FileAccess access)
    {
      stream?.Dispose();
      throw new NotSupportedException("Symbol library files cannot be read: their layout is unknown.");
    }

    /// <summary>
    /// A library file that already exists cannot be read; a new one starts empty in memory.
    /// </summary>
    public void Open(string fileName)
    {
      if (File.Exists(fileName))
        throw new NotSupportedException("The symbol library " + fileName + " cannot be read: its layout is unknown.");
    }

    public void Close()
    {
    }

    /// <summary>
    /// Nothing to repair in a library held in memory.
    /// </summary>
    public void TryRecoverFromCorruption()
    {
    }

    /// <summary>
    /// The symbol record of the identifier in this library's folder, or null.
    /// </summary>
    public SymbolDataRecord GetSymbolRecord(string identifier)
    {
      SymbolDataRecord record = SymbolFolder?.GetRecord(identifier) as SymbolDataRecord;
      if (record != null)
        record.DataManager = this;
      return record;
    }
  }
}
