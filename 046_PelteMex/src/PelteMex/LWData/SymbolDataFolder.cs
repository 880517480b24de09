using System.Collections.Generic;

namespace PelteMex.LWData
{
  /// <summary>
  /// The folder of one symbol library: its description and its records (symbols, language data).
  /// </summary>
  public class SymbolDataFolder : DataManager.DataFolder
  {
    public SymbolDataFolder(string name, bool isReadOnly) : base(name)
    {
      IsReadOnly = isReadOnly;
    }

    public SymbolDataManager SymbolManager { get; set; }
    public bool IsReadOnly { get; set; }
    public bool IsOutdated { get; set; }
    public string FamilyName { get; set; }
    public string LibraryName { get; set; }
    public int LibraryVersion { get; set; }
    public string LibraryStamp { get; set; }
    public string LibraryDescription { get; set; }
    public List<string> CompositeNameList { get; set; } = new List<string>();

    public void Rename(string name)
    {
      Name = name;
    }
  }
}
