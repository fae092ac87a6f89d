/*
 * Collects meshes from Rhino objects and block definitions and groups them by front/back material
 * pair, so each pair ends up as one merged DLMTMesh. AddObject handles block instances through the
 * collector's definition database. It reuses their already collected geometry under the instance
 * transform. Other objects are meshed from render primitives, existing render meshes or newly
 * created meshes. Merging goes through AddMesh or AddMTMesh, which append to the first entry with
 * a matching pair. CreateMTObject then streams every grouped mesh to a DLObjectBuilder and records
 * the built object's Guid in mFirstInstance.
 */
namespace DL4Rhino
{
  #region Using Directives
  using System;
  using System.Collections.Generic;
  using Rhino;
  using Rhino.Display;
  using Rhino.Render;
  using Rhino.Geometry;
  using Rhino.DocObjects;
  #endregion // Using Directives

  /// <summary>
  /// Geometry that will become a MT instance
  /// </summary>
  public class DLMTGeometry
  {
    #region Data
    /// <summary>
    /// Holds one entry per distinct front/back material pair, in the order each pair first
    /// appeared.
    /// </summary>
    List<DLMTMesh> mMeshes = new List<DLMTMesh>();
    static string sSubPhaseMeshingObject = DLStrings.DLRhinoSubPhaseMeshingObject;
    /// <summary>
    /// Stays Guid.Empty until CreateMTObject runs, and a non-empty value makes any second
    /// CreateMTObject call throw.
    /// </summary>
    public Guid mFirstInstance = Guid.Empty;
    #endregion Data

    #region Member methods

    #region Add new things
    /// <summary>
    /// Add a new mesh
    /// </summary>
    /// <returns>May not add a new mt mesh, but contribute to an existing one</returns>
    public void AddMesh(Rhino.Geometry.Mesh inMesh, int inFrontMaterial, int inBackMaterial,
      Rhino.Geometry.Transform inUV,
      MTMaterial.EMappingMode inMappingMode)
    {
      // Only the material ids are compared. When a mesh is merged, its UV transform and mapping
      // mode are dropped, and the existing entry's values apply to the merged faces.
      foreach (DLMTMesh display in mMeshes) {
        if (display.SameMaterial(inFrontMaterial, inBackMaterial)) {
          display.Append(inMesh);
          return;
        }
      }
      // The new entry keeps a reference to inMesh itself. DLMTMesh duplicates it before its first
      // append or transform, so the caller's mesh is not changed later.
      mMeshes.Add(new DLMTMesh(inMesh, inFrontMaterial, inBackMaterial, inUV, inMappingMode));
    }
    public void AddMTMesh(DLMTMesh inMtMesh)
    {
      foreach (DLMTMesh display in mMeshes) {
        if (display.SameMaterial(inMtMesh)) {
          display.Append(inMtMesh);
          return;
        }
      }
      mMeshes.Add(inMtMesh);
    }
    public void AddGeometry(DLMTGeometry inOther)
    {
      foreach (DLMTMesh mtMesh in inOther.mMeshes) {
        // Even under the identity, cloning gives this geometry its own mesh copies. Later appends
        // into them never alter the meshes stored in inOther, which other instances may also use.
        AddMTMesh(mtMesh.CloneTransform(Rhino.Geometry.Transform.Identity));
      }
    }
    public void AddGeometry(DLMTGeometry inOther, Rhino.Geometry.Transform inTransform)
    {
      // Identity transforms are sent to the other overload, and both paths clone each mesh of
      // inOther.
      if (DLTools.IsIdentity(inTransform)) AddGeometry(inOther);
      else {
        foreach (DLMTMesh mtMesh in inOther.mMeshes) {
          AddMTMesh(mtMesh.CloneTransform(inTransform));
        }
      }
    }
    void Transform(Rhino.Geometry.Transform inTransform)
    {
      foreach (DLMTMesh mtMesh in mMeshes) {
        mtMesh.Transform(inTransform);
      }
    }
    #endregion Add new things

    #region Wrappers for Rhino objects
    public void AddDefinition(DLCollect inCollector, InstanceDefinition inDefinition)
    {
      if (null == inDefinition) throw new NullReferenceException("DL4Rhino.DLMTGeometry.AddDefinition - definition is null");

      RhinoObject[] rhinoObjects = inDefinition.GetObjects();
      int nbObjects = rhinoObjects.GetLength(0);
      // The sub-phase position is 0 before the first object and then the count of finished objects
      // after each one. The final call with an empty name and zeros closes the sub-phase.
      inCollector.mDocSync.mProgression.StartSubPhase(sSubPhaseMeshingObject, nbObjects, 0);
      int objIndex = 0;
      foreach(RhinoObject rhinoObj in rhinoObjects) {
        AddObject(inCollector, rhinoObj);
        inCollector.mDocSync.mProgression.StartSubPhase(sSubPhaseMeshingObject, nbObjects, ++objIndex);
      }
      inCollector.mDocSync.mProgression.StartSubPhase("", 0, 0);
    }

    /// <summary>
    /// check if doing back face instead of front face is usefull or not
    /// </summary>
    /// <param name="inObject">the object to test</param>
    /// <returns></returns>
    static bool HasBackFace(RhinoObject inObject)
    {
      // Returns true when the back side can be seen: a surface or Brep that is not solid, or a
      // mesh that is not closed. Any other geometry type gives false.
      Rhino.Geometry.Surface surface = inObject.Geometry as Rhino.Geometry.Surface;
      if (null != surface)
        return !surface.IsSolid;
      Brep brep = inObject.Geometry as Brep;
      if (null != brep)
        return !brep.IsSolid;
      Mesh mesh = inObject.Geometry as Mesh;
      if (null != mesh)
        return !mesh.IsClosed;
      return false;
    }

    public void AddObject(DLCollect inCollector, RhinoObject inObject)
    {
      if (null == inObject) throw new NullReferenceException("DL4Rhino.DLMTGeometry.AddObject - object is null");
      if (ObjectType.InstanceReference == inObject.ObjectType) {
        InstanceObject obj = inObject as InstanceObject;
        if (null == obj) throw new NullReferenceException("DL4Rhino.DLMTGeometry.AddObject - instance is null");
        // Block instances are not meshed again: the definition's collected geometry is merged in
        // with the instance transform. The back-face options below are not applied on this path.
        DLMTGeometry instanceContent = inCollector.mInstancesDefinitionDB.GetDefinition(obj.InstanceDefinition);
        AddGeometry(instanceContent, obj.InstanceXform);
      }
      else {
        // Render primitives take priority, and the method returns after them. On this path the
        // meshing quality and back-face options are ignored, and the back material stays
        // undefined.
        RenderPrimitiveList renderPrimitives = inObject.GetRenderPrimitiveList(inCollector.mViewportInfo, inCollector.mDisplayPipelineAttributes);
        if (null != renderPrimitives) {
          for (int renderPrimIndex = 0; renderPrimIndex < renderPrimitives.Count; ++renderPrimIndex) {
            Rhino.Geometry.Mesh renderPrimitiveMesh = renderPrimitives.Mesh(renderPrimIndex);
            if (null != renderPrimitiveMesh) {
              int matID = DLMaterialDB.MATERIAL_UNDEFINED;
              RenderMaterial renderPrimitiveMaterial = renderPrimitives.Material(renderPrimIndex);
              Rhino.DocObjects.Material material = null;
              if(null != renderPrimitiveMaterial) {
                // The render material is converted to a document material. When that gives
                // nothing, or there is no render material, the object's own material is used.
                renderPrimitiveMaterial.SimulateMaterial(ref material, true);
                if (null == material)
                  material = inObject.GetMaterial(true);
              }
              else
                  material = inObject.GetMaterial(true);
              MTMaterial.EMappingMode mappingMode;
              matID = inCollector.mMatDB.GetMTMaterialId(material, out mappingMode);
              Texture texture = material.GetBitmapTexture();
              // The texture's UVW transform is kept only when the texture asks for it. Otherwise
              // the identity is stored, which later makes CreateUV skip the multiply.
              Transform texTransform = (null != texture && texture.ApplyUvwTransform) ? texture.UvwTransform : Rhino.Geometry.Transform.Identity;
              this.AddMesh(renderPrimitiveMesh, matID, DLMaterialDB.MATERIAL_UNDEFINED, texTransform, mappingMode);
            }
          }
          return;
        }

        DLOptions options = inCollector.mDocSync.mOptions;

        Mesh[] meshes = null;
        // Existing render meshes are reused only for default quality with per-object meshing. Any
        // other setting builds new meshes with the parameters chosen below.
        if (DLOptions.EMeshingQuality.kDefault == options.mMeshingQuality && DLOptions.EMeshing.kObject == options.mMeshing)
          meshes = inObject.GetMeshes(MeshType.Render);
        if (null == meshes || meshes.Length == 0) {
          // Parameters are picked by the quality enum's integer value. An empty slot falls back to
          // the object's own render meshing parameters.
          MeshingParameters meshingParams = inCollector.mDocSync.mMeshingParameters[(int)options.mMeshingQuality];
          if (null == meshingParams) {
            meshingParams = inObject.GetRenderMeshParameters();
            if (null == meshingParams) throw new NullReferenceException("DL4Rhino.DLMTGeometry.AddObject - rdrMeshParams is null");
          }
          // Meshes are read back only when CreateMeshes reports at least one. Otherwise meshes
          // stays null or empty and nothing is added.
          if (inObject.CreateMeshes(MeshType.Render, meshingParams, DLOptions.EMeshing.kObject == options.mMeshing) > 0) {
            meshes = inObject.GetMeshes(MeshType.Render);
          }
        }
        if (null != meshes) {
          Rhino.DocObjects.Material material = inObject.GetMaterial(true);
          MTMaterial.EMappingMode mappingMode;
          int matID = inCollector.mMatDB.GetMTMaterialId(material, out mappingMode);
          Transform texTransform = Rhino.Geometry.Transform.Identity;
          Texture texture = material.GetBitmapTexture();
          if (null != texture && texture.ApplyUvwTransform) texTransform = texture.UvwTransform;
          int backMatId = DLMaterialDB.MATERIAL_UNDEFINED;
          // Unless mForceBackFace is set, a back material is given only to open objects. It either
          // reuses the front material or takes the shared back-face material id; kBackFaceOff and
          // unknown values leave it undefined.
          switch(options.mBackFace) {
          case DLOptions.EBackFace.kBackFaceUseFrontFace:
            if(options.mForceBackFace || HasBackFace(inObject))
              backMatId = matID;
            break;
          case DLOptions.EBackFace.kBackFaceUseBackFaceMaterial:
            if(options.mForceBackFace || HasBackFace(inObject))
              backMatId = inCollector.mMatDB.GetBackFaceMaterialId();
            break;
          case DLOptions.EBackFace.kBackFaceOff:
          default:
            break;
          }
          foreach (Rhino.Geometry.Mesh renderMeshPart in meshes) {
            AddMesh(renderMeshPart, matID, backMatId, texTransform, mappingMode);
          }
        }
      }
    }
    #endregion Wrappers for Rhino objects

    public bool HasGeometry()
    {
      return 0 != mMeshes.Count;
    }

    #region Create MT object
    /// <summary>
    /// Finish creation of mt geometry
    /// </summary>
    public void CreateMTObject(DLObjectBuilder ioObjBuilder, bool inDoubleSide, DLIProgression inProgression)
    {
      if (Guid.Empty != mFirstInstance) throw new InvalidOperationException("DL4Rhino.DLMTGeometry.CreateMTObject - First instance already created");
      // The progress total is the sum of each mesh's GetCount, which matches the item count each
      // DLMTMesh.CreateMTObject sends.
      int maxProgressionCount = 0;
      foreach (DLMTMesh mtMesh in mMeshes) {
        maxProgressionCount += mtMesh.GetCount();
      }
      ioObjBuilder.StartProgression(maxProgressionCount);
      foreach (DLMTMesh mesh in mMeshes) {
        mesh.CreateMTObject(ioObjBuilder);
      }
      // Finish runs once after all meshes, so every material group goes into a single built
      // object.
      ioObjBuilder.Finish(inDoubleSide);
      mFirstInstance = ioObjBuilder.mObjectGuid;
    }

    #endregion // Create MT object

    #endregion Member methods
  }
}
