// Test helper: starts Rhino's part once (the example's main window on its own UI thread, the plug-in loaded through
// the stand-in host), runs commands the way a user types them, and answers the windows they open.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using DL4Rhino;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using WF = System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DL4Rhino.Tests
{
  static class Host
  {
    static WF.Form sMainWindow;
    static PlugIn sPlugIn; // as in Rhino, the plug-in loaded first stays: the native menu calls back into it
    public static string LoadOutput { get; private set; }
    public static string FirstDocumentLog { get; private set; }
    public static string PlugInPath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DL4Rhino.dll"); } }
    public static string LogPath { get { return Path.Combine(DL4RhinoPlugin.sPlugInDataPath, "DL4Rhino.log"); } }

    [DllImport("DLRhinoNative")]
    public static extern void DLRhinoNative_ChooseMenuItem(int inItem);

    /// <summary>Once per run: Rhino's main window on a UI thread, then the plug-in loaded, then a first document.</summary>
    public static void Start()
    {
      // Not locked: the assembly attribute turns off test parallelization, so tests call this one
      // at a time.
      if (sMainWindow != null)
        return;
      ManualResetEvent shown = new ManualResetEvent(false);
      Thread ui = new Thread(() =>
      {
        sMainWindow = Example.Program.CreateMainWindow().ControlObject;
        shown.Set();
        WF.Application.Run(sMainWindow);
      }) { IsBackground = true };
      // Windows Forms needs an STA thread; as a background thread it does not keep the test
      // process alive.
      ui.SetApartmentState(ApartmentState.STA);
      ui.Start();
      // Waits until sMainWindow is set, so Run can leave the main window out of the forms it
      // answers.
      shown.WaitOne();
      // The native menu and tool palette report themselves on standard output; LoadTests checks
      // this text.
      LoadOutput = CaptureOutput(() => sPlugIn = PlugIn.LoadPlugIn(PlugInPath));
      Ui(() => Example.Program.CreateDocument());
      FirstDocumentLog = Log();
    }

    public static void Ui(Action action) { RhinoApp.InvokeOnUiThread(action); }

    [DllImport("libc")] static extern int dup(int fd);
    [DllImport("libc")] static extern int dup2(int fd, int fd2);
    [DllImport("libc")] static extern int close(int fd);
    [DllImport("libc")] static extern int fflush(IntPtr stream);
    [DllImport("libc")] static extern int open(string path, int flags, int mode);

    /// <summary>What the action prints on standard output, the plug-in's (Rhino's command line) and the native library's.</summary>
    public static string CaptureOutput(Action action)
    {
      string path = Path.GetTempFileName();
      Console.Out.Flush();
      // Descriptor 1 itself is redirected so native writes are caught too, not only Console's;
      // GetTempFileName has already created the file.
      int saved = dup(1), file = open(path, 1 | 0x200 /* O_WRONLY | O_TRUNC */, 0);
      dup2(file, 1);
      try { action(); }
      finally
      {
        // Managed and C stdio buffers are flushed before descriptor 1 is restored, or buffered
        // text would reach the real output.
        Console.Out.Flush();
        fflush(IntPtr.Zero);
        dup2(saved, 1);
        close(file);
        close(saved);
      }
      string output = File.ReadAllText(path);
      File.Delete(path);
      return output;
    }

    public static string Log()
    {
      // ReadWrite sharing lets this read the log while the plug-in holds it open for writing.
      using (StreamReader r = new StreamReader(new FileStream(LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        return r.ReadToEnd();
    }

    /// <summary>A new document, as the example opens it, made on the UI thread.</summary>
    public static RhinoDoc NewDocument()
    {
      Start();
      RhinoDoc doc = null;
      Ui(() => doc = Example.Program.CreateDocument());
      return doc;
    }

    /// <summary>Runs the action (a typed command by default) while answering each window it opens on the UI thread:
    /// onWindow gets it first (true when it handled it); else message boxes are closed. The titles seen are kept.</summary>
    public static Result Run(string script, Func<WF.Form, bool> onWindow = null, List<string> titles = null, Action action = null)
    {
      Start();
      // The command runs off this thread so the loop below can answer modal windows that would
      // block it.
      Task task = Task.Run(action ?? (() => RhinoApp.RunScript(script, false)));
      HashSet<WF.Form> seen = new HashSet<WF.Form>();
      while (!task.Wait(50))
      {
        Ui(() =>
        {
          // ToList copies first because closing a form changes OpenForms. A form onWindow declines
          // stays unseen and is offered again next poll.
          foreach (WF.Form form in WF.Application.OpenForms.Cast<WF.Form>().Where(f => f != sMainWindow && f.Visible && !seen.Contains(f)).ToList())
          {
            if (onWindow != null && onWindow(form))
              seen.Add(form);
            else if (form.GetType().Name.Contains("MessageBox"))
            {
              titles?.Add(form.Text);
              form.Close();
            }
          }
        });
      }
      task.Wait();
      return Command.LastCommandResult;
    }

    public static IEnumerable<WF.Control> All(WF.Control root)
    {
      foreach (WF.Control c in root.Controls)
      {
        yield return c;
        foreach (WF.Control d in All(c))
          yield return d;
      }
    }

    public static T Find<T>(WF.Control root, Func<T, bool> match) where T : WF.Control
    {
      return All(root).OfType<T>().First(match);
    }

    public static string String(string name)
    {
      return new System.Resources.ResourceManager("DL4Rhino.DLStrings", typeof(DLDocSync).Assembly).GetString(name);
    }

    /// <summary>The scene the native stand-in wrote for the document's last synchronize.</summary>
    public static string[] Scene(RhinoDoc doc)
    {
      string path = Path.Combine(DL4RhinoPlugin.sPlugInDataPath, DLDocSync.GetExistingDocSync(doc).mGuid + ".txt");
      // No scene file yet, as before a first synchronize, gives an empty scene.
      return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
    }

    /// <summary>The scene line of the object (or material, view) with that name.</summary>
    public static string Line(string[] scene, string kind, string name)
    {
      // The tabs around the name keep "Walls" from matching a longer name; a name in the last
      // field never matches.
      return scene.FirstOrDefault(l => l.StartsWith(kind + "\t") && l.Contains("\tname=" + name + "\t"));
    }

    public static string ObjectLine(string[] scene, Guid id)
    {
      return scene.FirstOrDefault(l => l.StartsWith("object\tid=" + id + "\t"));
    }

    public static string Field(string line, string key)
    {
      // Null when the key is missing; the value is everything after the first "=".
      return line.Split('\t').Where(f => f.StartsWith(key + "=")).Select(f => f.Substring(key.Length + 1)).FirstOrDefault();
    }

    public static Guid IdOf(RhinoDoc doc, string name)
    {
      return doc.Objects.First(o => o.Name == name).Id;
    }
  }
}
