// Stand-in for Rhino 6's document file (.3dm): what the RhinoCommon stand-in's document holds (units, layers,
// materials, bitmaps, blocks, objects and views) in a plain binary form, then the plug-ins' chunks. Rhino itself
// (a CAD host) is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino
{
  static class File3dm
  {
    static void WriteColor(BinaryWriter w, System.Drawing.Color c) { w.Write(c.ToArgb()); }
    static System.Drawing.Color ReadColor(BinaryReader r) { return System.Drawing.Color.FromArgb(r.ReadInt32()); }
    static void WritePoint(BinaryWriter w, Point3d p) { w.Write(p.X); w.Write(p.Y); w.Write(p.Z); }
    static Point3d ReadPoint(BinaryReader r) { return new Point3d(r.ReadDouble(), r.ReadDouble(), r.ReadDouble()); }

    static void WriteAttributes(BinaryWriter w, ObjectAttributes a)
    {
      w.Write(a.Name ?? ""); w.Write(a.LayerIndex); w.Write(a.MaterialIndex); w.Write(a.Visible); w.Write((int)a.Mode);
    }

    static ObjectAttributes ReadAttributes(BinaryReader r)
    {
      ObjectAttributes a = new ObjectAttributes { Name = r.ReadString(), LayerIndex = r.ReadInt32(), MaterialIndex = r.ReadInt32(), Visible = r.ReadBoolean(), Mode = (ObjectMode)r.ReadInt32() };
      if (a.Name == "")
        a.Name = null;
      return a;
    }

    static void WriteMesh(BinaryWriter w, Mesh m)
    {
      w.Write(m.Vertices.Count);
      for (int i = 0; i < m.Vertices.Count; ++i) { w.Write(m.Vertices[i].X); w.Write(m.Vertices[i].Y); w.Write(m.Vertices[i].Z); }
      w.Write(m.Faces.Count);
      for (int i = 0; i < m.Faces.Count; ++i) { w.Write(m.Faces[i].A); w.Write(m.Faces[i].B); w.Write(m.Faces[i].C); w.Write(m.Faces[i].D); }
      w.Write(m.TextureCoordinates.Count);
      for (int i = 0; i < m.TextureCoordinates.Count; ++i) { w.Write(m.TextureCoordinates[i].X); w.Write(m.TextureCoordinates[i].Y); }
      w.Write(m.Normals.Count);
      for (int i = 0; i < m.Normals.Count; ++i) { w.Write(m.Normals[i].X); w.Write(m.Normals[i].Y); w.Write(m.Normals[i].Z); }
    }

    static Mesh ReadMesh(BinaryReader r)
    {
      Mesh m = new Mesh();
      for (int i = r.ReadInt32(); i > 0; --i) m.Vertices.Add(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
      for (int i = r.ReadInt32(); i > 0; --i) m.Faces.AddFace(r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32());
      for (int i = r.ReadInt32(); i > 0; --i) m.TextureCoordinates.Add(r.ReadSingle(), r.ReadSingle());
      for (int i = r.ReadInt32(); i > 0; --i) m.Normals.Add(new Vector3f(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
      return m;
    }

    /// <summary>A geometry: 'm' mesh, 'b' brep (its render mesh), 'i' block instance (definition index and transform).</summary>
    static void WriteGeometry(BinaryWriter w, GeometryBase g, RhinoDoc doc)
    {
      // A brep, and any Surface (which derives from Brep here), is saved only as its render mesh;
      // Rhino's .3dm stores a brep's own surfaces and trims.
      if (g is Mesh) { w.Write('m'); WriteMesh(w, (Mesh)g); }
      else if (g is Brep) { w.Write('b'); WriteMesh(w, ((Brep)g).RenderMesh); }
      else
      {
        InstanceReferenceGeometry instance = (InstanceReferenceGeometry)g;
        w.Write('i');
        w.Write(instance.Definition.Index);
        foreach (float f in instance.Xform.ToFloatArray(true)) w.Write((double)f);
      }
    }

    static GeometryBase ReadGeometry(BinaryReader r, RhinoDoc doc)
    {
      char kind = r.ReadChar();
      if (kind == 'm') return ReadMesh(r);
      if (kind == 'b') return new Brep(ReadMesh(r));
      InstanceDefinition definition = doc.InstanceDefinitions[r.ReadInt32()];
      Transform t = new Transform();
      for (int row = 0; row < 4; ++row)
        for (int col = 0; col < 4; ++col)
          t[row, col] = r.ReadDouble();
      return new InstanceReferenceGeometry(definition, t);
    }

    /// <summary>
    /// Writes a plain .NET BinaryWriter stream with a few fields per table in a fixed order, which
    /// Read must mirror exactly; Rhino's own .3dm uses the openNURBS chunked format instead, so the
    /// two are not interchangeable.
    /// </summary>
    public static void Write(RhinoDoc doc, BinaryWriter w)
    {
      w.Write((int)doc.ModelUnitSystem);
      w.Write(doc.Layers.Count - 1);
      foreach (Layer l in doc.Layers.Skip(1)) { w.Write(l.Name ?? ""); w.Write(l.Id.ToByteArray()); w.Write(l.ParentLayerId.ToByteArray()); w.Write(l.RenderMaterialIndex); w.Write(l.IsVisible); }
      w.Write(doc.Materials.Count);
      foreach (Material m in doc.Materials)
      {
        w.Write(m.Name ?? ""); w.Write(m.Id.ToByteArray());
        WriteColor(w, m.DiffuseColor); WriteColor(w, m.AmbientColor); WriteColor(w, m.SpecularColor); WriteColor(w, m.TransparentColor);
        w.Write(m.Reflectivity); w.Write(m.IndexOfRefraction); w.Write(m.Transparency); w.Write(m.AlphaTransparency);
        Texture[] textures = m.GetTextures();
        w.Write(textures.Length);
        foreach (Texture t in textures) { w.Write(t.FileName ?? ""); w.Write((int)t.TextureType); }
      }
      w.Write(doc.Bitmaps.Count);
      foreach (BitmapEntry b in doc.Bitmaps) w.Write(b.FileName);
      w.Write(doc.InstanceDefinitions.Count);
      foreach (InstanceDefinition d in doc.InstanceDefinitions)
      {
        w.Write(d.Name ?? ""); w.Write(d.Description ?? "");
        RhinoObject[] objects = d.GetObjects();
        w.Write(objects.Length);
        foreach (RhinoObject o in objects) { WriteGeometry(w, o.Geometry, doc); WriteAttributes(w, o.Attributes); }
      }
      RhinoObject[] all = doc.Objects.ToArray();
      w.Write(all.Length);
      foreach (RhinoObject o in all) { w.Write(o.Id.ToByteArray()); WriteGeometry(w, o.Geometry, doc); WriteAttributes(w, o.Attributes); }
      // Only the active viewport's name, projection kind, camera location and target are kept for
      // each view; a Rhino file keeps many more view settings.
      RhinoView[] views = doc.Views.GetViewList(true, false);
      w.Write(views.Length);
      foreach (RhinoView v in views)
      {
        RhinoViewport vp = v.ActiveViewport;
        w.Write(vp.Name); w.Write(vp.IsPerspectiveProjection); WritePoint(w, vp.CameraLocation); WritePoint(w, vp.CameraTarget);
      }
    }

    public static void Read(RhinoDoc doc, BinaryReader r)
    {
      doc.ModelUnitSystem = (UnitSystem)r.ReadInt32();
      for (int i = r.ReadInt32(); i > 0; --i)
        doc.Layers.Add(new Layer { Name = r.ReadString(), Id = new Guid(r.ReadBytes(16)), ParentLayerId = new Guid(r.ReadBytes(16)), RenderMaterialIndex = r.ReadInt32(), IsVisible = r.ReadBoolean() });
      for (int i = r.ReadInt32(); i > 0; --i)
      {
        Material m = new Material { Name = r.ReadString(), Id = new Guid(r.ReadBytes(16)), DiffuseColor = ReadColor(r), AmbientColor = ReadColor(r), SpecularColor = ReadColor(r), TransparentColor = ReadColor(r),
                                    Reflectivity = r.ReadDouble(), IndexOfRefraction = r.ReadDouble(), Transparency = r.ReadDouble(), AlphaTransparency = r.ReadBoolean() };
        for (int t = r.ReadInt32(); t > 0; --t)
          m.SetTexture(new Texture { FileName = r.ReadString(), TextureType = (TextureType)r.ReadInt32() });
        doc.Materials.Add(m);
      }
      for (int i = r.ReadInt32(); i > 0; --i)
        doc.Bitmaps.AddBitmap(r.ReadString(), false);
      for (int i = r.ReadInt32(); i > 0; --i)
      {
        string name = r.ReadString(), description = r.ReadString();
        List<GeometryBase> geometry = new List<GeometryBase>();
        List<ObjectAttributes> attributes = new List<ObjectAttributes>();
        for (int o = r.ReadInt32(); o > 0; --o) { geometry.Add(ReadGeometry(r, doc)); attributes.Add(ReadAttributes(r)); }
        doc.InstanceDefinitions.Add(name, description, new Point3d(0, 0, 0), geometry, attributes);
      }
      for (int i = r.ReadInt32(); i > 0; --i)
      {
        Guid id = new Guid(r.ReadBytes(16));
        GeometryBase g = ReadGeometry(r, doc);
        doc.Objects.Add(g, ReadAttributes(r), id);
      }
      for (int i = r.ReadInt32(); i > 0; --i)
        doc.Views.Add(r.ReadString(), r.ReadBoolean(), ReadPoint(r), ReadPoint(r));
    }
  }
}
