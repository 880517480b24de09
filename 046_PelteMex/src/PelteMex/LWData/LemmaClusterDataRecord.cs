/*
 * Stores one HeritageLemmaCluster in alternate stream 0 of a record. Its type ID, 2033, is what
 * lets DefinitionManager recreate this class. Serialization is delegated to the cluster through
 * reader and writer callbacks, and saves are ZipLib-compressed.
 */
using DataManager;

namespace PelteMex.LWData
{
  public class LemmaClusterDataRecord : DataManager.DataRecord
  {
    public override int ObjectTypeID
    {
      get { return ObjectTypeId; }
    }
    
    
    public const int ObjectTypeId = 2033;

    const byte _currentVersion = 1;

    const int LEMMA_CORE_INDEX = 0;

    public LemmaClusterDataRecord()
    {
    }

    public LemmaClusterDataRecord(string name) :
      base(name)
    {
    }

    /// <summary>
    /// Returns a new cluster, or null when the stream is missing or the cluster's Load reports
    /// failure.
    /// </summary>
    public HeritageLemmaCluster LoadLemmaCluster()
    {
      var lemmaCluster = new HeritageLemmaCluster();
      if (LoadLemmaCluster(lemmaCluster))
        return lemmaCluster;

      return null;
    }

    public bool LoadLemmaCluster(HeritageLemmaCluster lemmaCluster)
    {
      if (lemmaCluster == null)
        return false;

      // Returns false before any read when stream 0 does not exist.
      AltStream altStream = GetAltStream(LEMMA_CORE_INDEX);
      if (altStream == null)
        return false;

      return altStream.Load(
        (reader, tag) =>
          {
            return lemmaCluster.Load(reader);
          }
        , null);

    }

    public bool SaveLemmaCluster(HeritageLemmaCluster lemmaCluster)
    {
      if (lemmaCluster == null)
        return false;

      return SaveSpecificAltStream(
        LEMMA_CORE_INDEX,
        (writer, tag) =>
          {
            return lemmaCluster.Save(writer);
          }
        , null
        , RecordCompressionEnum.ZipLib);

    }
  }
}
