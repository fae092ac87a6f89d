// Stand-in for Rhino 6's RhinoCommon (Rhino.DocObjects and Rhino.DocObjects.Tables): the document's objects,
// layers, materials, textures, bitmaps and views with their tables, raising RhinoDoc's events when they change.
// Rhino itself (a CAD host) is not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Render;

namespace Rhino.DocObjects
{
  public enum ObjectType { None = 0, Point = 1, Curve = 4, Surface = 8, Brep = 16, Mesh = 32, InstanceReference = 4096, AnyObject = -1 }
  public enum ObjectMode { Normal = 0, Hidden = 1, Locked = 2 }
  public enum TextureUvwWrapping { Repeat = 0, Clamp = 1 }
  public enum TextureType { None = 0, Bitmap = 1, Bump = 2, Transparency = 3 }

  public class ObjectAttributes
  {
    readonly List<int> mGroups = new List<int>();
    public string Name { get; set; }
    public int LayerIndex { get; set; }
    public int MaterialIndex { get; set; } = -1;
    public bool Visible { get; set; } = true;
    public ObjectMode Mode { get; set; } = ObjectMode.Normal;
    public int GroupCount { get { return mGroups.Count; } }
    public void AddToGroup(int groupIndex) { mGroups.Add(groupIndex); }
    public int[] GetGroupList() { return mGroups.ToArray(); }
    /// <summary>
    /// The copy shares the group list with this one, so AddToGroup on either changes both, unlike
    /// Rhino's Duplicate, which gives an independent copy.
    /// </summary>
    public ObjectAttributes Duplicate() { return (ObjectAttributes)MemberwiseClone(); }
  }

  public class TextureMapping
  {
    public string MappingType { get; set; } = "SurfaceParameter";
    public override string ToString() { return MappingType; }
  }

  public class FileReference
  {
    public string FullPath { get; private set; }
    public FileReference(string fullPath) { FullPath = fullPath; }
  }

  public class Texture
  {
    public string FileName { get; set; }
    public bool Enabled { get; set; } = true;
    public TextureType TextureType { get; set; } = TextureType.Bitmap;
    public TextureUvwWrapping WrapU { get; set; }
    public TextureUvwWrapping WrapV { get; set; }
    public TextureUvwWrapping WrapW { get; set; }
    public Transform UvwTransform { get; set; } = Transform.Identity;
    public bool ApplyUvwTransform { get; set; }
    public int MappingChannelId { get; set; } = 1;
    public FileReference FileReference { get { return new FileReference(FileName); } }
  }

  public class Material
  {
    readonly Dictionary<TextureType, Texture> mTextures = new Dictionary<TextureType, Texture>();
    readonly NameValueCollection mUserStrings = new NameValueCollection();

    public string Name { get; set; }
    public Guid Id { get; set; } = Guid.NewGuid();
    public int MaterialIndex { get; internal set; } = -1;
    public System.Drawing.Color DiffuseColor { get; set; } = System.Drawing.Color.White;
    public System.Drawing.Color AmbientColor { get; set; } = System.Drawing.Color.Black;
    public System.Drawing.Color SpecularColor { get; set; } = System.Drawing.Color.White;
    public System.Drawing.Color TransparentColor { get; set; } = System.Drawing.Color.White;
    public double Reflectivity { get; set; }
    public double IndexOfRefraction { get; set; } = 1.0;
    public double Transparency { get; set; }
    public bool AlphaTransparency { get; set; }
    public RenderMaterial RenderMaterial { get; set; }

    public bool SetBitmapTexture(string fileName) { return SetTexture(new Texture { FileName = fileName, TextureType = TextureType.Bitmap }); }
    public bool SetBumpTexture(string fileName) { return SetTexture(new Texture { FileName = fileName, TextureType = TextureType.Bump }); }
    public bool SetTransparencyTexture(string fileName) { return SetTexture(new Texture { FileName = fileName, TextureType = TextureType.Transparency }); }

    public bool SetTexture(Texture texture)
    {
      mTextures[texture.TextureType] = texture;
      return true;
    }

    Texture GetTexture(TextureType type)
    {
      mTextures.TryGetValue(type, out Texture t);
      return t;
    }

    public Texture GetBitmapTexture() { return GetTexture(TextureType.Bitmap); }
    public Texture GetBumpTexture() { return GetTexture(TextureType.Bump); }
    public Texture GetTransparencyTexture() { return GetTexture(TextureType.Transparency); }
    public Texture[] GetTextures() { return mTextures.Values.ToArray(); }
    public bool SetUserString(string key, string value) { mUserStrings[key] = value; return true; }
    public NameValueCollection GetUserStrings() { return new NameValueCollection(mUserStrings); }
    public override string ToString() { return Name; }
  }

  public class Layer
  {
    public string Name { get; set; }
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid ParentLayerId { get; set; }
    public int Index { get; internal set; } = -1;
    public int RenderMaterialIndex { get; set; } = -1;
    public bool IsVisible { get; set; } = true;
    public override string ToString() { return Name; }
  }

  public class BitmapEntry
  {
    public int Index { get; internal set; }
    public string FileName { get; internal set; }
    public Guid Id { get; internal set; }
  }

  public class InstanceDefinition
  {
    internal readonly List<RhinoObject> mObjects = new List<RhinoObject>();
    public Guid Id { get; internal set; } = Guid.NewGuid();
    public int Index { get; internal set; }
    public string Name { get; internal set; }
    public string Description { get; set; }
    public string Url { get; set; }
    public string UrlDescription { get; set; }
    public RhinoObject[] GetObjects() { return mObjects.ToArray(); }
    public override string ToString() { return Name; }
  }

  public class ViewportInfo
  {
    public Point3d CameraLocation { get; private set; }
    public Vector3d CameraDirection { get; private set; }
    public Vector3d CameraUp { get; private set; }
    public bool IsPerspectiveProjection { get; private set; }

    public ViewportInfo(RhinoViewport viewport)
    {
      CameraLocation = viewport.CameraLocation;
      CameraDirection = viewport.CameraDirection;
      CameraUp = viewport.CameraUp;
      IsPerspectiveProjection = viewport.IsPerspectiveProjection;
    }
  }

  public enum MeshType { Default = 0, Render = 1, Analysis = 2, Preview = 3, Any = 4 }

  public class ObjectEnumeratorSettings
  {
    public bool NormalObjects { get; set; } = true;
    public bool LockedObjects { get; set; } = true;
    public bool HiddenObjects { get; set; }
    public bool DeletedObjects { get; set; }
    public bool VisibleFilter { get; set; }
    public bool SelectedObjectsFilter { get; set; }
    public ObjectType ObjectTypeFilter { get; set; } = ObjectType.None;
  }

  /// <summary>An object of the document: its geometry and attributes.</summary>
  public abstract class RhinoObject
  {
    readonly Dictionary<int, TextureMapping> mMappings = new Dictionary<int, TextureMapping>();
    internal Mesh[] mRenderMeshes = new Mesh[0];

    public Guid Id { get; internal set; }
    public RhinoDoc Document { get; internal set; }
    public GeometryBase Geometry { get; internal set; }
    public ObjectAttributes Attributes { get; internal set; } = new ObjectAttributes();
    public abstract ObjectType ObjectType { get; }
    public string Name { get { return Attributes.Name; } }
    public bool IsDeleted { get; internal set; }
    public bool IsSelected { get; private set; }
    public bool HasSubobjectMaterials { get { return false; } }
    public int GroupCount { get { return Attributes.GroupCount; } }

    /// <summary>Render primitives that a custom render mesh provider gives for this object; null when none does.</summary>
    public RenderPrimitiveList CustomRenderPrimitives { get; set; }

    public RenderMaterial RenderMaterial
    {
      get
      {
        Material m = GetMaterial(true);
        return m == null ? null : m.RenderMaterial;
      }
      set
      {
        Attributes.MaterialIndex = Document.Materials.Add(value.SimulatedMaterial());
        RhinoDoc.OnRenderMaterialAssignment(Document, false, Guid.Empty, Id);
      }
    }

    public int Select(bool on)
    {
      IsSelected = on;
      return on ? 1 : 0;
    }

    public int[] GetGroupList() { return Attributes.GetGroupList(); }
    public RhinoObject[] GetSubObjects() { return null; }
    public bool HasTextureMapping() { return mMappings.Count > 0; }
    public int[] GetTextureChannels() { return mMappings.Keys.ToArray(); }
    public TextureMapping GetTextureMapping(int channel) { mMappings.TryGetValue(channel, out TextureMapping m); return m; }
    public void SetTextureMapping(int channel, TextureMapping mapping) { mMappings[channel] = mapping; }
    public MeshingParameters GetRenderMeshParameters() { return MeshingParameters.Default; }

    public virtual Mesh[] GetMeshes(MeshType meshType) { return mRenderMeshes; }

    /// <summary>Makes the render meshes of the object; the number made.</summary>
    public virtual int CreateMeshes(MeshType meshType, MeshingParameters parameters, bool ignoreCustomParameters) { return 0; }

    /// <summary>The object's material, else its layer's, else the default material.</summary>
    public Material GetMaterial(bool frontMaterial)
    {
      int index = Attributes.MaterialIndex;
      if (index < 0 && Document != null && Attributes.LayerIndex >= 0 && Attributes.LayerIndex < Document.Layers.Count)
        index = Document.Layers[Attributes.LayerIndex].RenderMaterialIndex;
      if (index >= 0 && Document != null && index < Document.Materials.Count)
        return Document.Materials[index];
      return new Material();
    }

    public RenderPrimitiveList GetRenderPrimitiveList(ViewportInfo viewport, DisplayPipelineAttributes attrs)
    {
      return CustomRenderPrimitives?.Duplicate(); // as Rhino: a list of the caller's own
    }

    public override string ToString() { return string.Format("{0} \"{1}\" {{{2}}}", ObjectType, Name, Id); }
  }

  public class MeshObject : RhinoObject
  {
    public override ObjectType ObjectType { get { return ObjectType.Mesh; } }
    public Mesh MeshGeometry { get { return (Mesh)Geometry; } }
    public override Mesh[] GetMeshes(MeshType meshType) { return new Mesh[] { MeshGeometry }; }

    /// <summary>A mesh object renders with its own mesh.</summary>
    public override int CreateMeshes(MeshType meshType, MeshingParameters parameters, bool ignoreCustomParameters) { return 1; }
  }

  public class BrepObject : RhinoObject
  {
    public override ObjectType ObjectType { get { return ObjectType.Brep; } }

    public override int CreateMeshes(MeshType meshType, MeshingParameters parameters, bool ignoreCustomParameters)
    {
      mRenderMeshes = new Mesh[] { ((Brep)Geometry).RenderMesh.DuplicateMesh() };
      return mRenderMeshes.Length;
    }
  }

  public class InstanceObject : RhinoObject
  {
    public override ObjectType ObjectType { get { return ObjectType.InstanceReference; } }
    public InstanceDefinition InstanceDefinition { get; internal set; }
    public Transform InstanceXform { get { return ((InstanceReferenceGeometry)Geometry).Xform; } }
  }

  /// <summary>The geometry of a block instance: its definition and placement.</summary>
  public class InstanceReferenceGeometry : GeometryBase
  {
    public InstanceDefinition Definition { get; private set; }
    public Transform Xform { get; private set; }
    public InstanceReferenceGeometry(InstanceDefinition definition, Transform xform) { Definition = definition; Xform = xform; }

    public override BoundingBox GetBoundingBox(bool accurate)
    {
      Mesh all = new Mesh();
      foreach (RhinoObject o in Definition.mObjects)
      {
        BoundingBox b = o.Geometry.GetBoundingBox(accurate);
        all.Append(Mesh.CreateFromBox(b, 1, 1, 1));
      }
      all.Transform(Xform);
      return all.GetBoundingBox(accurate);
    }

    public override bool Transform(Transform xform)
    {
      Xform = xform * Xform;
      return true;
    }
  }

  public class RhinoObjectEventArgs : EventArgs
  {
    public RhinoObject TheObject { get; private set; }
    public Guid ObjectId { get { return TheObject.Id; } }
    internal RhinoObjectEventArgs(RhinoObject obj) { TheObject = obj; }
  }

  public class RhinoReplaceObjectEventArgs : EventArgs
  {
    public RhinoObject OldRhinoObject { get; private set; }
    public RhinoObject NewRhinoObject { get; private set; }
    public Guid ObjectId { get { return NewRhinoObject.Id; } }
    public RhinoDoc Document { get { return NewRhinoObject.Document; } }
    internal RhinoReplaceObjectEventArgs(RhinoObject oldObject, RhinoObject newObject) { OldRhinoObject = oldObject; NewRhinoObject = newObject; }
  }

  public class RhinoModifyObjectAttributesEventArgs : EventArgs
  {
    public RhinoObject RhinoObject { get; private set; }
    public RhinoDoc Document { get { return RhinoObject.Document; } }
    public ObjectAttributes OldAttributes { get; private set; }
    public ObjectAttributes NewAttributes { get; private set; }
    internal RhinoModifyObjectAttributesEventArgs(RhinoObject obj, ObjectAttributes oldAttributes, ObjectAttributes newAttributes)
    {
      RhinoObject = obj; OldAttributes = oldAttributes; NewAttributes = newAttributes;
    }
  }

  public class RhinoTransformObjectsEventArgs : EventArgs
  {
    public RhinoObject[] Objects { get; private set; }
    public int ObjectCount { get { return Objects.Length; } }
    public Transform Transform { get; private set; }
    internal RhinoTransformObjectsEventArgs(RhinoObject[] objects, Transform xform) { Objects = objects; Transform = xform; }
  }
}

namespace Rhino.DocObjects.Tables
{
  public enum MaterialTableEventType { Added = 0, Deleted = 1, Undeleted = 2, Modified = 3, Sorted = 4, Current = 5 }

  public class MaterialTableEventArgs : EventArgs
  {
    public RhinoDoc Document { get; private set; }
    public MaterialTableEventType EventType { get; private set; }
    public int Index { get; private set; }
    internal MaterialTableEventArgs(RhinoDoc doc, MaterialTableEventType type, int index) { Document = doc; EventType = type; Index = index; }
  }

  public class ObjectTable : IEnumerable<RhinoObject>
  {
    readonly RhinoDoc mDoc;
    readonly List<RhinoObject> mObjects = new List<RhinoObject>();
    internal ObjectTable(RhinoDoc doc) { mDoc = doc; }

    public int Count { get { return mObjects.Count(o => !o.IsDeleted); } }

    public RhinoObject FindId(Guid id) { return mObjects.FirstOrDefault(o => o.Id == id); }

    public RhinoObject[] GetObjectList(ObjectEnumeratorSettings settings)
    {
      return mObjects.Where(o =>
      {
        if (o.IsDeleted && !settings.DeletedObjects)
          return false;
        if (!o.IsDeleted && !(o.Attributes.Mode == ObjectMode.Hidden ? settings.HiddenObjects : o.Attributes.Mode == ObjectMode.Locked ? settings.LockedObjects : settings.NormalObjects))
          return false;
        if (settings.VisibleFilter && (!o.Attributes.Visible || o.Attributes.Mode == ObjectMode.Hidden || !mDoc.Layers[o.Attributes.LayerIndex].IsVisible))
          return false;
        if (settings.SelectedObjectsFilter && !o.IsSelected)
          return false;
        return settings.ObjectTypeFilter == ObjectType.None || (o.ObjectType & settings.ObjectTypeFilter) != 0;
      }).ToArray();
    }

    public IEnumerator<RhinoObject> GetEnumerator() { return mObjects.Where(o => !o.IsDeleted).GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    internal static RhinoObject Create(GeometryBase geometry)
    {
      if (geometry is Mesh)
        return new MeshObject { Geometry = geometry };
      if (geometry is Brep)
        return new BrepObject { Geometry = geometry };
      InstanceReferenceGeometry instance = (InstanceReferenceGeometry)geometry;
      return new InstanceObject { Geometry = geometry, InstanceDefinition = instance.Definition };
    }

    internal Guid Add(GeometryBase geometry, ObjectAttributes attributes, Guid id = default(Guid))
    {
      RhinoObject obj = Create(geometry);
      obj.Id = id == Guid.Empty ? Guid.NewGuid() : id;
      obj.Document = mDoc;
      obj.Attributes = attributes == null ? new ObjectAttributes() : attributes.Duplicate();
      mObjects.Add(obj);
      RhinoDoc.Raise(nameof(RhinoDoc.AddRhinoObject), new RhinoObjectEventArgs(obj));
      return obj.Id;
    }

    public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) { return Add(mesh, attributes); }
    public Guid AddBrep(Brep brep, ObjectAttributes attributes) { return Add(brep, attributes); }

    public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform, ObjectAttributes attributes)
    {
      return Add(new InstanceReferenceGeometry(mDoc.InstanceDefinitions[instanceDefinitionIndex], instanceXform), attributes);
    }

    /// <summary>Puts a new object with the geometry in place of the object (same id).</summary>
    public bool Replace(Guid id, GeometryBase geometry)
    {
      RhinoObject old = FindId(id);
      if (old == null)
        return false;
      RhinoObject obj = Create(geometry);
      obj.Id = id;
      obj.Document = mDoc;
      obj.Attributes = old.Attributes;
      obj.CustomRenderPrimitives = old.CustomRenderPrimitives;
      mObjects[mObjects.IndexOf(old)] = obj;
      RhinoDoc.Raise(nameof(RhinoDoc.ReplaceRhinoObject), new RhinoReplaceObjectEventArgs(old, obj));
      return true;
    }

    /// <summary>
    /// In this stub deleteOriginal is ignored: the object is always transformed in place and keeps
    /// its id. In Rhino, false leaves the original and adds a transformed copy with a new id.
    /// </summary>
    public Guid Transform(Guid id, Transform xform, bool deleteOriginal)
    {
      RhinoObject obj = FindId(id);
      if (obj == null)
        return Guid.Empty;
      RhinoDoc.Raise(nameof(RhinoDoc.BeforeTransformObjects), new RhinoTransformObjectsEventArgs(new RhinoObject[] { obj }, xform));
      obj.Geometry.Transform(xform);
      obj.mRenderMeshes = new Mesh[0];
      return id;
    }

    public bool ModifyAttributes(RhinoObject obj, ObjectAttributes newAttributes, bool quiet)
    {
      ObjectAttributes old = obj.Attributes;
      obj.Attributes = newAttributes.Duplicate();
      RhinoDoc.Raise(nameof(RhinoDoc.ModifyObjectAttributes), new RhinoModifyObjectAttributesEventArgs(obj, old, obj.Attributes));
      return true;
    }

    public bool Delete(Guid id, bool quiet)
    {
      RhinoObject obj = FindId(id);
      if (obj == null || obj.IsDeleted)
        return false;
      obj.IsDeleted = true;
      RhinoDoc.Raise(nameof(RhinoDoc.DeleteRhinoObject), new RhinoObjectEventArgs(obj));
      return true;
    }

    public bool Undelete(Guid id)
    {
      RhinoObject obj = FindId(id);
      if (obj == null || !obj.IsDeleted)
        return false;
      obj.IsDeleted = false;
      RhinoDoc.Raise(nameof(RhinoDoc.UndeleteRhinoObject), new RhinoObjectEventArgs(obj));
      return true;
    }

    public bool Purge(Guid id)
    {
      RhinoObject obj = FindId(id);
      if (obj == null)
        return false;
      mObjects.Remove(obj);
      RhinoDoc.Raise(nameof(RhinoDoc.PurgeRhinoObject), new RhinoObjectEventArgs(obj));
      return true;
    }

    /// <summary>
    /// In this stub an id with no object throws, unlike Rhino, which counts only the objects it
    /// selects.
    /// </summary>
    public int Select(IEnumerable<Guid> ids)
    {
      int count = 0;
      foreach (Guid id in ids)
        count += FindId(id).Select(true);
      return count;
    }

    /// <summary>
    /// In this stub the count returned is every object in the table, including deleted and
    /// unselected ones. Rhino returns the number of objects it unselected.
    /// </summary>
    public int UnselectAll()
    {
      foreach (RhinoObject o in mObjects)
        o.Select(false);
      return mObjects.Count;
    }
  }

  /// <summary>A plain indexed table of the document.</summary>
  public class CommonTable<T> : IEnumerable<T>
  {
    protected readonly List<T> mItems = new List<T>();
    public int Count { get { return mItems.Count; } }
    public T this[int index] { get { return mItems[index]; } }
    public IEnumerator<T> GetEnumerator() { return mItems.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public class LayerTable : CommonTable<Layer>
  {
    public int Add(Layer layer)
    {
      layer.Index = mItems.Count;
      mItems.Add(layer);
      return layer.Index;
    }
  }

  public class MaterialTable : CommonTable<Material>
  {
    readonly RhinoDoc mDoc;
    internal MaterialTable(RhinoDoc doc) { mDoc = doc; }

    public int Add(Material material)
    {
      material.MaterialIndex = mItems.Count;
      mItems.Add(material);
      RhinoDoc.Raise(nameof(RhinoDoc.MaterialTableEvent), new MaterialTableEventArgs(mDoc, MaterialTableEventType.Added, material.MaterialIndex));
      return material.MaterialIndex;
    }

    public bool Modify(Material newSettings, int materialIndex, bool quiet)
    {
      newSettings.MaterialIndex = materialIndex;
      mItems[materialIndex] = newSettings;
      RhinoDoc.Raise(nameof(RhinoDoc.MaterialTableEvent), new MaterialTableEventArgs(mDoc, MaterialTableEventType.Modified, materialIndex));
      return true;
    }
  }

  public class BitmapTable : CommonTable<BitmapEntry>
  {
    public int AddBitmap(string bitmapFilename, bool replaceExisting)
    {
      int index = mItems.FindIndex(b => b.FileName == bitmapFilename);
      if (index >= 0 && !replaceExisting)
        return index;
      BitmapEntry entry = new BitmapEntry { FileName = bitmapFilename, Id = Guid.NewGuid(), Index = index >= 0 ? index : mItems.Count };
      if (index >= 0)
        mItems[index] = entry;
      else
        mItems.Add(entry);
      return entry.Index;
    }
  }

  public class InstanceDefinitionTable : CommonTable<InstanceDefinition>
  {
    readonly RhinoDoc mDoc;
    internal InstanceDefinitionTable(RhinoDoc doc) { mDoc = doc; }

    /// <summary>A block definition holding the geometries; its objects are not in the object table.</summary>
    public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
    {
      InstanceDefinition definition = new InstanceDefinition { Name = name, Description = description, Index = mItems.Count };
      List<ObjectAttributes> attrs = attributes.ToList();
      int i = 0;
      foreach (GeometryBase g in geometry)
      {
        g.Transform(Transform.Translation(-basePoint.X, -basePoint.Y, -basePoint.Z));
        RhinoObject obj = ObjectTable.Create(g);
        obj.Id = Guid.NewGuid();
        obj.Document = mDoc;
        obj.Attributes = attrs[i++].Duplicate();
        definition.mObjects.Add(obj);
      }
      mItems.Add(definition);
      return definition.Index;
    }
  }

  public class ViewTable : IEnumerable<RhinoView>
  {
    readonly List<RhinoView> mViews = new List<RhinoView>();
    public RhinoView ActiveView { get; set; }

    public RhinoView Add(string title, bool perspective, Point3d location, Point3d target)
    {
      RhinoView view = new RhinoView(new RhinoViewport(title, perspective, location, target));
      mViews.Add(view);
      if (ActiveView == null)
        ActiveView = view;
      return view;
    }

    public RhinoView[] GetViewList(bool includeStandardViews, bool includePageViews)
    {
      return includeStandardViews ? mViews.ToArray() : new RhinoView[0];
    }

    public IEnumerator<RhinoView> GetEnumerator() { return mViews.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public class RenderMaterialTable : CommonTable<RenderMaterial>
  {
    public bool Add(RenderMaterial material) { mItems.Add(material); return true; }
  }

  public class RenderTextureTable : CommonTable<RenderTexture>
  {
    readonly RhinoDoc mDoc;
    internal RenderTextureTable(RhinoDoc doc) { mDoc = doc; }

    public bool Add(RenderTexture texture)
    {
      mItems.Add(texture);
      RhinoDoc.Raise(nameof(RhinoDoc.RenderTextureTableEvent), new RhinoDoc.RenderContentTableEventArgs(mDoc));
      return true;
    }
  }
}
