/*
 * Runs DL4RhinoSynchronize on the example document and on documents changed through RhinoCommon,
 * then checks the tab-separated scene file written for that sync. The checks cover the layer node
 * hierarchy, object geometry counts, materials, instances, merge keys and substitutions. They also
 * cover rebuild counts on a second sync and the failure and cancel paths. Lines are matched by
 * kind and name with Host.Line or by object id with Host.ObjectLine, and key=value fields are read
 * with Host.Field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DL4Rhino;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;
using WF = System.Windows.Forms;

namespace DL4Rhino.Tests
{
  public class SynchronizeTests
  {
    /// <summary>
    /// Asserts the command's result, then returns the scene lines, which are empty if no scene file
    /// was written.
    /// </summary>
    static string[] Synchronize(RhinoDoc doc, Result expected = Result.Success)
    {
      Assert.Equal(expected, Host.Run("DL4RhinoSynchronize"));
      return Host.Scene(doc);
    }

    [Fact]
    public void AFirstSynchronizeSendsTheDocumentScene()
    {
      RhinoDoc doc = Host.NewDocument();
      string[] scene = Synchronize(doc);

      // The root node named Unsaved parents the Building node, which parents Walls, so layer
      // nesting becomes node nesting.
      string project = Host.Field(scene.First(l => l.StartsWith("node\t") && l.Contains("\tname=Unsaved\t")), "id");
      string building = scene.First(l => l.Contains("\tname=Building\t"));
      string walls = scene.First(l => l.Contains("\tname=Walls\t"));
      Assert.Equal(project, Host.Field(building, "parent"));
      Assert.Equal(Host.Field(building, "id"), Host.Field(walls, "parent"));

      string box = Host.Line(scene, "object", "Wall box");
      Assert.Equal(Host.Field(walls, "id"), Host.Field(box, "layer"));
      // The box mesh's 8 vertices and 6 faces are sent as 12 triangles, and its backmaterials
      // field is a literal dash, unlike Floor's below.
      Assert.Equal("8", Host.Field(box, "vertices"));
      Assert.Equal("12", Host.Field(box, "triangles"));
      Assert.Equal("-", Host.Field(box, "backmaterials"));
      string wood = Host.Line(scene, "material", "Wood");
      Assert.Equal(Host.Field(wood, "id"), Host.Field(box, "materials"));
      Assert.EndsWith("wood.png:1", Host.Field(wood, "texture"));

      Assert.Equal(Host.Field(Host.Line(scene, "object", "Floor"), "materials"), Host.Field(Host.Line(scene, "object", "Floor"), "backmaterials"));
      // Screw is found by id rather than name, and its line reports 0 vertices.
      Assert.Equal("0", Host.Field(Host.ObjectLine(scene, Host.IdOf(doc, "Screw")), "vertices"));
      Assert.Equal("24", Host.Field(Host.Line(scene, "object", "Lamp"), "triangles"));
      Assert.Contains(scene, l => l.StartsWith("material\t") && l.Contains("\tname=Lamp shade\t"));

      string chair1 = Host.ObjectLine(scene, Host.IdOf(doc, "Chair 1"));
      string chair2 = Host.ObjectLine(scene, Host.IdOf(doc, "Chair 2"));
      Assert.Equal("8", Host.Field(chair1, "vertices"));
      // Chair 2's instanceof field names Chair 1's object id, and Chair 1 carries the 8 vertices.
      Assert.Equal(Host.IdOf(doc, "Chair 1").ToString(), Host.Field(chair2, "instanceof"));
      Assert.Equal(6, scene.Count(l => l.StartsWith("object\t")));
      Assert.Contains(scene, l => l.StartsWith("view\t") && l.Contains("\tname=Perspective\t"));
    }

    [Fact]
    public void ABlockPlacedAsIsInAnotherBlockKeepsItsOwnGeometry()
    {
      RhinoDoc doc = Host.NewDocument();
      Host.Ui(() =>
      {
        ObjectAttributes concrete = new ObjectAttributes { LayerIndex = 0, MaterialIndex = 1 };
        // Each CreateFromBox with 1, 1, 1 divisions gives 8 vertices. Bench's definition holds a
        // Seat reference plus its own box, so Bench totals 16 while the lone Seat keeps 8.
        int seat = doc.InstanceDefinitions.Add("Seat", "", new Point3d(0, 0, 0), new GeometryBase[] { Mesh.CreateFromBox(new BoundingBox(new Point3d(0, 0, 0), new Point3d(450, 450, 450)), 1, 1, 1) }, new[] { concrete });
        int bench = doc.InstanceDefinitions.Add("Bench", "", new Point3d(0, 0, 0), new GeometryBase[] { new InstanceReferenceGeometry(doc.InstanceDefinitions[seat], Transform.Identity),
          Mesh.CreateFromBox(new BoundingBox(new Point3d(1000, 0, 0), new Point3d(1450, 450, 450)), 1, 1, 1) }, new[] { concrete, concrete });
        doc.Objects.AddInstanceObject(bench, Transform.Translation(0, 5000, 0), new ObjectAttributes { Name = "Bench", LayerIndex = 0 });
        doc.Objects.AddInstanceObject(seat, Transform.Translation(0, 8000, 0), new ObjectAttributes { Name = "Seat", LayerIndex = 0 });
      });
      string[] scene = Synchronize(doc);
      Assert.Equal("16", Host.Field(Host.Line(scene, "object", "Bench"), "vertices"));
      Assert.Equal("8", Host.Field(Host.Line(scene, "object", "Seat"), "vertices"));
    }

    [Fact]
    public void SublayersOfTheSameNameUnderOtherLayersAreOtherNodes()
    {
      RhinoDoc doc = Host.NewDocument();
      Host.Ui(() =>
      {
        // A second Walls layer under a new Site layer; Fence sits on it, so its layer field must
        // name that node, not the Walls under Building.
        int site = doc.Layers.Add(new Layer { Name = "Site" });
        int walls = doc.Layers.Add(new Layer { Name = "Walls", ParentLayerId = doc.Layers[site].Id });
        doc.Objects.AddMesh(Mesh.CreateFromBox(new BoundingBox(new Point3d(0, 0, 0), new Point3d(300, 300, 300)), 1, 1, 1), new ObjectAttributes { Name = "Fence", LayerIndex = walls });
      });
      string[] scene = Synchronize(doc);
      string site = Host.Field(Host.Line(scene, "node", "Site"), "id");
      string[] walls = scene.Where(l => l.StartsWith("node\t") && l.Contains("\tname=Walls\t")).ToArray();
      Assert.Equal(2, walls.Select(l => Host.Field(l, "id")).Distinct().Count());
      Assert.Equal(Host.Field(walls.Single(l => Host.Field(l, "parent") == site), "id"), Host.Field(Host.Line(scene, "object", "Fence"), "layer"));
    }

    [Fact]
    public void ASecondSynchronizeResendsOnlyWhatChangedAndDropsWhatWasDeleted()
    {
      RhinoDoc doc = Host.NewDocument();
      Synchronize(doc);
      // Only Wall box moves before the second synchronize, so its builds count becomes 2 while
      // Floor's stays 1.
      Host.Ui(() => doc.Objects.Transform(Host.IdOf(doc, "Wall box"), Transform.Translation(0, 0, 500), true));
      string[] scene = Synchronize(doc);
      Assert.Equal("0", Host.Field(scene[0], "mode"));
      Assert.Equal("2", Host.Field(Host.Line(scene, "object", "Wall box"), "builds"));
      Assert.Equal("1", Host.Field(Host.Line(scene, "object", "Floor"), "builds"));

      // After the change to material index 1 and Lamp's deletion, Floor's count rises to 2, Wall
      // box stays at 2 and Lamp has no line.
      Host.Ui(() => doc.Materials.Modify(doc.Materials[1], 1, false));
      Host.Ui(() => doc.Objects.Delete(Host.IdOf(doc, "Lamp"), true));
      scene = Synchronize(doc);
      Assert.Equal("2", Host.Field(Host.Line(scene, "object", "Floor"), "builds"));
      Assert.Equal("2", Host.Field(Host.Line(scene, "object", "Wall box"), "builds"));
      Assert.Null(Host.Line(scene, "object", "Lamp"));
    }

    [Fact]
    public void MergeByLayerGivesTheLayersFullNamesAsMergeKeys()
    {
      RhinoDoc doc = Host.NewDocument();
      DLDocSync.GetDocSync(doc).mOptions.mMerge = DLOptions.EMerge.kMergeByLayer;
      string[] scene = Synchronize(doc);
      // Merge keys are layer full paths joined by a colon: Wall box on Walls under Building gives
      // Building:Walls, and Floor on Building gives Building.
      Assert.Equal("Building:Walls", Host.Field(Host.Line(scene, "object", "Wall box"), "mergekey"));
      Assert.Equal("Building", Host.Field(Host.Line(scene, "object", "Floor"), "mergekey"));
    }

    [Fact]
    public void SubstituteMaterialsGivesTheTwinmotionMaterialOfATranslatedName()
    {
      RhinoDoc doc = Host.NewDocument();
      DLDocSync.GetDocSync(doc).mOptions.mUseTwinmotionMaterials = true;
      string[] scene = Synchronize(doc);
      Assert.Equal("0b9d8c7a-6e5f-4a3b-8c2d-1e0f9a8b7c6d:1:808080", Host.Field(Host.Line(scene, "material", "Béton"), "substitution"));
      // Wood has no substitution field at all, so Field returns null.
      Assert.Null(Host.Field(Host.Line(scene, "material", "Wood"), "substitution"));

      string csv = System.IO.Path.GetTempFileName();
      // A trailing comma keeps an empty last field and a quoted empty pair reads as an empty
      // string: Grass,Herbe, gives three fields and Water,"" gives two.
      System.IO.File.WriteAllLines(csv, new[] { "Grass,Herbe,", "Water,\"\"" });
      Assert.Equal(new[] { new[] { "Grass", "Herbe", "" }, new[] { "Water", "" } }, DLTools.ReadCSVFileMSStyle(csv));
      System.IO.File.Delete(csv);
    }

    [Fact]
    public void ABadPortEndsInThePortProblemAlertAndFailure()
    {
      RhinoDoc doc = Host.NewDocument();
      DLOptions options = DLDocSync.GetDocSync(doc).mOptions;
      options.mUsePort = true;
      // 70000 is above the highest TCP port, 65535, so the sync fails. The one alert it shows is
      // closed by Host and its title, the DLDirectLink string, is recorded.
      options.mPort = "70000";
      List<string> alerts = new List<string>();
      Assert.Equal(Result.Failure, Host.Run("DL4RhinoSynchronize", titles: alerts));
      Assert.Equal(new[] { Host.String("DLDirectLink") }, alerts);
      Assert.Contains("Show synchronization problem alert kPortError", Host.Log());
    }

    [Fact]
    public void CancelInTheProgressDialogEndsInCancel()
    {
      RhinoDoc doc = Host.NewDocument();
      Host.Ui(() =>
      {
        // Four hundred extra boxes give the sync enough objects for its progress dialog to be
        // shown, so the handler can press Cancel.
        for (int i = 0; i < 400; ++i)
          doc.Objects.AddMesh(Mesh.CreateFromBox(new BoundingBox(new Point3d(i * 100, 0, 0), new Point3d(i * 100 + 60, 60, 60)), 1, 1, 1), null);
      });
      Result result = Host.Run("DL4RhinoSynchronize", form =>
      {
        if (form.Text != Host.String("DLRhinoProgressionDialogTitle"))
          return false;
        Host.Find<WF.Button>(form, b => b.Text == Host.String("DLRhinoCancel")).PerformClick();
        return true;
      });
      Assert.Equal(Result.Cancel, result);
      Assert.Contains("Show synchronization problem alert kUserCancel", Host.Log());
    }

    [Fact]
    public void TheNativeMenusFirstItemSynchronizes()
    {
      RhinoDoc doc = Host.NewDocument();
      // With no script, the action calls the native menu's item 1 on the background task, and
      // LastCommandResult then reports the synchronize it ran.
      Host.Run(null, action: () => Host.DLRhinoNative_ChooseMenuItem(1));
      Assert.Equal(Result.Success, Command.LastCommandResult);
      Assert.NotNull(Host.Line(Host.Scene(doc), "object", "Wall box"));
    }
  }
}
