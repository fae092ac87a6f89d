/*
 * Small state holders used during synchronisation. DLObjectTime pairs a timestamp taken at
 * construction with a previous timestamp and a request flag. DLResult carries a problem code that
 * stays kBug until set. DLCamera snapshots a perspective viewport's name, id and camera transform
 * and passes them, with a timestamp, to DLNativeBridge through Setup.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Runtime.InteropServices;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;

namespace DL4Rhino
{
	public class DLObjectTime
	{
		public UInt64 mTimeStamp = DLTools.GetCurrentTimeStamp();
		public UInt64 mPreviousTimeStamp;
		public bool mRequested = false;
	}

	public class DLResult
	{
		public DLSyncException.EProblem mProblem = DLSyncException.EProblem.kBug;
	}

	public class DLCamera
	{
		/// <summary>
		/// Returns null for a null or non-perspective viewport, or when the look-at transform or
		/// its inverse cannot be built. The stored matrix is that inverse, mapping view space back
		/// to world space.
		/// </summary>
		public static DLCamera CreateFromView(RhinoViewport vp)
		{
			Transform lWorldToViewXform;
			if (vp != null && vp.IsPerspectiveProjection && DLTools.TryLookAt(out lWorldToViewXform, vp.CameraLocation, vp.CameraTarget, vp.CameraUp))
			{
				Transform lViewToWorldXForm;
				if (lWorldToViewXform.TryGetInverse(out lViewToWorldXForm))
				{
					return new DLCamera
					{
						mName = vp.Name,
						mId = vp.Id,
						mViewMatrix = lViewToWorldXForm
					};
				}
			}
			return null;
		}

		/// <summary>
		/// Equals and GetHashCode ignore mTimeStamp, so refreshing it changes what Setup sends
		/// without changing equality.
		/// </summary>
		public void ForceSend()
		{
			mTimeStamp = DLTools.GetCurrentTimeStamp();
		}

		public override bool Equals(object obj)
		{
			DLCamera lCamera = obj as DLCamera;
			if (lCamera == null)
			{
				return false;
			}
			if (mName != lCamera.mName)
			{
				return false;
			}
			if (mId != lCamera.mId)
			{
				return false;
			}
			if (mViewMatrix != lCamera.mViewMatrix)
			{
				return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			return mName.GetHashCode() + mId.GetHashCode() + mViewMatrix.GetHashCode();
		}

		public void Setup(HandleRef inSynchronizer)
		{
			DLNativeBridge.DLRhinoNative_SetupView(inSynchronizer, this.mName, this.mId.ToString(), this.mViewMatrix.ToFloatArray(true), this.mTimeStamp);
		}

		private string mName;
		private Guid mId;
		private Transform mViewMatrix;
		private UInt64 mTimeStamp = DLTools.GetCurrentTimeStamp();
	}
}
