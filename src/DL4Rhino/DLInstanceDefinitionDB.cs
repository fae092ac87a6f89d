/*
 * Caches one DLMTGeometry per instance definition, so a block definition is converted through the
 * collector only once. Later lookups of the same definition return the same geometry object.
 */
using System.Collections.Generic;
using Rhino.DocObjects;

namespace DL4Rhino
{
  public class DLInstanceDefinitionDB
  {
    private DLCollect mCollector;
    private Dictionary<InstanceDefinition, DLMTGeometry> mMapDef2MTGeometry = new Dictionary<InstanceDefinition, DLMTGeometry>();

    public DLInstanceDefinitionDB(DLCollect inCollector)
    {
      mCollector = inCollector;
    }

    public DLMTGeometry GetDefinition(InstanceDefinition inDefinition)
    {
      DLMTGeometry dlmtGeometry;
      // On a miss, the geometry is built before it is stored, so a failing AddDefinition leaves no
      // entry behind.
      if (!mMapDef2MTGeometry.TryGetValue(inDefinition, out dlmtGeometry))
      {
        dlmtGeometry = new DLMTGeometry();
        dlmtGeometry.AddDefinition(mCollector, inDefinition);
        mMapDef2MTGeometry.Add(inDefinition, dlmtGeometry);
      }
      return dlmtGeometry;
    }
  }
}
