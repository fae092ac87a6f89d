/*
 * Wraps a native mesh builder for one object and reports its progress while the mesh is streamed
 * to it. The constructor creates the native builder from the synchronizer handle, the object's Id
 * and a row-major transform, and throws if no handle comes back. Callers run StartProgression,
 * then StartMesh, then the Add* calls for each element, then Finish. Every Add* call advances the
 * sub-phase counter. Quads are split into two triangles and the V texture coordinate is negated.
 * Dispose or the finalizer deletes the native builder through Cleanup.
 */
using System;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Geometry;

namespace DL4Rhino
{
  public class DLObjectBuilder : IDisposable
  {
    /// <summary>
    /// One shared label for the sub-phase shown while any object is built.
    /// </summary>
    static string sSubPhaseBuildingObject = DLStrings.DLRhinoSubPhaseConvertingObject;

    DLIProgression mProgression;
    public int mMaxProgression;
    public int mCurrentProgression;

    HandleRef mObjBuilder;

    public Guid mObjectGuid { get; private set; }

    public DLObjectBuilder(HandleRef inSynchronizer, Guid inGuid, Transform t, DLIProgression inProgression)
    {
      mObjectGuid = inGuid;
      mProgression = inProgression;

      // HandleRef keeps this wrapper alive during native calls that take the handle.
      mObjBuilder = new HandleRef(this, DLNativeBridge.DLRhinoNative_ObjectBuilder_New(inSynchronizer, inGuid.ToString(), t.ToFloatArray(true)));
      if (mObjBuilder.Handle == IntPtr.Zero)
        throw new ArgumentException("DL4Rhino.DLObjectBuilder - Cannot create object builder");
    }

    ~DLObjectBuilder()
    {
      // Release the native object builder.
      Cleanup();
    }

    public void Dispose()
    {
      Cleanup();
      // Now suppress finalization.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The counter restarts at 0 so each object's progress runs from zero to inMaxProgression.
    /// </summary>
    public void StartProgression(int inMaxProgression)
    {
      mCurrentProgression = 0;
      mProgression.StartSubPhase(sSubPhaseBuildingObject, inMaxProgression, 0);
		}

    public void StartMesh(int nbVertices, int nbFaces, int nbUVs, int nbNormals)
    {
      DLNativeBridge.DLRhinoNative_ObjectBuilder_StartMesh(mObjBuilder, nbVertices, nbFaces, nbUVs, nbNormals);
    }

    public void AddVertice(Point3f point)
    {
      DLNativeBridge.DLRhinoNative_ObjectBuilder_AddVertice(mObjBuilder, point.X, point.Y, point.Z);
      // The post-increment reports the value before counting, so the first element reports 0.
      mProgression.SubUpdate(mCurrentProgression++);
    }

    public void AddFace(MeshFace face, int inFrontMatId, int inBackMatId)
    {
      DLNativeBridge.DLRhinoNative_ObjectBuilder_AddFace(mObjBuilder, face.A, face.B, face.C, inFrontMatId, inBackMatId);
      // Quad A,B,C,D is sent as triangles A,B,C and A,C,D, both with the same front and back
      // material ids.
      if (face.IsQuad)
      {
        DLNativeBridge.DLRhinoNative_ObjectBuilder_AddFace(mObjBuilder, face.A, face.C, face.D, inFrontMatId, inBackMatId);
      }

      mProgression.SubUpdate(mCurrentProgression++);
    }

    public void AddUVFace(bool isQuad, Point2f[] uvs)
    {
      // V is negated on the way out, so (0.25, 0.75) arrives as (0.25, -0.75). uvs must hold three
      // points, or four when isQuad is true.
      DLNativeBridge.DLRhinoNative_ObjectBuilder_AddUVFace(mObjBuilder, uvs[0].X, -uvs[0].Y, uvs[1].X, -uvs[1].Y, uvs[2].X, -uvs[2].Y);
      if (isQuad)
      {
        // The second UV triangle uses corners 0,2,3, matching the A,C,D split in AddFace so the
        // UVs line up face by face.
        DLNativeBridge.DLRhinoNative_ObjectBuilder_AddUVFace(mObjBuilder, uvs[0].X, -uvs[0].Y, uvs[2].X, -uvs[2].Y, uvs[3].X, -uvs[3].Y);
      }

      mProgression.SubUpdate(mCurrentProgression++);
    }

    public void AddNormal(Vector3f normal)
    {
      DLNativeBridge.DLRhinoNative_ObjectBuilder_AddNormal(mObjBuilder, normal.X, normal.Y, normal.Z);
      mProgression.SubUpdate(mCurrentProgression++);
    }

    public void Finish(bool inDoubleSide)
    {
      // The native result is passed to ReThrowProblem before the progress sub-phase is reset with
      // an empty label and zero range.
      DLSyncException.ReThrowProblem(DLNativeBridge.DLRhinoNative_ObjectBuilder_Finish(mObjBuilder, inDoubleSide));
      mProgression.StartSubPhase("", 0, 0);
    }

		private void Cleanup()
		{
			// The handle is zeroed after deletion, so a repeated Dispose or a later finalizer call
			// does nothing.
			if (mObjBuilder.Handle != IntPtr.Zero)
			{
				DLNativeBridge.DLRhinoNative_ObjectBuilder_Delete(mObjBuilder);
				mObjBuilder = new HandleRef(this, IntPtr.Zero);
			}
		}
	}
}
