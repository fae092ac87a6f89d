/*
 * Turns the objects of a Rhino document into nodes and meshes for the native synchronizer reached
 * through mDocSync.mSynchronizer. The constructor sets up the instance-definition and material
 * databases and takes one snapshot of the active viewport and its display attributes.
 * CollectObjects registers a data node for each visible, non-deleted object, keyed by its Id,
 * layer guid, definition guid and timestamp. CollectObject then converts one object's geometry and
 * fills in that node's name and merge group. Block instances share their definition's geometry:
 * the first one builds the mesh, and later ones are sent as instances of it.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Display;

namespace DL4Rhino
{
  public class DLCollect
  {
    public DLDocSync mDocSync;
    public DLInstanceDefinitionDB mInstancesDefinitionDB { get; private set; }
    public DLMaterialDB mMatDB { get; private set; }
    public ViewportInfo mViewportInfo;
    public Rhino.Display.DisplayPipelineAttributes mDisplayPipelineAttributes;

    /// <summary>
    /// Number of objects visited by the last CollectObjects run; it only feeds the closing trace.
    /// </summary>
    private int mNbObjects;

    public DLCollect(DLDocSync inDocSync)
    {
      mDocSync = inDocSync;

      mInstancesDefinitionDB = new DLInstanceDefinitionDB(this);
      mMatDB = new DLMaterialDB(inDocSync);

      DBTools.TraceF("Doc Objects count = {0}", mDocSync.mDoc.Objects.Count);

      // Viewport and display attributes are copied once here, so view changes made after
      // construction are not seen by this collector.
      RhinoView activeView = mDocSync.mDoc.Views.ActiveView;
      mViewportInfo = new ViewportInfo(activeView.ActiveViewport);
      mDisplayPipelineAttributes = activeView.DisplayPipeline.DisplayPipelineAttributes;
    }

    /// <summary>
    /// Skips deleted and hidden objects but keeps locked ones; VisibleFilter restricts the list to
    /// visible objects.
    /// </summary>
    private IEnumerable<RhinoObject> GetObjectEnumerator()
    {
      ObjectEnumeratorSettings lSettings = new ObjectEnumeratorSettings();
      lSettings.DeletedObjects = false;
      lSettings.HiddenObjects = false;
      lSettings.LockedObjects = true;
      lSettings.NormalObjects = true;
      lSettings.VisibleFilter = true;

      return mDocSync.mDoc.Objects.GetObjectList(lSettings);
    }

    public void CollectObjects()
    {
      mNbObjects = 0;
      foreach (RhinoObject obj in GetObjectEnumerator())
      {
        ++mNbObjects;

        // The timestamp comes from the document sync and travels with the node so the native side
        // can tell changed objects apart.
        System.UInt64 lTimeStamp = mDocSync.GetTimeStamp(obj);
        DLHierarchyNode layer = mDocSync.mLayerDB.GetLayer(obj.Attributes.LayerIndex);

        // Non-instance objects keep Guid.Empty as their definition id; only instance references
        // get the Id of the definition they place.
        Guid definitionGuid = Guid.Empty;
        if (obj.ObjectType == ObjectType.InstanceReference)
        {
          InstanceObject instance = obj as InstanceObject;
          if (instance == null)
            throw new NullReferenceException("DL4Rhino.DLCollect.CollectScan - instance is null");

          InstanceDefinition definition = instance.InstanceDefinition;
          if (definition == null)
            throw new NullReferenceException("DL4Rhino.DLCollect.CollectScan - definition is null");

          definitionGuid = definition.Id;
        }

        String lName = obj.Id.ToString();
        String lLayerGuid = layer.mGuid.ToString();
        String lDefinitionGuid = definitionGuid.ToString();

        // Only the node's identity and relations are sent here; name and merge data follow per
        // object in CollectObject.
        DLNativeBridge.DLRhinoNative_CreateDataNode(mDocSync.mSynchronizer, lName, lLayerGuid, lDefinitionGuid, lTimeStamp, false);
      }
      DBTools.TraceF("DL4Rhino.DLCollect.CollectScan Collect {0} objects", mNbObjects);
    }

    public void CollectObject(RhinoObject obj)
    {
      if (obj == null)
        throw new NullReferenceException("DL4Rhino.DLCollect.CollectObject - Obj is null");

      String lName = obj.Name;
      // Unnamed objects get a label built from their runtime type name, so the node always
      // receives a non-null name.
      if (lName == null)
        lName = "Unamed " + obj.GetType().ToString();

      if (mDocSync.mOptions.mExcludeObjectSmaller)
      {
        Rhino.Geometry.GeometryBase geometry = obj.Geometry;
        if (geometry != null)
        {
          // The non-accurate bounding box is quicker to compute and can be larger than the tight
          // box, so borderline objects may be kept.
          Rhino.Geometry.BoundingBox box = geometry.GetBoundingBox(false);
					double lMinSize = mDocSync.mMinSize;
					// Excluded only when all three extents are below mMinSize: with a minimum of
					// 0.01, a 0.005 x 0.005 x 2 box is kept because its Z extent is 2.
					if (box.Max[0] - box.Min[0] < lMinSize && box.Max[1] - box.Min[1] < lMinSize && box.Max[2] - box.Min[2] < lMinSize)
          {
						// We just exclude very small objects
            return;
          }
        }
      }

      bool lHasMesh = false;

      if (obj.ObjectType == ObjectType.InstanceReference)
      {
        InstanceObject instance = obj as InstanceObject;
        if (instance == null)
          throw new NullReferenceException("DL4Rhino.DLCollect.CollectObject - instance is null");

        InstanceDefinition definition = instance.InstanceDefinition;
        if (definition == null)
          throw new NullReferenceException("DL4Rhino.DLCollect.CollectObject - definition is null");

        // The definition's geometry is looked up once and shared by every instance of the same
        // definition.
        DLMTGeometry lMTGeometry = mInstancesDefinitionDB.GetDefinition(definition);
        // A definition with no geometry creates nothing, and lHasMesh stays false, so no
        // SetDataNode is sent for this instance.
        if (lMTGeometry.HasGeometry())
        {
          lHasMesh = true;
          // Create an object in Twinmotion.
					if (lMTGeometry.mFirstInstance == Guid.Empty)
					{
						// While the definition has no recorded first instance, the mesh is built
						// under this object's Id with the instance transform.
						using (DLObjectBuilder lBuilder = new DLObjectBuilder(mDocSync.mSynchronizer, obj.Id, instance.InstanceXform, mDocSync.mProgression))
            {
              lMTGeometry.CreateMTObject(lBuilder, mDocSync.mOptions.mForceBackFace, mDocSync.mProgression);
            }
					}
					else 
					{
						// Later instances send only their Id, the first instance's Id and the
						// transform flattened row by row, so the mesh is not rebuilt.
						DLNativeBridge.DLRhinoNative_SetInstance(mDocSync.mSynchronizer, obj.Id.ToString(), lMTGeometry.mFirstInstance.ToString(), instance.InstanceXform.ToFloatArray(true));
					}
				}
			}
      else
      {
        // This obj is not an instance, we need to extract its geometry AND create it
        DLMTGeometry lMTGeometry = new DLMTGeometry();
        lMTGeometry.AddObject(this, obj);
        if (lMTGeometry.HasGeometry())
        {
          lHasMesh = true;

					// A plain object is built with the identity transform, because its geometry is
					// used as it stands rather than placed by a transform.
					using (DLObjectBuilder lBuilder = new DLObjectBuilder(mDocSync.mSynchronizer, obj.Id, Transform.Identity, mDocSync.mProgression))
					{
						// Create object in Twinmotion
						lMTGeometry.CreateMTObject(lBuilder, mDocSync.mOptions.mForceBackFace, mDocSync.mProgression);
					}
				}
      }

      // Send update to Twinmotion
			if (lHasMesh)
			{
				// An empty merge name keeps the object separate; any enum value the switch does
				// not list also leaves it empty.
				System.String lMergeObjectName = "";
				System.UInt64 lDataColor = 0;

				switch (mDocSync.mOptions.mMerge)
				{
					case DLOptions.EMerge.kNoMerge:
						lMergeObjectName = "";
						break;
					case DLOptions.EMerge.kMergeByLayer:
						// Layer-based merging uses the layer's full name, so objects on different
						// layers never share a group.
						lMergeObjectName = mDocSync.mLayerDB.GetLayer(obj.Attributes.LayerIndex).GetFullName();
						break;
					case DLOptions.EMerge.kMergeByLayerAndMaterial:
						lMergeObjectName = mDocSync.mLayerDB.GetLayer(obj.Attributes.LayerIndex).GetFullName();
						break;
					case DLOptions.EMerge.kMergeByType:
						lMergeObjectName = obj.GetType().ToString();
						break;
					case DLOptions.EMerge.kMergeByMaterial:
						// Material-based merging sends the fixed name "Hidden" for every object.
						lMergeObjectName = "Hidden";
						break;
				}
					
				// The data color is passed as 0 in every case.
				DLNativeBridge.DLRhinoNative_SetDataNode(mDocSync.mSynchronizer, obj.Id.ToString(), lName, false, lMergeObjectName, lDataColor);
			}
    }
  }
}
