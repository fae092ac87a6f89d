// Stand-in for Rhino 6's RhinoCommon (Rhino.Geometry): the points, vectors, transforms, meshes and
// geometry kinds the plug-in calls, doing plain geometry work. Rhino itself (a CAD host) is not rebuilt.
using System;
using System.Collections.Generic;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
  public struct Point2f
  {
    public float X { get; set; }
    public float Y { get; set; }
    public Point2f(float x, float y) { X = x; Y = y; }
    public override string ToString() { return string.Format("{0},{1}", X, Y); }
  }

  public struct Point3f
  {
    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }
    public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
    public static implicit operator Point3d(Point3f p) { return new Point3d(p.X, p.Y, p.Z); }
    public override string ToString() { return string.Format("{0},{1},{2}", X, Y, Z); }
  }

  public struct Vector3f
  {
    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }
    public Vector3f(float x, float y, float z) { X = x; Y = y; Z = z; }
    public static implicit operator Vector3d(Vector3f v) { return new Vector3d(v.X, v.Y, v.Z); }
    public override string ToString() { return string.Format("{0},{1},{2}", X, Y, Z); }
  }

  public struct Point3d
  {
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
    public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    /// <summary>
    /// Any index other than 0 or 1 gives Z, and there is no setter; RhinoCommon's Point3d indexer
    /// can also be set and throws IndexOutOfRangeException for an index outside 0 to 2.
    /// </summary>
    public double this[int index]
    {
      get { return index == 0 ? X : index == 1 ? Y : Z; }
    }
    public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
    public static Point3d operator +(Point3d a, Vector3d b) { return new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
    public override string ToString() { return string.Format("{0},{1},{2}", X, Y, Z); }
  }

  public struct Vector3d
  {
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }
    public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public Vector3d(Point3d p) { X = p.X; Y = p.Y; Z = p.Z; }
    public double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }

    public bool Unitize()
    {
      double l = Length;
      if (l <= 0.0)
        return false;
      X /= l; Y /= l; Z /= l;
      return true;
    }

    public static Vector3d CrossProduct(Vector3d a, Vector3d b)
    {
      return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
    }

    public static Vector3d operator -(Vector3d v) { return new Vector3d(-v.X, -v.Y, -v.Z); }
    public static double operator *(Vector3d a, Vector3d b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
    public override string ToString() { return string.Format("{0},{1},{2}", X, Y, Z); }
  }

  /// <summary>A 4x4 transformation matrix, row-major as in Rhino.</summary>
  public struct Transform : IEquatable<Transform>
  {
    public double M00 { get; set; }
    public double M01 { get; set; }
    public double M02 { get; set; }
    public double M03 { get; set; }
    public double M10 { get; set; }
    public double M11 { get; set; }
    public double M12 { get; set; }
    public double M13 { get; set; }
    public double M20 { get; set; }
    public double M21 { get; set; }
    public double M22 { get; set; }
    public double M23 { get; set; }
    public double M30 { get; set; }
    public double M31 { get; set; }
    public double M32 { get; set; }
    public double M33 { get; set; }

    public Transform(double diagonal) : this()
    {
      M00 = M11 = M22 = M33 = diagonal;
    }

    public static Transform Identity { get { return new Transform(1.0); } }

    public static Transform Translation(double dx, double dy, double dz)
    {
      Transform t = Identity;
      t.M03 = dx; t.M13 = dy; t.M23 = dz;
      return t;
    }

    /// <summary>
    /// Only the flat index row * 4 + column is bounded, so row 0 with column 5 reaches M11;
    /// RhinoCommon's indexer throws for a row or column outside 0 to 3.
    /// </summary>
    public double this[int row, int column]
    {
      get { return ToArray()[row * 4 + column]; }
      set
      {
        double[] m = ToArray();
        m[row * 4 + column] = value;
        this = FromArray(m);
      }
    }

    public bool IsIdentity { get { return this == Identity; } }

    double[] ToArray()
    {
      return new double[] { M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33 };
    }

    static Transform FromArray(double[] m)
    {
      return new Transform { M00 = m[0], M01 = m[1], M02 = m[2], M03 = m[3], M10 = m[4], M11 = m[5], M12 = m[6], M13 = m[7],
                             M20 = m[8], M21 = m[9], M22 = m[10], M23 = m[11], M30 = m[12], M31 = m[13], M32 = m[14], M33 = m[15] };
    }

    /// <summary>The 16 values, by rows when rowDominant, else by columns.</summary>
    public float[] ToFloatArray(bool rowDominant)
    {
      double[] m = ToArray();
      float[] result = new float[16];
      for (int r = 0; r < 4; ++r)
        for (int c = 0; c < 4; ++c)
          result[rowDominant ? r * 4 + c : c * 4 + r] = (float)m[r * 4 + c];
      return result;
    }

    /// <summary>Gauss-Jordan inversion with partial pivoting.</summary>
    public bool TryGetInverse(out Transform inverse)
    {
      double[] a = ToArray();
      double[] b = Identity.ToArray();
      for (int col = 0; col < 4; ++col)
      {
        int pivot = col;
        for (int r = col + 1; r < 4; ++r)
          if (Math.Abs(a[r * 4 + col]) > Math.Abs(a[pivot * 4 + col]))
            pivot = r;
        if (Math.Abs(a[pivot * 4 + col]) < 1e-12)
        {
          inverse = Identity;
          return false;
        }
        for (int c = 0; c < 4; ++c)
        {
          double t = a[col * 4 + c]; a[col * 4 + c] = a[pivot * 4 + c]; a[pivot * 4 + c] = t;
          t = b[col * 4 + c]; b[col * 4 + c] = b[pivot * 4 + c]; b[pivot * 4 + c] = t;
        }
        double d = a[col * 4 + col];
        for (int c = 0; c < 4; ++c)
        {
          a[col * 4 + c] /= d;
          b[col * 4 + c] /= d;
        }
        for (int r = 0; r < 4; ++r)
        {
          if (r == col)
            continue;
          double f = a[r * 4 + col];
          for (int c = 0; c < 4; ++c)
          {
            a[r * 4 + c] -= f * a[col * 4 + c];
            b[r * 4 + c] -= f * b[col * 4 + c];
          }
        }
      }
      inverse = FromArray(b);
      return true;
    }

    public static Transform operator *(Transform a, Transform b)
    {
      double[] x = a.ToArray(), y = b.ToArray(), m = new double[16];
      for (int r = 0; r < 4; ++r)
        for (int c = 0; c < 4; ++c)
          for (int k = 0; k < 4; ++k)
            m[r * 4 + c] += x[r * 4 + k] * y[k * 4 + c];
      return FromArray(m);
    }

    public static Point3d operator *(Transform t, Point3d p)
    {
      double w = t.M30 * p.X + t.M31 * p.Y + t.M32 * p.Z + t.M33;
      if (w == 0.0)
        w = 1.0;
      return new Point3d((t.M00 * p.X + t.M01 * p.Y + t.M02 * p.Z + t.M03) / w,
                         (t.M10 * p.X + t.M11 * p.Y + t.M12 * p.Z + t.M13) / w,
                         (t.M20 * p.X + t.M21 * p.Y + t.M22 * p.Z + t.M23) / w);
    }

    public static Vector3d operator *(Transform t, Vector3d v)
    {
      return new Vector3d(t.M00 * v.X + t.M01 * v.Y + t.M02 * v.Z, t.M10 * v.X + t.M11 * v.Y + t.M12 * v.Z, t.M20 * v.X + t.M21 * v.Y + t.M22 * v.Z);
    }

    public bool Equals(Transform other)
    {
      double[] x = ToArray(), y = other.ToArray();
      for (int i = 0; i < 16; ++i)
        if (x[i] != y[i])
          return false;
      return true;
    }

    public override bool Equals(object obj) { return obj is Transform && Equals((Transform)obj); }
    public override int GetHashCode()
    {
      int hash = 17;
      foreach (double d in ToArray())
        hash = hash * 31 + d.GetHashCode();
      return hash;
    }
    public static bool operator ==(Transform a, Transform b) { return a.Equals(b); }
    public static bool operator !=(Transform a, Transform b) { return !a.Equals(b); }
    public override string ToString() { return string.Join(",", ToArray()); }
  }

  public struct BoundingBox
  {
    public Point3d Min { get; set; }
    public Point3d Max { get; set; }
    public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
    public override string ToString() { return string.Format("{0} - {1}", Min, Max); }
  }

  public struct MeshFace
  {
    public int A { get; set; }
    public int B { get; set; }
    public int C { get; set; }
    public int D { get; set; }
    public MeshFace(int a, int b, int c) : this(a, b, c, c) { }
    public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
    public bool IsQuad { get { return C != D; } }
    /// <summary>
    /// Any index above 2 gives D here; RhinoCommon throws for an index outside 0 to 3.
    /// </summary>
    public int this[int index] { get { return index == 0 ? A : index == 1 ? B : index == 2 ? C : D; } }
  }

  public class MeshingParameters
  {
    public double RelativeTolerance { get; set; }
    /// <summary>
    /// The density is only stored as RelativeTolerance; Rhino's density constructor sets several
    /// meshing settings from it.
    /// </summary>
    public MeshingParameters(double density) { RelativeTolerance = density; }
    public static MeshingParameters Default { get { return new MeshingParameters(0.5); } }
  }

  public abstract class GeometryBase
  {
    public abstract BoundingBox GetBoundingBox(bool accurate);
    public abstract bool Transform(Transform xform);
  }

  public class Mesh : GeometryBase
  {
    public MeshVertexList Vertices { get; private set; }
    public MeshFaceList Faces { get; private set; }
    public MeshTextureCoordinateList TextureCoordinates { get; private set; }
    public MeshVertexNormalList Normals { get; private set; }
    public MeshFaceNormalList FaceNormals { get; private set; }

    public Mesh()
    {
      Vertices = new MeshVertexList();
      Faces = new MeshFaceList(this);
      TextureCoordinates = new MeshTextureCoordinateList();
      Normals = new MeshVertexNormalList();
      FaceNormals = new MeshFaceNormalList(this);
    }

    /// <summary>A box as 8 vertices and 6 quads, with texture coordinates.</summary>
    public static Mesh CreateFromBox(BoundingBox box, int xCount, int yCount, int zCount)
    {
      // The xCount, yCount and zCount arguments are ignored, so every box gets 8 shared vertices
      // and 6 quads; RhinoCommon divides each side of the box by those counts.
      Mesh m = new Mesh();
      for (int i = 0; i < 8; ++i)
      {
        m.Vertices.Add((i & 1) == 0 ? box.Min.X : box.Max.X, (i & 2) == 0 ? box.Min.Y : box.Max.Y, (i & 4) == 0 ? box.Min.Z : box.Max.Z);
        m.TextureCoordinates.Add((i & 1) == 0 ? 0 : 1, (i & 2) == 0 ? 0 : 1);
      }
      m.Faces.AddFace(0, 2, 3, 1);
      m.Faces.AddFace(4, 5, 7, 6);
      m.Faces.AddFace(0, 1, 5, 4);
      m.Faces.AddFace(2, 6, 7, 3);
      m.Faces.AddFace(0, 4, 6, 2);
      m.Faces.AddFace(1, 3, 7, 5);
      return m;
    }

    public bool IsValid
    {
      get
      {
        if (Faces.Count == 0 || Vertices.Count == 0)
          return false;
        for (int f = 0; f < Faces.Count; ++f)
        {
          MeshFace face = Faces[f];
          for (int i = 0; i < 4; ++i)
            if (face[i] < 0 || face[i] >= Vertices.Count)
              return false;
        }
        return (TextureCoordinates.Count == 0 || TextureCoordinates.Count == Vertices.Count)
            && (Normals.Count == 0 || Normals.Count == Vertices.Count);
      }
    }

    /// <summary>Closed when every edge is shared by exactly two faces.</summary>
    public bool IsClosed
    {
      get
      {
        if (Faces.Count == 0)
          return false;
        Dictionary<long, int> edges = new Dictionary<long, int>();
        for (int f = 0; f < Faces.Count; ++f)
        {
          MeshFace face = Faces[f];
          int count = face.IsQuad ? 4 : 3;
          for (int i = 0; i < count; ++i)
          {
            int a = face[i], b = face[(i + 1) % count];
            long key = (long)Math.Min(a, b) << 32 | (uint)Math.Max(a, b);
            edges.TryGetValue(key, out int n);
            edges[key] = n + 1;
          }
        }
        foreach (int n in edges.Values)
          if (n != 2)
            return false;
        return true;
      }
    }

    public void Append(Mesh other)
    {
      int offset = Vertices.Count;
      bool keepUVs = TextureCoordinates.Count == Vertices.Count && other.TextureCoordinates.Count == other.Vertices.Count;
      bool keepNormals = Normals.Count == Vertices.Count && other.Normals.Count == other.Vertices.Count;
      for (int i = 0; i < other.Vertices.Count; ++i)
        Vertices.Add(other.Vertices[i]);
      for (int f = 0; f < other.Faces.Count; ++f)
      {
        MeshFace face = other.Faces[f];
        Faces.AddFace(face.A + offset, face.B + offset, face.C + offset, face.D + offset);
      }
      if (keepUVs)
        for (int i = 0; i < other.TextureCoordinates.Count; ++i)
          TextureCoordinates.Add(other.TextureCoordinates[i].X, other.TextureCoordinates[i].Y);
      else
        TextureCoordinates.Clear();
      if (keepNormals)
        for (int i = 0; i < other.Normals.Count; ++i)
          Normals.Add(other.Normals[i]);
      else
        Normals.Clear();
      FaceNormals.Clear();
    }

    public Mesh DuplicateMesh()
    {
      Mesh copy = new Mesh();
      copy.Append(this);
      if (TextureCoordinates.Count != Vertices.Count)
        for (int i = 0; i < TextureCoordinates.Count; ++i)
          copy.TextureCoordinates.Add(TextureCoordinates[i].X, TextureCoordinates[i].Y);
      return copy;
    }

    public override bool Transform(Transform xform)
    {
      for (int i = 0; i < Vertices.Count; ++i)
      {
        Point3d p = xform * (Point3d)Vertices[i];
        Vertices[i] = new Point3f((float)p.X, (float)p.Y, (float)p.Z);
      }
      for (int i = 0; i < Normals.Count; ++i)
      {
        Vector3d n = xform * (Vector3d)Normals[i];
        n.Unitize();
        Normals[i] = new Vector3f((float)n.X, (float)n.Y, (float)n.Z);
      }
      if (FaceNormals.Count > 0)
        FaceNormals.ComputeFaceNormals();
      return true;
    }

    public override BoundingBox GetBoundingBox(bool accurate)
    {
      // An empty mesh gives a box with both corners at the origin; RhinoCommon gives an invalid,
      // empty bounding box for it instead.
      if (Vertices.Count == 0)
        return new BoundingBox();
      double[] min = { double.MaxValue, double.MaxValue, double.MaxValue };
      double[] max = { double.MinValue, double.MinValue, double.MinValue };
      for (int i = 0; i < Vertices.Count; ++i)
      {
        Point3d p = Vertices[i];
        for (int k = 0; k < 3; ++k)
        {
          min[k] = Math.Min(min[k], p[k]);
          max[k] = Math.Max(max[k], p[k]);
        }
      }
      return new BoundingBox(new Point3d(min[0], min[1], min[2]), new Point3d(max[0], max[1], max[2]));
    }

    public override string ToString() { return string.Format("Mesh ({0} vertices, {1} faces)", Vertices.Count, Faces.Count); }
  }

  /// <summary>A boundary representation. The stand-in keeps the render mesh that Rhino's mesher would give for it.</summary>
  public class Brep : GeometryBase
  {
    public Mesh RenderMesh { get; private set; }
    public Brep(Mesh renderMesh) { RenderMesh = renderMesh; }
    public bool IsSolid { get { return RenderMesh.IsClosed; } }
    public override BoundingBox GetBoundingBox(bool accurate) { return RenderMesh.GetBoundingBox(accurate); }
    public override bool Transform(Transform xform) { return RenderMesh.Transform(xform); }
  }

  public class Surface : Brep
  {
    public Surface(Mesh renderMesh) : base(renderMesh) { }
  }

  public class PlaneSurface : Surface
  {
    public PlaneSurface(Mesh renderMesh) : base(renderMesh) { }
  }

  /// <summary>
  /// Holds only an origin and a settable normal; RhinoCommon's Plane also has X, Y and Z axes, with
  /// Normal being its read-only Z axis.
  /// </summary>
  public struct Plane
  {
    public Point3d Origin { get; set; }
    public Vector3d Normal { get; set; }
    public override string ToString() { return string.Format("Plane Origin={0} Normal={1}", Origin, Normal); }
  }

  public struct Sphere
  {
    public Point3d Center { get; set; }
    public double Radius { get; set; }
    public Sphere(Point3d center, double radius) { Center = center; Radius = radius; }
    public override string ToString() { return string.Format("Sphere Center={0} Radius={1}", Center, Radius); }
  }

  public struct Box
  {
    public BoundingBox BoundingBox { get; set; }
    public Box(BoundingBox box) { BoundingBox = box; }
    public override string ToString() { return string.Format("Box {0}", BoundingBox); }
  }

  public struct Cone
  {
    public Plane BasePlane { get; set; }
    public double Height { get; set; }
    public double Radius { get; set; }
    public override string ToString() { return string.Format("Cone Height={0} Radius={1}", Height, Radius); }
  }
}

namespace Rhino.Geometry.Collections
{
  public class MeshVertexList
  {
    readonly List<Point3f> mPoints = new List<Point3f>();
    public int Count { get { return mPoints.Count; } }
    public Point3f this[int index] { get { return mPoints[index]; } set { mPoints[index] = value; } }
    public int Add(double x, double y, double z) { return Add(new Point3f((float)x, (float)y, (float)z)); }
    public int Add(Point3f p) { mPoints.Add(p); return mPoints.Count - 1; }
  }

  public class MeshFaceList
  {
    readonly List<MeshFace> mFaces = new List<MeshFace>();
    readonly Mesh mMesh;
    internal MeshFaceList(Mesh mesh) { mMesh = mesh; }
    public int Count { get { return mFaces.Count; } }
    public MeshFace this[int index] { get { return mFaces[index]; } }
    public MeshFace GetFace(int index) { return mFaces[index]; }
    public int AddFace(int a, int b, int c) { return AddFace(a, b, c, c); }
    public int AddFace(int a, int b, int c, int d)
    {
      mFaces.Add(new MeshFace(a, b, c, d));
      mMesh.FaceNormals.Clear();
      return mFaces.Count - 1;
    }
  }

  public class MeshTextureCoordinateList
  {
    readonly List<Point2f> mPoints = new List<Point2f>();
    public int Count { get { return mPoints.Count; } }
    public Point2f this[int index] { get { return mPoints[index]; } }
    public int Add(double u, double v) { mPoints.Add(new Point2f((float)u, (float)v)); return mPoints.Count - 1; }
    public void Clear() { mPoints.Clear(); }
  }

  public class MeshVertexNormalList
  {
    readonly List<Vector3f> mNormals = new List<Vector3f>();
    public int Count { get { return mNormals.Count; } }
    public Vector3f this[int index] { get { return mNormals[index]; } set { mNormals[index] = value; } }
    public int Add(Vector3f n) { mNormals.Add(n); return mNormals.Count - 1; }
    public void Clear() { mNormals.Clear(); }
  }

  public class MeshFaceNormalList
  {
    readonly List<Vector3f> mNormals = new List<Vector3f>();
    readonly Mesh mMesh;
    internal MeshFaceNormalList(Mesh mesh) { mMesh = mesh; }
    public int Count { get { return mNormals.Count; } }
    public Vector3f this[int index] { get { return mNormals[index]; } }
    public void Clear() { mNormals.Clear(); }

    /// <summary>One unit normal a face, from the cross product of its diagonals.</summary>
    public bool ComputeFaceNormals()
    {
      mNormals.Clear();
      for (int f = 0; f < mMesh.Faces.Count; ++f)
      {
        MeshFace face = mMesh.Faces[f];
        Point3d a = mMesh.Vertices[face.A], b = mMesh.Vertices[face.B], c = mMesh.Vertices[face.C], d = mMesh.Vertices[face.D];
        Vector3d n = face.IsQuad ? Vector3d.CrossProduct(c - a, d - b) : Vector3d.CrossProduct(b - a, c - a);
        n.Unitize();
        mNormals.Add(new Vector3f((float)n.X, (float)n.Y, (float)n.Z));
      }
      return mNormals.Count == mMesh.Faces.Count;
    }
  }
}
