// Stand-in for the heritage dictionary's lemma records (their layout is not in the first commit): they can be neither read nor written.
using System;
using System.IO;

namespace PelteMex.LWData
{
  /// <summary>
  /// One entry of the heritage dictionary, stored in a LemmaDataRecord. Its record layout is not
  /// known here, so it can be neither read nor written.
  /// </summary>
  public class HeritageLemma
  {
    public bool Load(BinaryReader reader)
    {
      throw new NotSupportedException("Heritage lemma records cannot be read: their layout is unknown.");
    }

    public bool Save(BinaryWriter writer)
    {
      throw new NotSupportedException("Heritage lemma records cannot be written: their layout is unknown.");
    }
  }
}
