// Stand-in for Rhino 6 for Mac's RhinoCommon (Rhino, Rhino.Commands, Rhino.PlugIns): the application (command line,
// UI thread, scripts), the document with its events and file, and the host's part of a plug-in (creating it, OnLoad,
// registering its commands, its document chunk). Rhino itself (a CAD host) is not rebuilt: this does plainly what
// the plug-in calls, and the few commands of Rhino's own that the plug-in's users type (_SelAll, _Save, _Open,
// _DocumentProperties).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.PlugIns;
using Rhino.UI;

namespace Rhino
{
  /// <summary>
  /// Imitates the part of Rhino that the plug-in uses. The document is written in this stub's own
  /// format: a signature string, then File3dm's part, then one length-prefixed chunk for each
  /// plug-in type name. Rhino writes an openNURBS 3dm file instead. Commands run from a space-split
  /// script, looked up in a fixed list that each loaded plug-in extends.
  /// </summary>
  public enum UnitSystem
  {
    None = 0, Microns = 1, Millimeters = 2, Centimeters = 3, Meters = 4, Kilometers = 5, Microinches = 6, Mils = 7,
    Inches = 8, Feet = 9, Miles = 10, CustomUnitSystem = 11, Angstroms = 12, Nanometers = 13, Decimeters = 14,
    Dekameters = 15, Hectometers = 16, Megameters = 17, Gigameters = 18, Yards = 19, PrinterPoints = 20,
    PrinterPicas = 21, NauticalMiles = 22, AstronomicalUnits = 23, LightYears = 24, Parsecs = 25, Unset = 255
  }

  namespace ApplicationSettings
  {
    public static class AppearanceSettings
    {
      /// <summary>Windows language id of Rhino's user interface (1033 English).</summary>
      public static int LanguageIdentifier { get; set; } = 1033;
    }
  }

  public static class RhinoApp
  {
    /// <summary>Rhino's major version (6).</summary>
    public static int ExeVersion { get; set; } = 6;
    /// <summary>
    /// Only the major version is filled in, as major.0.0.0, whereas Rhino reports its full build
    /// version.
    /// </summary>
    public static Version Version { get { return new Version(ExeVersion, 0, 0, 0); } }
    public static event EventHandler EscapeKeyPressed;

    public static DirectoryInfo GetExecutableDirectory() { return new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); }

    /// <summary>Prints on Rhino's command line (standard output).</summary>
    public static void WriteLine(string message)
    {
      Console.WriteLine(message);
      Console.Out.Flush();
    }

    public static void WriteLine(string format, params object[] args) { WriteLine(string.Format(format, args)); }

    static System.Windows.Forms.Control UiControl
    {
      get
      {
        System.Windows.Forms.Control c = RhinoEtoApp.MainWindow == null ? null : RhinoEtoApp.MainWindow.ControlObject;
        return c != null && c.IsHandleCreated ? c : null;
      }
    }

    public static bool InvokeRequired { get { return UiControl != null && UiControl.InvokeRequired; } }

    /// <summary>Runs the delegate on the UI thread (the main window's) and waits for it.</summary>
    public static void InvokeOnUiThread(Delegate method, params object[] args)
    {
      if (InvokeRequired)
        UiControl.Invoke(method, args);
      else
        method.DynamicInvoke(args);
    }

    /// <summary>Lets the UI thread handle its pending messages.</summary>
    public static void Wait()
    {
      if (!InvokeRequired)
        System.Windows.Forms.Application.DoEvents();
    }

    internal static void OnEscapeKeyPressed() { EscapeKeyPressed?.Invoke(null, EventArgs.Empty); }

    /// <summary>Runs a command by its English name ("_-Name arguments _Enter") on the UI thread; false when no command has that name.</summary>
    public static bool RunScript(string script, bool echo)
    {
      bool result = false;
      InvokeOnUiThread(new Action(() => { result = Command.RunScript(script, echo); }));
      return result;
    }
  }

  public class DocumentEventArgs : EventArgs
  {
    public RhinoDoc Document { get; private set; }
    internal DocumentEventArgs(RhinoDoc doc) { Document = doc; }
  }

  public class DocumentOpenEventArgs : DocumentEventArgs
  {
    public string FileName { get; private set; }
    internal DocumentOpenEventArgs(RhinoDoc doc, string fileName) : base(doc) { FileName = fileName; }
  }

  public class DocumentSaveEventArgs : DocumentEventArgs
  {
    public string FileName { get; private set; }
    internal DocumentSaveEventArgs(RhinoDoc doc, string fileName) : base(doc) { FileName = fileName; }
  }

  /// <summary>A Rhino document: its tables, its file (File3dm) and the events raised when it changes.</summary>
  public class RhinoDoc
  {
    const string kFileSignature = "Rhino stand-in 3dm 2";
    static uint sSerialNumbers = 0;

    public static RhinoDoc ActiveDoc { get; private set; }

    public static event EventHandler<DocumentEventArgs> NewDocument;
    public static event EventHandler<DocumentOpenEventArgs> BeginOpenDocument;
    public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument;
    public static event EventHandler<DocumentSaveEventArgs> BeginSaveDocument;
    public static event EventHandler<DocumentSaveEventArgs> EndSaveDocument;
    public static event EventHandler<DocumentEventArgs> CloseDocument;
    public static event EventHandler<DocumentEventArgs> DocumentPropertiesChanged;
    public static event EventHandler<MaterialTableEventArgs> MaterialTableEvent;
    public static event EventHandler<RenderContentTableEventArgs> RenderMaterialsTableEvent;
    public static event EventHandler<RenderContentTableEventArgs> RenderTextureTableEvent;
    public static event EventHandler<RhinoObjectEventArgs> AddRhinoObject;
    public static event EventHandler<RhinoReplaceObjectEventArgs> ReplaceRhinoObject;
    public static event EventHandler<RhinoObjectEventArgs> DeleteRhinoObject;
    public static event EventHandler<RhinoObjectEventArgs> UndeleteRhinoObject;
    public static event EventHandler<RhinoObjectEventArgs> PurgeRhinoObject;
    public static event EventHandler<RhinoModifyObjectAttributesEventArgs> ModifyObjectAttributes;
    public static event EventHandler<RhinoTransformObjectsEventArgs> BeforeTransformObjects;

    public class RenderContentTableEventArgs : EventArgs
    {
      public RhinoDoc Document { get; private set; }
      internal RenderContentTableEventArgs(RhinoDoc doc) { Document = doc; }
    }

    public class RenderMaterialAssignmentChangedEventArgs : RenderContentTableEventArgs
    {
      public bool IsLayer { get; private set; }
      public bool IsObject { get { return !IsLayer; } }
      public Guid LayerId { get; private set; }
      public Guid ObjectId { get; private set; }
      internal RenderMaterialAssignmentChangedEventArgs(RhinoDoc doc, bool isLayer, Guid layerId, Guid objectId) : base(doc)
      {
        IsLayer = isLayer; LayerId = layerId; ObjectId = objectId;
      }
    }

    /// <summary>Raises the static event of that name.</summary>
    internal static void Raise<T>(string eventName, T args) where T : EventArgs
    {
      FieldInfo field = typeof(RhinoDoc).GetField(eventName, BindingFlags.NonPublic | BindingFlags.Static);
      (field.GetValue(null) as EventHandler<T>)?.Invoke(null, args);
    }

    internal static void OnRenderMaterialAssignment(RhinoDoc doc, bool isLayer, Guid layerId, Guid objectId)
    {
      RenderMaterialsTableEvent?.Invoke(null, new RenderMaterialAssignmentChangedEventArgs(doc, isLayer, layerId, objectId));
    }

    public uint RuntimeSerialNumber { get; private set; }
    public string Path { get; private set; }
    public string Name { get; private set; }
    public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
    public UnitSystem PageUnitSystem { get; set; } = UnitSystem.Millimeters;
    /// <summary>
    /// Both properties are fixed at false in this stub, whereas Rhino reports whether an undo or a
    /// redo is running.
    /// </summary>
    public bool UndoActive { get { return false; } }
    public bool RedoActive { get { return false; } }
    public ObjectTable Objects { get; private set; }
    public LayerTable Layers { get; private set; } = new LayerTable();
    public MaterialTable Materials { get; private set; }
    public RenderMaterialTable RenderMaterials { get; private set; } = new RenderMaterialTable();
    public RenderTextureTable RenderTextures { get; private set; }
    public BitmapTable Bitmaps { get; private set; } = new BitmapTable();
    public InstanceDefinitionTable InstanceDefinitions { get; private set; }
    public ViewTable Views { get; private set; } = new ViewTable();

    RhinoDoc()
    {
      RuntimeSerialNumber = ++sSerialNumbers;
      Objects = new ObjectTable(this);
      Materials = new MaterialTable(this);
      RenderTextures = new RenderTextureTable(this);
      InstanceDefinitions = new InstanceDefinitionTable(this);
      Layers.Add(new Layer { Name = "Default" });
    }

    /// <summary>A new untitled document, made the active one.</summary>
    public static RhinoDoc Create(string modelTemplateFileName)
    {
      // The template file name is ignored, so the new document always starts with only the Default
      // layer, whereas Rhino builds the new document from that template.
      RhinoDoc doc = new RhinoDoc();
      ActiveDoc = doc;
      NewDocument?.Invoke(null, new DocumentEventArgs(doc));
      return doc;
    }

    /// <summary>Reads a document file written by Write into a new active document, with each plug-in's chunk.</summary>
    public static RhinoDoc Open(string filePath, out bool wasAlreadyOpen)
    {
      // This is never set to true, because each call makes a new RhinoDoc, whereas Rhino hands
      // back the document already open with that file and sets the flag to true.
      wasAlreadyOpen = false;
      RhinoDoc doc = new RhinoDoc { Path = System.IO.Path.GetFullPath(filePath), Name = System.IO.Path.GetFileName(filePath) };
      ActiveDoc = doc;
      BeginOpenDocument?.Invoke(null, new DocumentOpenEventArgs(doc, doc.Path));
      using (BinaryReader reader = new BinaryReader(File.OpenRead(filePath)))
      {
        // Only files in this stub's own format can be read: a real 3dm file fails this signature
        // check and throws.
        if (reader.ReadString() != kFileSignature)
          throw new InvalidDataException(string.Format("\"{0}\" is not a document file", filePath));
        File3dm.Read(doc, reader);
        int chunks = reader.ReadInt32();
        for (int i = 0; i < chunks; ++i)
        {
          string plugInType = reader.ReadString();
          byte[] chunk = reader.ReadBytes(reader.ReadInt32());
          PlugIn.ReadDocumentChunk(plugInType, doc, chunk);
        }
      }
      EndOpenDocument?.Invoke(null, new DocumentOpenEventArgs(doc, doc.Path));
      return doc;
    }

    /// <summary>Writes the document's properties and each loaded plug-in's chunk.</summary>
    public bool Write3dmFile(string path, FileWriteOptions options)
    {
      path = System.IO.Path.GetFullPath(path);
      BeginSaveDocument?.Invoke(null, new DocumentSaveEventArgs(this, path));
      using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
      {
        writer.Write(kFileSignature);
        File3dm.Write(this, writer);
        List<KeyValuePair<string, byte[]>> chunks = PlugIn.WriteDocumentChunks(this, options);
        writer.Write(chunks.Count);
        foreach (KeyValuePair<string, byte[]> chunk in chunks)
        {
          writer.Write(chunk.Key);
          writer.Write(chunk.Value.Length);
          writer.Write(chunk.Value);
        }
      }
      Path = path;
      Name = System.IO.Path.GetFileName(path);
      EndSaveDocument?.Invoke(null, new DocumentSaveEventArgs(this, path));
      // The result is always true, since a failed write throws from File.Create or the writer,
      // whereas Rhino reports a failed write by returning false.
      return true;
    }

    public void Dispose()
    {
      CloseDocument?.Invoke(null, new DocumentEventArgs(this));
      if (ActiveDoc == this)
        ActiveDoc = null;
    }

    public void SetDocumentProperties()
    {
      DocumentPropertiesChanged?.Invoke(null, new DocumentEventArgs(this));
    }

    /// <summary>The full path of a file the document refers to, or null when it cannot be found.</summary>
    public string FindFile(string filename)
    {
      if (string.IsNullOrEmpty(filename))
        return null;
      if (File.Exists(filename))
        return System.IO.Path.GetFullPath(filename);
      if (Path != null)
      {
        string beside = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), System.IO.Path.GetFileName(filename));
        if (File.Exists(beside))
          return beside;
      }
      return null;
    }

    static readonly Dictionary<UnitSystem, string> sAbbreviations = new Dictionary<UnitSystem, string>
    {
      { UnitSystem.Microns, "um" }, { UnitSystem.Millimeters, "mm" }, { UnitSystem.Centimeters, "cm" }, { UnitSystem.Meters, "m" },
      { UnitSystem.Kilometers, "km" }, { UnitSystem.Inches, "in" }, { UnitSystem.Feet, "ft" }, { UnitSystem.Miles, "mi" },
      { UnitSystem.Decimeters, "dm" }, { UnitSystem.Yards, "yd" }, { UnitSystem.Nanometers, "nm" }
    };

    public string GetUnitSystemName(bool modelUnits, bool capitalize, bool singular, bool abbreviate)
    {
      UnitSystem us = modelUnits ? ModelUnitSystem : PageUnitSystem;
      string name;
      // Only the eleven units in the table have abbreviations, so any other unit falls back to its
      // full name even when an abbreviation is asked for, whereas Rhino abbreviates every unit
      // system.
      if (abbreviate && sAbbreviations.TryGetValue(us, out name))
        return name;
      name = us.ToString().ToLowerInvariant();
      if (singular && name.EndsWith("s"))
        name = name.Substring(0, name.Length - 1);
      return capitalize ? char.ToUpperInvariant(name[0]) + name.Substring(1) : name;
    }
  }
}

namespace Rhino.Commands
{
  public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3, UnknownCommand = 4 }
  public enum RunMode { Interactive = 0, Scripted = 1 }

  /// <summary>A command; Rhino runs it by its English name.</summary>
  public abstract class Command
  {
    static readonly List<Command> sCommands = new List<Command>
    {
      new SelAllCommand(), new SaveCommand(), new OpenCommand(), new DocumentPropertiesCommand()
    };

    public abstract string EnglishName { get; }
    public static Result LastCommandResult { get; private set; }
    protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);
    internal string[] mArguments = new string[0];

    internal static void Register(Command command)
    {
      sCommands.RemoveAll(c => string.Equals(c.EnglishName, command.EnglishName, StringComparison.OrdinalIgnoreCase));
      sCommands.Add(command);
    }

    /// <summary>"_-Name arg _Enter": finds the command by name, hands it the arguments and runs it on the active document.</summary>
    internal static bool RunScript(string script, bool echo)
    {
      string[] tokens = script.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      if (tokens.Length == 0)
        return false;
      string name = tokens[0].TrimStart('_');
      RunMode mode = name.StartsWith("-") ? RunMode.Scripted : RunMode.Interactive;
      name = name.TrimStart('-');
      Command command = sCommands.FirstOrDefault(c => string.Equals(c.EnglishName, name, StringComparison.OrdinalIgnoreCase));
      if (command == null)
      {
        RhinoApp.WriteLine("Unknown command: {0}", name);
        LastCommandResult = Result.UnknownCommand;
        return false;
      }
      if (echo)
        RhinoApp.WriteLine("Command: {0}", command.EnglishName);
      command.mArguments = tokens.Skip(1).Where(t => !string.Equals(t, "_Enter", StringComparison.OrdinalIgnoreCase)).ToArray();
      LastCommandResult = command.RunCommand(RhinoDoc.ActiveDoc, mode);
      return true;
    }
  }

  class SelAllCommand : Command
  {
    public override string EnglishName { get { return "SelAll"; } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      int count = doc.Objects.Select(doc.Objects.Select(o => o.Id).ToList());
      RhinoApp.WriteLine("{0} objects added to selection.", count);
      return Result.Success;
    }
  }

  class SaveCommand : Command
  {
    public override string EnglishName { get { return "Save"; } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      string path = mArguments.Length > 0 ? string.Join(" ", mArguments) : doc.Path;
      if (path == null)
        return Result.Nothing;
      doc.Write3dmFile(path, new FileWriteOptions());
      RhinoApp.WriteLine("Saved \"{0}\".", doc.Path);
      return Result.Success;
    }
  }

  class OpenCommand : Command
  {
    public override string EnglishName { get { return "Open"; } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      if (mArguments.Length == 0)
        return Result.Nothing;
      if (doc != null)
        doc.Dispose();
      RhinoDoc opened = RhinoDoc.Open(string.Join(" ", mArguments), out bool wasOpen);
      RhinoApp.WriteLine("Opened \"{0}\".", opened.Path);
      return Result.Success;
    }
  }

  /// <summary>Rhino's document properties: the plug-ins' pages with OK and Cancel.</summary>
  class DocumentPropertiesCommand : Command
  {
    public override string EnglishName { get { return "DocumentProperties"; } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      List<OptionsDialogPage> pages = PlugIn.GetDocumentPropertiesPages(doc);
      bool ok = OptionsDialogPage.ShowPages("Document Properties", pages);
      return ok ? Result.Success : Result.Cancel;
    }
  }
}

namespace Rhino.PlugIns
{
  public enum PlugInLoadTime { Disabled = 0, AtStartup = 1, WhenNeeded = 2 }
  public enum LoadReturnCode { Success = 0, ErrorShowDialog = 1, ErrorNoDialog = 2 }

  /// <summary>A plug-in; the host creates it from its assembly, calls OnLoad and registers its commands.</summary>
  public abstract class PlugIn
  {
    static readonly List<PlugIn> sLoaded = new List<PlugIn>();
    static readonly Dictionary<string, PersistentSettings> sSettings = new Dictionary<string, PersistentSettings>();

    public Assembly Assembly { get { return GetType().Assembly; } }
    public virtual PlugInLoadTime LoadTime { get { return PlugInLoadTime.WhenNeeded; } }

    /// <summary>The plug-in's settings, kept by Rhino for the plug-in during the session.</summary>
    public PersistentSettings Settings
    {
      get
      {
        // Settings are kept only in this static dictionary for the life of the process, whereas
        // Rhino also saves a plug-in's settings between sessions.
        string key = GetType().FullName;
        if (!sSettings.TryGetValue(key, out PersistentSettings settings))
          sSettings[key] = settings = new PersistentSettings();
        return settings;
      }
    }

    protected virtual LoadReturnCode OnLoad(ref string errorMessage) { return LoadReturnCode.Success; }
    protected virtual void DocumentPropertiesDialogPages(RhinoDoc doc, List<OptionsDialogPage> pages) { }
    protected virtual void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options) { }
    protected virtual bool ShouldCallWriteDocument(FileWriteOptions options) { return false; }
    protected virtual void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options) { }

    /// <summary>Loads the plug-in assembly: creates its PlugIn, calls OnLoad (a refusal prints its message and gives null),
    /// then registers its commands.</summary>
    public static PlugIn LoadPlugIn(string assemblyPath)
    {
      Assembly assembly = Assembly.LoadFrom(assemblyPath);
      Type type = assembly.GetTypes().First(t => typeof(PlugIn).IsAssignableFrom(t) && !t.IsAbstract);
      PlugIn plugIn = (PlugIn)Activator.CreateInstance(type);
      string errorMessage = "";
      LoadReturnCode code = plugIn.OnLoad(ref errorMessage);
      if (code != LoadReturnCode.Success)
      {
        RhinoApp.WriteLine("Unable to load {0} plug-in: {1}", System.IO.Path.GetFileName(assemblyPath), errorMessage);
        return null;
      }
      sLoaded.RemoveAll(p => p.GetType() == type);
      sLoaded.Add(plugIn);
      foreach (Type t in assembly.GetTypes().Where(t => typeof(Command).IsAssignableFrom(t) && !t.IsAbstract))
        Command.Register((Command)Activator.CreateInstance(t));
      return plugIn;
    }

    internal static List<OptionsDialogPage> GetDocumentPropertiesPages(RhinoDoc doc)
    {
      List<OptionsDialogPage> pages = new List<OptionsDialogPage>();
      foreach (PlugIn p in sLoaded)
        p.DocumentPropertiesDialogPages(doc, pages);
      return pages;
    }

    internal static List<KeyValuePair<string, byte[]>> WriteDocumentChunks(RhinoDoc doc, FileWriteOptions options)
    {
      List<KeyValuePair<string, byte[]>> chunks = new List<KeyValuePair<string, byte[]>>();
      foreach (PlugIn p in sLoaded.Where(p => p.ShouldCallWriteDocument(options)))
      {
        MemoryStream stream = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(stream))
          p.WriteDocument(doc, new BinaryArchiveWriter(writer), options);
        chunks.Add(new KeyValuePair<string, byte[]>(p.GetType().FullName, stream.ToArray()));
      }
      return chunks;
    }

    internal static void ReadDocumentChunk(string plugInType, RhinoDoc doc, byte[] chunk)
    {
      PlugIn p = sLoaded.FirstOrDefault(l => l.GetType().FullName == plugInType);
      if (p != null)
        using (BinaryReader reader = new BinaryReader(new MemoryStream(chunk)))
          p.ReadDocument(doc, new BinaryArchiveReader(reader), new FileReadOptions());
    }
  }
}
