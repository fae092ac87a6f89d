// Does Rhino's part to start the Twinmotion Direct Link plug-in (through the RhinoCommon stand-in): creates the main
// window, loads DL4Rhino from beside this program, opens a small document, then runs each line typed on standard
// input as a command, until the end of input, then closes the document and quits.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.Render;
using Rhino.UI;

namespace Example
{
  public static class Program
  {
    [STAThread]
    public static void Main()
    {
      Eto.Forms.Form mainWindow = CreateMainWindow();
      PlugIn.LoadPlugIn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DL4Rhino.dll"));
      CreateDocument();

      new Thread(() =>
      {
        string line;
        while ((line = Console.ReadLine()) != null)
          if (line.Trim() != "")
            RhinoApp.RunScript(line, true);
        mainWindow.ControlObject.BeginInvoke(new Action(mainWindow.ControlObject.Close));
      }) { IsBackground = true }.Start();

      System.Windows.Forms.Application.Run(mainWindow.ControlObject);
      RhinoDoc.ActiveDoc?.Dispose(); // as Rhino when it quits: it closes its document
    }

    /// <summary>Rhino's main window, shown on this thread, which becomes Rhino's UI thread.</summary>
    public static Eto.Forms.Form CreateMainWindow()
    {
      Eto.Forms.Form mainWindow = new Eto.Forms.Form { Title = "Rhino 6", ClientSize = new Eto.Drawing.Size(900, 600), Content = new Eto.Forms.Label { Text = "Commands are read from standard input." } };
      RhinoEtoApp.MainWindow = mainWindow;
      mainWindow.Show();
      return mainWindow;
    }

    static Mesh Box(double x, double y, double z, double size)
    {
      return Mesh.CreateFromBox(new BoundingBox(new Point3d(x, y, z), new Point3d(x + size, y + size, z + size)), 1, 1, 1);
    }

    /// <summary>A small document in millimeters: two layers, one inside the other; a textured material and one named
    /// for substitution; a box mesh, a brep-like open surface, a block placed twice, an object under 50 mm, an object
    /// with custom render primitives; a perspective view and a parallel one.</summary>
    public static RhinoDoc CreateDocument()
    {
      RhinoDoc doc = RhinoDoc.Create(null);

      int building = doc.Layers.Add(new Layer { Name = "Building" });
      int walls = doc.Layers.Add(new Layer { Name = "Walls", ParentLayerId = doc.Layers[building].Id });

      string woodFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wood.png");
      Material wood = new Material { Name = "Wood", DiffuseColor = System.Drawing.Color.SaddleBrown };
      wood.SetBitmapTexture(woodFile);
      doc.Bitmaps.AddBitmap(woodFile, false);
      RenderMaterial woodRender = RenderMaterial.CreateBasicMaterial(wood);
      doc.RenderMaterials.Add(woodRender);
      doc.RenderTextures.Add(woodRender.GetTextureFromUsage(RenderMaterial.StandardChildSlots.Diffuse));
      int woodIndex = doc.Materials.Add(wood);
      int concreteIndex = doc.Materials.Add(new Material { Name = "Béton", DiffuseColor = System.Drawing.Color.Gray });

      doc.Objects.AddMesh(Box(0, 0, 0, 1000), new ObjectAttributes { Name = "Wall box", LayerIndex = walls, MaterialIndex = woodIndex });

      Mesh plane = new Mesh();
      plane.Vertices.Add(0, 0, 0); plane.Vertices.Add(4000, 0, 0); plane.Vertices.Add(4000, 4000, 0); plane.Vertices.Add(0, 4000, 0);
      plane.Faces.AddFace(0, 1, 2, 3);
      doc.Objects.AddBrep(new Brep(plane), new ObjectAttributes { Name = "Floor", LayerIndex = building, MaterialIndex = concreteIndex });

      int chair = doc.InstanceDefinitions.Add("Chair", "A block", new Point3d(0, 0, 0), new GeometryBase[] { Box(0, 0, 0, 450) },
                                              new ObjectAttributes[] { new ObjectAttributes { LayerIndex = building, MaterialIndex = woodIndex } });
      doc.Objects.AddInstanceObject(chair, Transform.Translation(2000, 500, 0), new ObjectAttributes { Name = "Chair 1", LayerIndex = building });
      doc.Objects.AddInstanceObject(chair, Transform.Translation(2000, 1500, 0), new ObjectAttributes { Name = "Chair 2", LayerIndex = building });

      doc.Objects.AddMesh(Box(3000, 3000, 0, 10), new ObjectAttributes { Name = "Screw", LayerIndex = building });

      Guid lamp = doc.Objects.AddMesh(Box(3500, 500, 0, 300), new ObjectAttributes { Name = "Lamp", LayerIndex = building });
      RenderPrimitiveList primitives = new RenderPrimitiveList();
      primitives.Add(Box(3500, 500, 0, 300), RenderMaterial.CreateBasicMaterial(new Material { Name = "Lamp shade", DiffuseColor = System.Drawing.Color.Yellow }));
      primitives.Add(Box(3600, 600, 300, 100), null);
      doc.Objects.FindId(lamp).CustomRenderPrimitives = primitives;

      doc.Views.Add("Perspective", true, new Point3d(-5000, -8000, 4000), new Point3d(2000, 2000, 0));
      doc.Views.Add("Top", false, new Point3d(2000, 2000, 10000), new Point3d(2000, 2000, 0));
      return doc;
    }
  }
}
