/*
 * Writes a diagnostic trace of a Rhino document. ProcessDoc lists document units, materials,
 * render materials, textures, layers, bitmaps and the standard views. It then hands each object to
 * ProcessObject, which traces subobjects, texture channels, groups, block definitions and render
 * meshes. ProcessInstanceReference walks nested block definitions recursively, adding a tab of
 * indent at each level. Every object's front and back materials are registered in mMatDB through
 * ProcessMaterial, so the closing DumpMaterials call reports every material seen during the walk.
 */
using System;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Display;
using Rhino.UI;
using Rhino.Render;
using DL4Rhino;

namespace DL4Rhino
{
 public class ScanDB
  {
    /// <summary>
    /// The material database is created with no document sync and fills up only through
    /// ProcessMaterial.
    /// </summary>
    public DLMaterialDB mMatDB { get; private set; } = new DLMaterialDB(null);

    protected int ProcessMaterial(Material inMaterial)
    {
			MTMaterial.EMappingMode lMappingMode;
			// The mapping mode is thrown away; only the material id is returned for the trace.
			return mMatDB.GetMTMaterialId(inMaterial, out lMappingMode);
    }

    protected void DumpMaterials()
    {
      mMatDB.Verbose();
    }

    /// <summary>
    /// Traces the face and vertex counts. UV and normal counts are added to the legend only when
    /// those collections exist, and a missing collection counts as zero for the loops below.
    /// </summary>
    protected void ProcessMesh(String inIndent, Mesh mesh)
    {
      if (mesh == null)
        throw new NullReferenceException("mesh is null in DL4Rhino6WinGU.DL4Rhino6WinGUCommand.ProcessMesh");

      int lNbFace = mesh.Faces.Count;
      int lNbVertice = mesh.Vertices.Count;

      String lLegend = "";
      int lUVs = 0;
      if (mesh.TextureCoordinates != null)
      {
        lUVs = mesh.TextureCoordinates.Count;
        lLegend += String.Format(" UVs={0}", lUVs);
      }
      int lNormals = 0;
      if (mesh.Normals != null)
      {
        lNormals = mesh.Normals.Count;
        lLegend += String.Format(" Normals={0}", lNormals);
      }
      DBTools.TraceF("{0}Mesh Faces={1} Vertices={2}{3}", inIndent, lNbFace, lNbVertice, lLegend);

      for (int lIndex = 0; lIndex < lNbVertice; ++lIndex)
      {
        Point3f vertice = mesh.Vertices[lIndex];
        String.Format("{0}, {1}, {2}", vertice.X, vertice.Y, vertice.Z);
      }

      // Each face is formatted as its three indices, with D appended for quads, for example "0, 1,
      // 2, 3".
      for (int lFaceIndex = 0; lFaceIndex < lNbFace; ++lFaceIndex)
      {
        MeshFace faceIndexes = mesh.Faces.GetFace(lFaceIndex);
        String vertice = String.Format("{0}, {1}, {2}", faceIndexes.A, faceIndexes.B, faceIndexes.C);
        if (faceIndexes.IsQuad)
        {
          vertice += String.Format(", {0}", faceIndexes.D);
        }
      }

      for (int lUVIndex = 0; lUVIndex < lUVs; ++lUVIndex)
      {
        Point2f uv = mesh.TextureCoordinates[lUVIndex];
        String.Format("{0}, {1}", uv.X, uv.Y);
      }

      for (int lNormalIndex = 0; lNormalIndex < lNormals; ++lNormalIndex)
      {
        Vector3f normal = mesh.Normals[lNormalIndex];
        String.Format("{0}, {1}, {2}", normal.X, normal.Y, normal.Z);
      }
    }

    /// <summary>
    /// Traces a block definition and its members. Nested instance references recurse one tab deeper
    /// instead of being meshed, and every other member gets render meshes that are traced two tabs
    /// deeper.
    /// </summary>
    protected void ProcessInstanceReference(String inIndent, InstanceObject instance)
    {
      if (instance == null)
        throw new NullReferenceException("instance is null in DL4Rhino6WinGU.DL4Rhino6WinGUCommand.ProcessInstanceReference");

      InstanceDefinition definition = instance.InstanceDefinition;
      if (definition == null)
        throw new NullReferenceException("definition is null in DL4Rhino6WinGU.DL4Rhino6WinGUCommand.ProcessInstanceReference");

      RhinoObject[] lObjects = definition.GetObjects();
      // The doubled braces print literal braces around the definition Id.
      DBTools.TraceF("{0}Definition = {1} \"{2}\" {{{3}}}, Contain {4} objects", inIndent, definition, definition.Name, definition.Id, lObjects.GetLength(0));

      if (definition.Url != null)
        DBTools.TraceF("{0}Definition Url \"{1}\"", inIndent, definition.Url);
      if (definition.UrlDescription != null)
        DBTools.TraceF("{0}Definition UrlDescription \"{1}\"", inIndent, definition.UrlDescription);
      if (definition.Description != null)
        DBTools.TraceF("{0}Definition Description \"{1}\"", inIndent, definition.Description);

      // The meshing parameters come from the instance and are used for every member of its
      // definition.
      MeshingParameters lMeshingParameters = instance.GetRenderMeshParameters();

      foreach (RhinoObject obj in lObjects)
      {
        // Recursive call when the object contains instance reference
        if (obj.ObjectType == ObjectType.InstanceReference)
        {
          ProcessInstanceReference(inIndent + "\t", obj as InstanceObject);
          continue;
        }

        // Render meshes are created on the definition's member objects before they are read back,
        // so members without meshes still produce output.
        obj.CreateMeshes(MeshType.Render, lMeshingParameters, false);
        Mesh[] lSubMeshes = obj.GetMeshes(MeshType.Render);

        DBTools.TraceF("{0}\tInstance Definition MeshCount {1} Objects {2} {{{3}}}", inIndent, lSubMeshes.GetLength(0), obj.ObjectType, obj.Id);

        foreach (Mesh subMesh in lSubMeshes)
        {
          ProcessMesh(inIndent + "\t\t", subMesh);
        }
      }
    }

    /// <summary>
    /// Traces one top-level object: its header, subobject and texture details, groups, any block
    /// definition, its combined render mesh and its material ids.
    /// </summary>
    protected void ProcessObject(String inIndent, RhinoObject obj)
    {
      if (obj == null)
        throw new NullReferenceException("obj is null in DL4Rhino6WinGU.DL4Rhino6WinGUCommand.ProcessObject");

      DBTools.TraceF("{0}Object type = {1} \"{2}\" {{{3}}}", inIndent, obj.ObjectType, obj.Name, obj.Id);
      DBTools.Assert(obj.Id != Guid.Empty, "Object has a null Guid");

      // Detail lines are indented one tab deeper than the object's own header.
      inIndent += "\t";

      // Check for subobject material
      if (obj.HasSubobjectMaterials)
        DBTools.TraceF(inIndent + "Has subobject materials");

      // Check for texture mapping
      if (obj.HasTextureMapping())
        DBTools.TraceF(inIndent + "Has texture mapping");

      // Subobjects
      RhinoObject[] lSubObjects = obj.GetSubObjects();
      if (lSubObjects != null)
      {
        DBTools.TraceF(inIndent + "Has {0} subobjects", lSubObjects.GetLength(0));
        foreach (RhinoObject subObject in lSubObjects)
        {
          // A subobject is listed only when its type differs from the parent's or it has a
          // non-empty Id.
          if (subObject.ObjectType != obj.ObjectType || subObject.Id != Guid.Empty)
            DBTools.TraceF(inIndent + "\tSubObject type = {0} \"{1}\" {{{2}}}", subObject.ObjectType, subObject.Name, subObject.Id);
        }
      }

      int[] lTextureChannels = obj.GetTextureChannels();
      DBTools.ThrowIfNull(lTextureChannels);
      if (lTextureChannels.GetLength(0) > 0)
      {
        DBTools.TraceF(inIndent + "Has {0} texture channels", lTextureChannels.GetLength(0));
        foreach (int channel in lTextureChannels)
        {
          TextureMapping texturemapping = obj.GetTextureMapping(channel);
          DBTools.TraceF(inIndent + "\tTexture mapping [{0}] = {1}", channel, texturemapping);
        }
      }

      // Group indices are joined with ", ", so indices 3 and 7 print as "3, 7".
      if (obj.GroupCount > 0)
      {
        int[] lGroups = obj.GetGroupList();
        String lGroupsString = "";
        foreach (int groupIndex in lGroups)
        {
          if (lGroupsString != "")
            lGroupsString += ", ";
          lGroupsString += groupIndex;
        }

        DBTools.TraceF(inIndent + "Is in {0} Groups {{{1}}}", obj.GroupCount, lGroupsString);
      }

      // Instance references also have their definition walked, and the mesh step below still runs
      // for the instance object itself.
      if (obj.ObjectType == ObjectType.InstanceReference)
      {
        ProcessInstanceReference(inIndent, obj as InstanceObject);
      }

      // All render meshes are appended into one mesh so the object is traced as a single mesh.
      Mesh lMesh = new Mesh();

      // Check for existing mesh
      Mesh[] lMeshes = obj.GetMeshes(MeshType.Render);
      if (lMeshes.Length != 0)
      {
        DBTools.TraceF(inIndent + "Mesh = {0} {1}", lMeshes, lMeshes.Length);
        foreach (Mesh subMesh in lMeshes)
        {
          lMesh.Append(subMesh);
        }
      }
      else
      {
        // Try to create mesh
        MeshingParameters lMeshingParameters = obj.GetRenderMeshParameters();
        // CreateMeshes returns the number of meshes made. Only a positive count leads to reading
        // the meshes back.
        if (obj.CreateMeshes(MeshType.Render, lMeshingParameters, false) > 0)
        {
          lMeshes = obj.GetMeshes(MeshType.Render);
          if (lMeshes.Length != 0)
          {
            DBTools.TraceF(inIndent + "\tMesh created = {0} {1}", lMeshes, lMeshes.Length);
            foreach (Mesh subMesh in lMeshes)
            {
              lMesh.Append(subMesh);
            }
          }
        }
      }

      // A mesh with nothing appended is not valid, so objects that produced no mesh skip
      // ProcessMesh.
      if (lMesh.IsValid)
        ProcessMesh(inIndent, lMesh);

      // The true and false arguments fetch the front and back materials; each is also registered
      // in mMatDB by ProcessMaterial.
      DBTools.TraceF(inIndent + "Material F={0}, B={1}",
                      ProcessMaterial(obj.GetMaterial(true)),
                      ProcessMaterial(obj.GetMaterial(false)));
    }

    public void ProcessDoc(RhinoDoc doc)
    {
      DBTools.TraceF("Document name \"{0}\"", doc.Name);
      // The unit name is requested for model units, in lowercase, singular and not abbreviated.
      DBTools.TraceF("Unit system {0}, \"{1}\"", doc.ModelUnitSystem, doc.GetUnitSystemName(true, false, true, false));
      DBTools.TraceF("Page Unit system \"{0}\"", doc.PageUnitSystem);

      // Find all render materials.
      MaterialTable mats = doc.Materials;
      DBTools.TraceF("Doc has {0} materials", mats.Count);
      for (int i = 0; i < mats.Count; i++)
      {
        DBTools.TraceF("\tMaterial[{0}] \"{1}\"", i, mats[i].ToString());
      }

      RenderMaterialTable renderMats = doc.RenderMaterials;
      DBTools.TraceF("Doc has {0} render materials", renderMats.Count);
      // Render materials are listed with foreach, so a separate counter supplies the index; the
      // textures below use k the same way.
      int j = 0;
      foreach (RenderMaterial renderMat in renderMats)
      {
        DBTools.TraceF("\tRender Material[{0}] \"{1}\" {{{2}}}", j++, renderMat.Name, renderMat.Id);
      }

      RenderTextureTable texs = doc.RenderTextures;
      DBTools.TraceF("Doc has {0} render textures", texs.Count);
      int k = 0;
      foreach (RenderTexture renderTex in texs)
      {
        DBTools.TraceF("\tRender Texture[{0}] \"{1}\" {{{2}}}", k++, renderTex.Name, renderTex.Id);
      }

      LayerTable layers = doc.Layers;
      DBTools.TraceF("Doc has {0} layers", layers.Count);
      for (int i = 0; i < layers.Count; i++)
      {
        Layer layer = layers[i];
        DBTools.TraceF("\tLayer[{0}] \"{1}\" Id={{{2}}} ParenId={{{3}}}", i, layer.ToString(), layer.Id, layer.ParentLayerId);
      }

      BitmapTable bitmaps = doc.Bitmaps;
      DBTools.TraceF("Doc has {0} bitmaps", bitmaps.Count);
      for (int i = 0; i < bitmaps.Count; i++)
      {
        BitmapEntry bitmap = bitmaps[i];
        // Null bitmap slots are traced as null instead of being skipped, so indices stay
        // continuous in the log.
        if (bitmap != null)
          DBTools.TraceF("\tBitmap[{0}] {1} \"{2}\" {{{3}}}", i, bitmap.Index, bitmap.FileName, bitmap.Id.ToString());
        else
          DBTools.TraceF("\tBitmap[{0}] is null", i);
      }

      // Only standard model views are listed; page views are excluded.
      foreach (RhinoView view in doc.Views.GetViewList(true, false))
      {
        RhinoViewport viewport = view.ActiveViewport;
        if (viewport != null)
        {
          // The checks run in order, so a viewport that is both plan and parallel is reported as
          // plan.
          if (viewport.IsPerspectiveProjection)
            DBTools.TraceF("Current perspective viewport name is {0}", viewport.Name);
          else if (viewport.IsPlanView)
            DBTools.TraceF("Current plan viewport name is {0}", viewport.Name);
          else if (viewport.IsParallelProjection)
            DBTools.TraceF("Current parallel viewport name is {0}", viewport.Name);
          else if (viewport.IsTwoPointPerspectiveProjection)
            DBTools.TraceF("Current 2 points perspective viewport name is {0}", viewport.Name);
          else
            DBTools.TraceF("Current unknown king viewport name is {0}", viewport.Name);

          DBTools.TraceF("Camera Location({0}), Target({1}), Direction({2}), Up({3})", viewport.CameraLocation, viewport.CameraTarget, viewport.CameraDirection, viewport.CameraUp);
        }
        else
          DBTools.TraceF("There's no active viewport for view {0}", view);
      }

      DBTools.TraceF("Doc Objects count = {0}", doc.Objects.Count);
      // Top-level objects start one tab in, and their details follow at two tabs.
      foreach (RhinoObject obj in doc.Objects)
        ProcessObject("\t", obj);

      // The material dump must follow the object loop, since that loop registers the materials it
      // lists.
      DumpMaterials();
    }


  }
}
