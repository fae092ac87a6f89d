/*
 * Holds one mesh together with its front and back material ids, texture transform and mapping
 * mode. It writes the mesh to a DLObjectBuilder as vertices, faces, optional UV faces and normals.
 * The mesh is shared with its source until the first append or transform, when NoOriginal swaps in
 * a duplicate, so merging and transforming never change meshes held elsewhere. GetCount predicts
 * how many items CreateMTObject will emit, so the owner can size its progress first. UV faces come
 * from the mesh's texture coordinates or from projected vertex positions, optionally passed
 * through the UV matrix.
 */
namespace DL4Rhino
{
  #region Using Directives
  using System;
  using Rhino;
  using Rhino.Geometry;
  #endregion // Using Directives

  /// <summary>
  /// Mesh with MT material infos
  /// </summary>
  public class DLMTMesh
  {
    #region Data
    Rhino.Geometry.Mesh mMesh;
    int mFrontMaterial;
    int mBackMaterial;
    Rhino.Geometry.Transform mUVMatrix;
    MTMaterial.EMappingMode mMappingMode;
    /// <summary>
    /// True while mMesh is still the reference passed to the constructor.
    /// </summary>
    bool mOriginal = true;
    #endregion // Data

    #region mesh creation
    public DLMTMesh(Rhino.Geometry.Mesh inMesh, int inFrontMaterial, int inBackMaterial,
      Rhino.Geometry.Transform inUVMatrix, MTMaterial.EMappingMode inMappingMode)
    {
      mMesh = inMesh;
      mFrontMaterial = inFrontMaterial;
      mBackMaterial = inBackMaterial;
      mUVMatrix = inUVMatrix;
      mMappingMode = inMappingMode;
    }
    #endregion // mesh creation

    #region Member methods
    public bool SameMaterial(int inFrontMaterial, int inBackMaterial)
    {
      return mFrontMaterial == inFrontMaterial && mBackMaterial == inBackMaterial;
    }
    public bool SameMaterial(DLMTMesh inOther)
    {
      return mFrontMaterial == inOther.mFrontMaterial && mBackMaterial == inOther.mBackMaterial;
    }
    public void Append(Rhino.Geometry.Mesh inMesh)
    {
      NoOriginal();
      mMesh.Append(inMesh);
    }
    public void Append(DLMTMesh inOther)
    {
      if (mFrontMaterial != inOther.mFrontMaterial || mBackMaterial != inOther.mBackMaterial)
        throw new ArgumentException("DL4Rhino.DLMTMesh.Append - material differs");
      NoOriginal();
      mMesh.Append(inOther.mMesh);
    }
    public void Transform(Rhino.Geometry.Transform inTransform)
    {
      NoOriginal();
      mMesh.Transform(inTransform);
    }
    public DLMTMesh CloneTransform(Rhino.Geometry.Transform inTransform)
    {
      // The clone starts out sharing mMesh with mOriginal true. Its Transform duplicates the mesh
      // before changing it, so this instance's mesh stays untouched.
      DLMTMesh result = new DLMTMesh(mMesh, mFrontMaterial, mBackMaterial, mUVMatrix, mMappingMode);
      result.Transform(inTransform);
      return result;
    }
    void NoOriginal()
    {
      if (mOriginal) {
        // Copy-on-write runs at most once per instance, before the first change.
        mMesh = mMesh.DuplicateMesh();
        mOriginal = false;
      }
    }
    public int GetCount()
    {
      if(null == mMesh) throw new NullReferenceException("DL4Rhino.DLMTMesh.GetCount is null");
      // For example, 8 vertices, 6 faces, a known mapping mode and 8 normals give 8 + 6 + 6 + 8 =
      // 28.
      int result = mMesh.Vertices.Count + mMesh.Faces.Count;
      if (MTMaterial.EMappingMode.kUnknow != mMappingMode) result += mMesh.Faces.Count;
      if(null != mMesh.Normals) result += mMesh.Normals.Count;
      return result;
    }
    Rhino.Geometry.Vector3f NormalAxed(Rhino.Geometry.Vector3f normal)
    {
      // Snaps a normal to its dominant signed axis; a tie with X goes on to the Y/Z test, and a
      // tie with Y goes to Z. For example, (0.6, -0.8, 0) gives (0, -1, 0), and a zero vector
      // gives (0, 0, 0) since Math.Sign(0) is 0.
      if (Math.Abs(normal.X) > Math.Abs(normal.Y)) {
        if (Math.Abs(normal.X) > Math.Abs(normal.Z))
          return new Rhino.Geometry.Vector3f((float)Math.Sign(normal.X), 0.0f, 0.0f);
      else
          return new Rhino.Geometry.Vector3f(0.0f, 0.0f, (float)Math.Sign(normal.Z));
      }
    else {
        if (Math.Abs(normal.Y) > Math.Abs(normal.Z))
          return new Rhino.Geometry.Vector3f(0.0f, (float)Math.Sign(normal.Y), 0.0f);
      else
          return new Rhino.Geometry.Vector3f(0.0f, 0.0f, (float)Math.Sign(normal.Z));
      }
    }

    Rhino.Geometry.Point3d WcsBoxMapping(Rhino.Geometry.Point3d pt, Rhino.Geometry.Vector3d n)
    {
      // Axis codes 1 to 6 mean -X, +X, -Y, +Y, -Z and +Z. The code is first taken from the point's
      // largest coordinate. It is then replaced by the normal's largest component unless that
      // component is zero.
      int axes = 0;

      double[] p = new double[] { pt.X, pt.Y, pt.Z };
      double[] l = new double[] { n.X, n.Y, n.Z };

      int i = Math.Abs(p[0]) >= Math.Abs(p[1]) ? 0 : 1;
      if (Math.Abs(p[2]) > Math.Abs(p[i]))
        i = 2;

      double a = p[i];
      if(a < 0.0)
        axes = 2 * i + 1;
      else
        axes = 2 * i + 2;

      i = Math.Abs(l[0]) >= Math.Abs(l[1]) ? 0 : 1;
      if (Math.Abs(l[2]) > Math.Abs(l[i]))
        i = 2;
      a = l[i];
      if(0.0 != a) {
        if (a < 0)
          axes = 2 * i + 1;
        else if (a > 0)
          axes = 2 * i + 2;
      }

      // Each case moves the two in-plane coordinates into X and Y, which the caller uses as U and
      // V. For example, normal (0.2, -0.9, 0.1) picks Y with a < 0, giving code 3, and maps (x, y,
      // z) to (x, z, y), so u = x and v = z.
      switch(axes) {
      case 1: // -x
        return new Rhino.Geometry.Point3d(-pt.Y, pt.Z, pt.X);
      case 2: // +x
        return new Rhino.Geometry.Point3d(pt.Y, pt.Z, pt.X);
      case 3: // -y
        return new Rhino.Geometry.Point3d(pt.X, pt.Z, pt.Y);
      case 4: // +y
        return new Rhino.Geometry.Point3d(-pt.X, pt.Z, pt.Y);
      case 5: // -z
        return new Rhino.Geometry.Point3d(-pt.X, pt.Y, pt.Z);
      case 6: // +z
      default:
        return new Rhino.Geometry.Point3d(pt.X, pt.Y, pt.Z);
      }
    }

    void CreateUV(DLObjectBuilder ioObjBuilder)
    {
      if (MTMaterial.EMappingMode.kUnknow != mMappingMode) {
        // An identity UV matrix skips the per-point multiply.
        bool tr = !DLTools.IsIdentity(mUVMatrix);
        int nbFace = mMesh.Faces.Count;
        Rhino.Geometry.Collections.MeshTextureCoordinateList uvs = null;
        Rhino.Geometry.Collections.MeshFaceNormalList nmls = null;
        if(MTMaterial.EMappingMode.kUV == mMappingMode) {
          uvs = mMesh.TextureCoordinates;
          // Texture coordinates must exist for each vertex. On a count mismatch, no UV face is
          // added at all.
          if(uvs.Count != mMesh.Vertices.Count) {
            DBTools.DebugF("DL4Rhino.DLMTMesh.CreateUV - texturesCoordinates count differ from vertices count ({0} != {1})", uvs.Count, mMesh.Vertices.Count);
            return;
          }
        }
        else if(MTMaterial.EMappingMode.kWCSBox == mMappingMode) {
          nmls = mMesh.FaceNormals;
          if(nbFace != nmls.Count) {
            if(0 < nmls.Count)
              DBTools.DebugF("DL4Rhino.DLMTMesh.CreateUV - Existing faces normals doesn't fit face count", nbFace, nmls.Count);
            // Face normals are recomputed only when their count differs from the face count. If
            // the counts still differ afterwards, no UV face is added.
            if(!nmls.ComputeFaceNormals())
              DBTools.DebugF("DL4Rhino.DLMTMesh.CreateUV - ComputeFaceNormals returned false");
            if(nbFace != nmls.Count) {
              DBTools.DebugF("DL4Rhino.DLMTMesh.CreateUV - faces count different of faces normals count ({0} != {1})", nbFace, nmls.Count);
              return;
            }
          }
        }
        Rhino.Geometry.Vector3d n = new Rhino.Geometry.Vector3d();
        Rhino.Geometry.Point3d pt;
        // The array is reused across faces. For triangles only the first three slots are set, and
        // the quad flag tells the builder how many to read.
        Rhino.Geometry.Point2f[] pts = new Rhino.Geometry.Point2f[4];
        for (int f = 0; f < nbFace; ++f) {
          Rhino.Geometry.MeshFace face = mMesh.Faces.GetFace(f);
          if (null != nmls) n = (Rhino.Geometry.Vector3d)nmls[f];
          bool quad = face.IsQuad;
          int count = quad ? 4 : 3;
          for (int i = 0; i < count; ++i) {
            int index = face[i];
            if (null != uvs) {
              pts[i] = uvs[index];
              if (tr) {
                // Each UV is lifted to (u, v, 0) so the 3D matrix can apply, then cut back to two
                // floats.
                pt = mUVMatrix * new Rhino.Geometry.Point3d(pts[i].X, pts[i].Y, 0.0);
                pts[i].X = (float)pt.X;
                pts[i].Y = (float)pt.Y;
              }
            }
            else {
              // Without texture coordinates the vertex position is projected: through
              // WcsBoxMapping when face normals exist, otherwise its X and Y are used as they are.
              pt = (Rhino.Geometry.Point3d)mMesh.Vertices[index];
              if (null != nmls)
                pt = WcsBoxMapping(pt, n);
              if (tr) pt = mUVMatrix * pt;
              pts[i] = new Rhino.Geometry.Point2f((float)pt.X, (float)pt.Y);
            }
          }
          ioObjBuilder.AddUVFace(quad, pts);
        }
      }
    }
    public void CreateMTObject(DLObjectBuilder ioObjBuilder)
    {
      if (null == mMesh) throw new NullReferenceException("DL4Rhino.DLMTMesh.CreateMTObject is null");
      string infos = "";
      int nbVertice = mMesh.Vertices.Count;
      int nbFace = mMesh.Faces.Count;
      // Reserves one UV face per face when a mapping mode is set, matching what CreateUV emits
      // when it succeeds.
      int texCoord = MTMaterial.EMappingMode.kUnknow == mMappingMode ? 0 : nbFace;
      int nbNormals = 0;
      if (null != mMesh.Normals) {
        nbNormals = mMesh.Normals.Count;
        infos += string.Format(" Normals={0}", nbNormals);
      }
      // The builder gets the counts first. Vertices, faces with both material ids, UV faces and
      // normals then follow in this fixed order.
      ioObjBuilder.StartMesh(nbVertice, nbFace, texCoord, nbNormals);

      for (int v = 0; v < nbVertice; ++v) {
        try {
          Rhino.Geometry.Point3f pos = mMesh.Vertices[v];
          ioObjBuilder.AddVertice(pos);
        }
        catch (System.Exception e) {
          // for debug only
          DBTools.DebugF("=== DL4Rhino.DLMTMesh.CreateMTObject caught exception \"{0}\"", e.Message);
          DBTools.DebugF("Index={0} nb={1}", v, nbVertice);
          // The failing index is logged and the same exception is rethrown.
          throw;
        }
      }
      for (int f = 0; f < nbFace; ++f) {
        Rhino.Geometry.MeshFace face = mMesh.Faces.GetFace(f);
        ioObjBuilder.AddFace(face, mFrontMaterial, mBackMaterial);
      }
      CreateUV(ioObjBuilder);
      for (int n = 0; n < nbNormals; ++n) {
        Rhino.Geometry.Vector3f normal = mMesh.Normals[n];
        ioObjBuilder.AddNormal(normal);
      }
    }
    #endregion Member methods
  }
}
