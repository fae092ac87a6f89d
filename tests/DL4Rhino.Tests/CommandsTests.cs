/*
 * Exercises three plug-in commands through Host, which types each command on a background task and
 * answers any window it opens on the UI thread. Camera sends are checked by reading back the scene
 * file written for the document's last synchronize. The About command is checked by scraping its
 * labels and pressing OK. The primitive dump is checked by slicing the log after its length before
 * the command.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;
using WF = System.Windows.Forms;

namespace DL4Rhino.Tests
{
  public class CommandsTests
  {
    /// <summary>
    /// Takes the Perspective view line of the scene file and parses its comma-separated matrix
    /// field into floats; the test below reads indices 3, 7 and 11 as the camera location.
    /// </summary>
    static float[] ViewMatrix(RhinoDoc doc)
    {
      string view = Host.Scene(doc).First(l => l.StartsWith("view\t") && l.Contains("\tname=Perspective\t"));
      return Host.Field(view, "matrix").Split(',').Select(float.Parse).ToArray();
    }

    [Fact]
    public void SendCameraSendsThePerspectiveViewportOnlyAfterASynchronize()
    {
      RhinoDoc doc = Host.NewDocument();
      RhinoViewport viewport = doc.Views.ActiveView.ActiveViewport;
      // With no synchronize yet there is no scene file for the document, so Scene yields an empty
      // array even though the command reports success.
      Assert.Equal(Result.Success, Host.Run("DL4RhinoSendCamera"));
      Assert.Empty(Host.Scene(doc));

      Host.Run("DL4RhinoSynchronize");
      Host.Ui(() => viewport.SetCameraLocations(new Point3d(0, 0, 0), new Point3d(-1000, -9000, 2000)));
      Assert.Equal(Result.Success, Host.Run("DL4RhinoSendCamera"));
      float[] m = ViewMatrix(doc);
      Assert.Equal(new float[] { -1000, -9000, 2000 }, new[] { m[3], m[7], m[11] });

      // After switching to a parallel projection and moving the camera, the re-read matrix must
      // equal the earlier one, so nothing new is sent for this view.
      Host.Ui(() => { viewport.ChangeToParallelProjection(true); viewport.SetCameraLocations(new Point3d(0, 0, 0), new Point3d(0, 0, 5000)); });
      Host.Run("DL4RhinoSendCamera");
      Assert.Equal(m, ViewMatrix(doc));
    }

    [Fact]
    public void AboutShowsTheStatusLineAndClosesOnOk()
    {
      Host.NewDocument();
      string status = null;
      Result result = Host.Run("DL4RhinoAbout", form =>
      {
        // Keeps the first label text starting with DLV=; the OK button is found by its DLStrings
        // text, so a change to that resource changes the lookup too.
        status = Host.All(form).OfType<WF.Label>().Select(l => l.Text).FirstOrDefault(t => t.StartsWith("DLV="));
        Host.Find<WF.Button>(form, b => b.Text == Host.String("DLRhinoOk")).PerformClick();
        return true;
      });
      Assert.Equal(Result.Success, result);
      Assert.Equal("DLV=1.0.8.0, RV=6.0.0.0, MT=10, SD=8", status);
    }

    [Fact]
    public void DumpPrimitiveListWritesTheSelectedObjectsPrimitivesOnly()
    {
      RhinoDoc doc = Host.NewDocument();
      Host.Ui(() => doc.Objects.Select(new[] { Host.IdOf(doc, "Lamp") }));
      // The log file grows across every test of the run, so only the text after this length
      // belongs to this command.
      int start = Host.Log().Length;
      Assert.Equal(Result.Success, Host.Run("DL4RhinoDumpPrimitiveList"));
      string dump = Host.Log().Substring(start);
      // The doubled braces are format escapes that put literal braces around the object id.
      Assert.Contains(string.Format("----- Mesh \"Lamp\" {{{0}}} -----\n\tMesh\n\t\tMesh (8 vertices, 6 faces)\n\t\tRenderMaterial \"Lamp shade\"", Host.IdOf(doc, "Lamp")), dump);
      Assert.DoesNotContain("Wall box", dump);
    }
  }
}
