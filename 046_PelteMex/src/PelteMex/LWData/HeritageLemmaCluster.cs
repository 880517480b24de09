// Stand-in for the heritage dictionary's lemma cluster records (their layout is not in the first commit): they can be neither read nor written.
using System;
using System.IO;

namespace PelteMex.LWData
{
  /// <summary>
  /// A group of heritage dictionary entries, stored in a LemmaClusterDataRecord. Its record
  /// layout is not known here, so it can be neither read nor written.
  /// </summary>
  public class HeritageLemmaCluster
  {
    public bool Load(BinaryReader reader)
    {
      throw new NotSupportedException("Heritage lemma cluster records cannot be read: their layout is unknown.");
    }

    public bool Save(BinaryWriter writer)
    {
      throw new NotSupportedException("Heritage lemma cluster records cannot be written: their layout is unknown.");
    }
  }
}
