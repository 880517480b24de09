/*
 * Builds lemma and lemma-cluster records for type IDs 2032 and 2033 when the base manager needs a
 * record, and passes every other type to the base.
 */
using DataManager;

namespace PelteMex.LWData
{
  public class DefinitionManager : DataManager.DataManager
  {
    protected override DataRecord CreateRecord(int objectType)
    {
      switch (objectType)
      {
        case LemmaDataRecord.ObjectTypeId:
          return new LemmaDataRecord();

        case LemmaClusterDataRecord.ObjectTypeId:
          return new LemmaClusterDataRecord();

        default:
          return base.CreateRecord(objectType);
      }
    }
  }
}
