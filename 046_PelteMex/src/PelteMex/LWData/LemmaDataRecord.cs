/*
 * Stores one HeritageLemma in alternate stream 0 of a record with type ID 2032, the ID
 * DefinitionManager maps back to this class. Load returns false for a null lemma or a missing
 * stream; otherwise the result comes from the lemma's own Load or Save. Saving compresses with
 * ZipLib.
 */
using DataManager;

namespace PelteMex.LWData
{
  public class LemmaDataRecord : DataManager.DataRecord
  {
    public override int ObjectTypeID
    {
      get { return ObjectTypeId; }
    }
    
    
    public const int ObjectTypeId = 2032;

    const byte _currentVersion = 1;

    const int LEMMA_CORE_INDEX = 0;

    public LemmaDataRecord()
    {
    }

    public LemmaDataRecord(string name) :
      base(name)
    {
    }

    public bool LoadLemma(HeritageLemma lemma)
    {
      if (lemma == null)
        return false;

      AltStream altStream = GetAltStream(LEMMA_CORE_INDEX);
      if (altStream == null)
        return false;

      return altStream.Load(
        (reader, tag) =>
          {
            return lemma.Load(reader);
          }
        , null);
    }

    public bool SaveLemma(HeritageLemma lemma)
    {
      if (lemma == null)
        return false;

      return SaveSpecificAltStream(
        LEMMA_CORE_INDEX,
        (writer, tag) =>
          {
            return lemma.Save(writer);
          }
        , null
        , RecordCompressionEnum.ZipLib);
    }
  }
}
