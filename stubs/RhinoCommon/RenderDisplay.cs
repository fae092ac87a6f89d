// Stand-in for Rhino 6's RhinoCommon (Rhino.Render and Rhino.Display): render materials and textures,
// render primitive lists, views and viewports with their cameras. Rhino itself (a CAD host) is not rebuilt.
using System;
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Render
{
  public enum TextureProjectionMode { MappingChannel = 0, View = 1, Wcs = 2, Emap = 3, WcsBox = 4, Screen = 5 }
  public enum RenderPrimitiveType { None = 0, Mesh = 1, Sphere = 2, Plane = 3, Box = 4, Cone = 5 }

  public abstract class RenderContent
  {
    public string Name { get; set; }
    public Guid Id { get; set; } = Guid.NewGuid();
    public override string ToString() { return string.Format("{0} \"{1}\" {{{2}}}", GetType().Name, Name, Id); }
  }

  public class RenderTexture : RenderContent
  {
    public string FileName { get; set; }
    public TextureProjectionMode ProjectionMode { get; set; } = TextureProjectionMode.MappingChannel;
    public TextureProjectionMode GetProjectionMode() { return ProjectionMode; }
  }

  /// <summary>A render material simulated by a basic Rhino material.</summary>
  public class RenderMaterial : RenderContent
  {
    public enum StandardChildSlots { None = 0, Diffuse = 1, Transparency = 2, Bump = 3, Environment = 4 }

    readonly Material mSimulation;
    readonly Dictionary<StandardChildSlots, RenderTexture> mChildren = new Dictionary<StandardChildSlots, RenderTexture>();

    RenderMaterial(Material simulation)
    {
      mSimulation = simulation;
      Name = simulation.Name;
      simulation.RenderMaterial = this;
      Texture t = simulation.GetBitmapTexture();
      if (t != null)
        mChildren[StandardChildSlots.Diffuse] = new RenderTexture { Name = System.IO.Path.GetFileName(t.FileName), FileName = t.FileName };
    }

    public static RenderMaterial CreateBasicMaterial(Material material) { return new RenderMaterial(material); }

    public RenderTexture GetTextureFromUsage(StandardChildSlots slot)
    {
      mChildren.TryGetValue(slot, out RenderTexture t);
      return t;
    }

    /// <summary>
    /// Ignores forDataOnly and hands back the very Material this one was built from, whereas
    /// RhinoCommon fills in a simulation of the render material.
    /// </summary>
    public void SimulateMaterial(ref Material simulation, bool forDataOnly) { simulation = mSimulation; }
    internal Material SimulatedMaterial() { return mSimulation; }
  }

  /// <summary>The primitives (meshes and simple shapes, each with its material) that render an object.</summary>
  public class RenderPrimitiveList : IDisposable
  {
    readonly List<Tuple<RenderPrimitiveType, object, RenderMaterial>> mItems = new List<Tuple<RenderPrimitiveType, object, RenderMaterial>>();

    public int Count { get { return mItems.Count; } }
    public void Add(Mesh mesh, RenderMaterial material) { mItems.Add(Tuple.Create(RenderPrimitiveType.Mesh, (object)mesh, material)); }
    public void Add(Sphere sphere, RenderMaterial material) { mItems.Add(Tuple.Create(RenderPrimitiveType.Sphere, (object)sphere, material)); }
    public void Add(Box box, RenderMaterial material) { mItems.Add(Tuple.Create(RenderPrimitiveType.Box, (object)box, material)); }
    public RenderPrimitiveType PrimitiveType(int index) { return mItems[index].Item1; }
    public Mesh Mesh(int index) { return mItems[index].Item2 as Mesh; }
    public RenderMaterial Material(int index) { return mItems[index].Item3; }
    internal RenderPrimitiveList Duplicate() { RenderPrimitiveList list = new RenderPrimitiveList(); list.mItems.AddRange(mItems); return list; }
    public void Dispose() { mItems.Clear(); }

    bool TryGet<T>(int index, RenderPrimitiveType type, out T value)
    {
      value = default(T);
      if (mItems[index].Item1 != type)
        return false;
      value = (T)mItems[index].Item2;
      return true;
    }

    public bool TryGetSphere(int index, out Sphere sphere) { return TryGet(index, RenderPrimitiveType.Sphere, out sphere); }
    public bool TryGetBox(int index, out Box box) { return TryGet(index, RenderPrimitiveType.Box, out box); }
    public bool TryGetPlane(int index, out PlaneSurface plane) { return TryGet(index, RenderPrimitiveType.Plane, out plane); }

    /// <summary>
    /// Truncation is always a default Plane here, unlike RhinoCommon, which gives the cone's
    /// truncation plane; no Add stores cones or planes, so this and TryGetPlane always return
    /// false.
    /// </summary>
    public bool TryGetCone(int index, out Cone cone, out Plane truncation)
    {
      truncation = new Plane();
      return TryGet(index, RenderPrimitiveType.Cone, out cone);
    }
  }
}

namespace Rhino.Display
{
  public class DisplayPipelineAttributes
  {
    /// <summary>
    /// Fixed at "Shaded" unless set, unlike RhinoCommon, where it follows the view's display mode.
    /// </summary>
    public string EnglishName { get; set; } = "Shaded";
  }

  public class DisplayPipeline
  {
    public DisplayPipelineAttributes DisplayPipelineAttributes { get; private set; } = new DisplayPipelineAttributes();
  }

  public class RhinoViewport
  {
    public string Name { get; set; }
    public Guid Id { get; private set; } = Guid.NewGuid();
    public bool IsPerspectiveProjection { get; private set; }
    public bool IsParallelProjection { get { return !IsPerspectiveProjection; } }
    /// <summary>
    /// Always false in this stub, unlike RhinoCommon, which reports two-point perspective views.
    /// </summary>
    public bool IsTwoPointPerspectiveProjection { get { return false; } }
    public bool IsPlanView { get { return IsParallelProjection && CameraDirection.X == 0.0 && CameraDirection.Y == 0.0; } }
    public Point3d CameraLocation { get; private set; }
    public Point3d CameraTarget { get; private set; }
    public Vector3d CameraDirection { get { return CameraTarget - CameraLocation; } }
    public Vector3d CameraUp { get; private set; } = new Vector3d(0, 0, 1);

    public RhinoViewport(string name, bool perspective, Point3d location, Point3d target)
    {
      Name = name;
      IsPerspectiveProjection = perspective;
      SetCameraLocations(target, location);
    }

    public void SetCameraLocations(Point3d target, Point3d location)
    {
      CameraTarget = target;
      CameraLocation = location;
      Vector3d dir = CameraDirection;
      CameraUp = (dir.X == 0.0 && dir.Y == 0.0) ? new Vector3d(0, 1, 0) : new Vector3d(0, 0, 1);
    }

    public bool ChangeToParallelProjection(bool symmetricFrustum) { IsPerspectiveProjection = false; return true; }
    /// <summary>
    /// Only sets the projection flag and ignores the frustum and lens arguments, which RhinoCommon
    /// applies.
    /// </summary>
    public bool ChangeToPerspectiveProjection(bool symmetricFrustum, double lensLength) { IsPerspectiveProjection = true; return true; }
  }

  public class RhinoView
  {
    public RhinoViewport ActiveViewport { get; private set; }
    public DisplayPipeline DisplayPipeline { get; private set; } = new DisplayPipeline();
    public RhinoView(RhinoViewport viewport) { ActiveViewport = viewport; }
    public override string ToString() { return ActiveViewport.Name; }
  }
}
