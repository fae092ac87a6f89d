/*
 * Rhino command that walks the document's objects and traces each object's render primitives for
 * the active view's viewport and display attributes. For each primitive it traces the type, the
 * geometry where it can be read, and the render material. Output goes through DBTools.TraceF; the
 * command line only gets a start line and, on failure, the exception message. Any exception,
 * including one from a document with no active view, is caught, logged to both the command line
 * and DBTools.DebugF, and returned as Result.Failure.
 */
using System;

using Rhino;
using Rhino.Commands;


namespace DL4Rhino
{
	public class DL4RhinoDumpPrimitiveList : Command
	{
		public override string EnglishName
		{
			get
			{
				return "DL4RhinoDumpPrimitiveList";
			}
		}

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			try
			{
				// Unsaved documents have a null Path, so a placeholder string is logged instead.
				string lPath = (doc.Path == null) ? DLStrings.DLUntitled : doc.Path;
				RhinoApp.WriteLine(DLStrings.DLExecutedFor, "DL4RhinoDumpPrimitiveList", lPath);

				Rhino.Display.RhinoView lView = doc.Views.ActiveView;
				// The viewport is wrapped in a ViewportInfo because GetRenderPrimitiveList takes
				// that form together with the pipeline attributes read next.
				Rhino.DocObjects.ViewportInfo lViewportInfo = new Rhino.DocObjects.ViewportInfo(lView.ActiveViewport);
				Rhino.Display.DisplayPipelineAttributes lAttrs = lView.DisplayPipeline.DisplayPipelineAttributes;

				// Deleted and hidden objects are skipped, while locked and normal ones are both
				// included.
				Rhino.DocObjects.ObjectEnumeratorSettings lSettings = new Rhino.DocObjects.ObjectEnumeratorSettings();
				lSettings.DeletedObjects = false;
				lSettings.HiddenObjects = false;
				lSettings.LockedObjects = true;
				lSettings.NormalObjects = true;
				lSettings.VisibleFilter = true;
				lSettings.SelectedObjectsFilter = true;
				lSettings.ObjectTypeFilter = Rhino.DocObjects.ObjectType.None;

				foreach (Rhino.DocObjects.RhinoObject lRhinoObject in doc.Objects.GetObjectList(lSettings))
				{
					DBTools.TraceF("----- {0} -----", lRhinoObject.ToString());
					// A null list means nothing is traced for this object beyond its header line.
					Rhino.Render.RenderPrimitiveList lPrimitives = lRhinoObject.GetRenderPrimitiveList(lViewportInfo, lAttrs);
					if (lPrimitives != null)
					{
						for (int lIndex = 0; lIndex < lPrimitives.Count; lIndex++)
						{
							Rhino.Render.RenderPrimitiveType lType = lPrimitives.PrimitiveType(lIndex);
							// Each listed type prints its name, then its geometry when the
							// matching accessor succeeds. If a Try call returns false, only the
							// type line appears, and types not listed here print nothing from this
							// switch.
							switch (lType)
							{
							case Rhino.Render.RenderPrimitiveType.None:
								DBTools.TraceF("\t{0}", lType.ToString());
								break;

							case Rhino.Render.RenderPrimitiveType.Mesh:
								DBTools.TraceF("\t{0}", lType.ToString());
								Rhino.Geometry.Mesh lMesh = lPrimitives.Mesh(lIndex);
								DBTools.TraceF("\t\t{0}", lMesh.ToString());
								break;

							case Rhino.Render.RenderPrimitiveType.Sphere:
								DBTools.TraceF("\t{0}", lType.ToString());
								Rhino.Geometry.Sphere lSphere;
								if (lPrimitives.TryGetSphere(lIndex, out lSphere))
								{
									DBTools.TraceF("\t\t{0}", lSphere.ToString());
								}
								break;

							case Rhino.Render.RenderPrimitiveType.Plane:
								DBTools.TraceF("\t{0}", lType.ToString());
								Rhino.Geometry.PlaneSurface lPlane;
								if (lPrimitives.TryGetPlane(lIndex, out lPlane))
								{
									DBTools.TraceF("\t\t{0}", lPlane.ToString());
								}
								break;

							case Rhino.Render.RenderPrimitiveType.Box:
								DBTools.TraceF("\t{0}", lType.ToString());
								Rhino.Geometry.Box lBox;
								if (lPrimitives.TryGetBox(lIndex, out lBox))
								{
									DBTools.TraceF("\t\t{0}", lBox.ToString());
								}
								break;

							case Rhino.Render.RenderPrimitiveType.Cone:
								DBTools.TraceF("\t{0}", lType.ToString());
								Rhino.Geometry.Cone lCone;
								Rhino.Geometry.Plane lBasePlane;
								if (lPrimitives.TryGetCone(lIndex, out lCone, out lBasePlane))
								{
									DBTools.TraceF("\t\t{0} | {1}", lCone.ToString(), lBasePlane.ToString());
								}
								break;
							}

							// The material is looked up for every index whatever its type, and
							// printed only when it is not null.
							Rhino.Render.RenderMaterial lMaterial = lPrimitives.Material(lIndex);
							if (lMaterial != null)
							{
								DBTools.TraceF("\t\t{0}", lMaterial.ToString());
							}

						}
						// Disposed after all indices of this object's list have been read, before
						// the next object is fetched.
						lPrimitives.Dispose();
					}
				}

				return Result.Success;
			}
			catch(Exception lException)
			{
				RhinoApp.WriteLine(DLStrings.DLCaughtException, "DL4RhinoDumpPrimitiveList", lException.Message);
				DBTools.DebugF("=== DL4RhinoDumpPrimitiveList caught exception \"{0}\"", lException.Message);
			}
			return Result.Failure;
		}
	}
}
