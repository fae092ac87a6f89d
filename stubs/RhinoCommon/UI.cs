// Stand-in for Rhino 6 for Mac's RhinoCommon (Rhino.UI and RhinoMac.Runtime): the main window, message boxes,
// the status bar's progress meter, window positions, options pages, and the tool palette loader. Rhino itself
// (a CAD host) is not rebuilt: these hand on to Windows Forms (Mono) and print on Rhino's command line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using WF = System.Windows.Forms;

namespace Rhino.UI
{
  public enum ShowMessageButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }
  public enum ShowMessageIcon { None = 0, Error = 16, Question = 32, Warning = 48, Information = 64 }
  public enum ShowMessageDefaultButton { Button1 = 0, Button2 = 256, Button3 = 512 }
  public enum ShowMessageOptions { None = 0, SetForeground = 65536 }
  public enum ShowMessageMode { ApplicationModal = 0, SystemModal = 4096, TaskModal = 8192 }
  public enum ShowMessageResult { None = 0, OK = 1, Cancel = 2, Abort = 3, Retry = 4, Ignore = 5, Yes = 6, No = 7 }

  public static class RhinoEtoApp
  {
    static Eto.Forms.Window sMainWindow;

    /// <summary>Rhino's main window; the thread that shows it is Rhino's UI thread.</summary>
    public static Eto.Forms.Window MainWindow
    {
      get { return sMainWindow; }
      set
      {
        sMainWindow = value;
        value.ControlObject.KeyPreview = true;
        value.ControlObject.KeyDown += (sender, e) =>
        {
          if (e.KeyCode == WF.Keys.Escape)
            RhinoApp.OnEscapeKeyPressed();
        };
      }
    }
  }

  public static class Dialogs
  {
    /// <summary>A message box over the parent window.</summary>
    public static ShowMessageResult ShowMessage(Eto.Forms.Window parent, string message, string title, ShowMessageButton buttons,
      ShowMessageIcon icon, ShowMessageDefaultButton defaultButton, ShowMessageOptions options, ShowMessageMode mode)
    {
      WF.DialogResult result = WF.MessageBox.Show(parent == null ? null : parent.ControlObject, message, title,
        (WF.MessageBoxButtons)buttons, (WF.MessageBoxIcon)icon, (WF.MessageBoxDefaultButton)defaultButton);
      return (ShowMessageResult)result;
    }
  }

  public static class EtoExtensions
  {
    static readonly Dictionary<string, System.Drawing.Point> sPositions = new Dictionary<string, System.Drawing.Point>();

    /// <summary>Places the window where it was when last saved.</summary>
    public static void RestorePosition(this Eto.Forms.Window window)
    {
      if (sPositions.TryGetValue(window.GetType().FullName, out System.Drawing.Point location))
      {
        window.ControlObject.StartPosition = WF.FormStartPosition.Manual;
        window.ControlObject.Location = location;
      }
    }

    public static void SavePosition(this Eto.Forms.Window window)
    {
      sPositions[window.GetType().FullName] = window.ControlObject.Location;
    }
  }

  /// <summary>The progress meter of the status bar, one per document; its state is shown in the main window's title.</summary>
  public static class StatusBar
  {
    class Meter { public int Lower, Upper, Position; public string Label; }
    static readonly Dictionary<uint, Meter> sMeters = new Dictionary<uint, Meter>();

    public static int ShowProgressMeter(uint docSerialNumber, int lowerLimit, int upperLimit, string label, bool embedLabel, bool showPercentComplete)
    {
      sMeters[docSerialNumber] = new Meter { Lower = lowerLimit, Upper = upperLimit, Position = lowerLimit, Label = label };
      Show(docSerialNumber);
      return 1;
    }

    public static int UpdateProgressMeter(uint docSerialNumber, int position, bool absolute)
    {
      if (!sMeters.TryGetValue(docSerialNumber, out Meter meter))
        return 0;
      meter.Position = absolute ? position : meter.Position + position;
      Show(docSerialNumber);
      return 1;
    }

    public static void HideProgressMeter(uint docSerialNumber)
    {
      sMeters.Remove(docSerialNumber);
      Show(docSerialNumber);
    }

    static void Show(uint docSerialNumber)
    {
      if (RhinoEtoApp.MainWindow == null || RhinoEtoApp.MainWindow.ControlObject.InvokeRequired)
        return;
      string title = RhinoEtoApp.MainWindow.ControlObject.Text.Split('|')[0].Trim();
      if (sMeters.TryGetValue(docSerialNumber, out Meter m))
        title += string.Format(" | {0} {1}/{2}", m.Label, m.Position - m.Lower, m.Upper - m.Lower);
      RhinoEtoApp.MainWindow.ControlObject.Text = title;
    }
  }

  /// <summary>A page of Rhino's options or document properties dialog.</summary>
  public abstract class OptionsDialogPage
  {
    public string EnglishPageTitle { get; private set; }
    protected OptionsDialogPage(string englishPageTitle) { EnglishPageTitle = englishPageTitle; }

    public virtual bool OnActivate(bool active) { return true; }
    public virtual bool OnApply() { return true; }
    public virtual void OnCancel() { }
    public virtual System.Drawing.Image PageImage { get { return null; } }
    public virtual object PageControl { get { return null; } }

    /// <summary>Rhino's part: shows the pages (image, title, control) with OK and Cancel over the main window;
    /// activates them before, applies them on OK, cancels them on Cancel. True on OK.</summary>
    internal static bool ShowPages(string title, List<OptionsDialogPage> pages)
    {
      WF.FlowLayoutPanel panel = new WF.FlowLayoutPanel { FlowDirection = WF.FlowDirection.TopDown, AutoSize = true, AutoSizeMode = WF.AutoSizeMode.GrowAndShrink, Dock = WF.DockStyle.Fill };
      foreach (OptionsDialogPage page in pages)
      {
        object control = page.PageControl;
        page.OnActivate(true);
        WF.FlowLayoutPanel header = new WF.FlowLayoutPanel { AutoSize = true };
        if (page.PageImage != null)
          header.Controls.Add(new WF.PictureBox { Image = page.PageImage, SizeMode = WF.PictureBoxSizeMode.AutoSize });
        header.Controls.Add(new WF.Label { Text = page.EnglishPageTitle, AutoSize = true });
        panel.Controls.Add(header);
        panel.Controls.Add(control is Eto.Forms.Control ? ((Eto.Forms.Control)control).ControlObject : (WF.Control)control);
      }
      WF.Button ok = new WF.Button { Text = "OK", DialogResult = WF.DialogResult.OK, AutoSize = true };
      WF.Button cancel = new WF.Button { Text = "Cancel", DialogResult = WF.DialogResult.Cancel, AutoSize = true };
      WF.FlowLayoutPanel buttons = new WF.FlowLayoutPanel { AutoSize = true };
      buttons.Controls.Add(cancel);
      buttons.Controls.Add(ok);
      panel.Controls.Add(buttons);
      using (WF.Form form = new WF.Form { Text = title, AutoSize = true, AutoSizeMode = WF.AutoSizeMode.GrowAndShrink, AcceptButton = ok, CancelButton = cancel, StartPosition = WF.FormStartPosition.CenterScreen })
      {
        form.Controls.Add(panel);
        bool accepted = form.ShowDialog(RhinoEtoApp.MainWindow == null ? null : RhinoEtoApp.MainWindow.ControlObject) == WF.DialogResult.OK;
        foreach (OptionsDialogPage page in pages)
        {
          if (accepted)
            page.OnApply();
          else
            page.OnCancel();
        }
        panel.Controls.Clear();
        return accepted;
      }
    }
  }
}

namespace RhinoMac.Runtime
{
  public static class MacPlatformService
  {
    /// <summary>Reads a tool palette collection (a plist: the palette's Name and its Buttons, each a Command with a
    /// Tooltip) and shows it: the palette's name and buttons on Rhino's command line.</summary>
    public static bool LoadToolPaletteCollection(string path)
    {
      XElement dict = XDocument.Load(path).Root.Element("dict");
      string name = (string)Value(dict, "Name");
      List<string> buttons = Value(dict, "Buttons").Elements("dict").Select(b => string.Format("{0} ({1})", (string)Value(b, "Command"), (string)Value(b, "Tooltip"))).ToList();
      Rhino.RhinoApp.WriteLine("Tool palette \"{0}\": {1}", name, string.Join(", ", buttons));
      return true;
    }

    /// <summary>The plist value following the key in the dict.</summary>
    static XElement Value(XElement dict, string key)
    {
      XElement k = dict.Elements("key").First(e => e.Value == key);
      return (XElement)k.NextNode;
    }
  }
}
