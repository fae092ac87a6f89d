/*
 * Checks what loading the plug-in leaves behind: the first document's log banner, the native menu
 * and tool palette lines printed during LoadPlugIn, a refusal under another Rhino version, the
 * database dump, a once-per-run update check, and a clean exit of the example run as its own
 * process. All but the last rely on Host.Start having loaded the plug-in once for the whole run.
 * They read the LoadOutput and FirstDocumentLog it saved instead of loading again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DL4Rhino;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Xunit;

namespace DL4Rhino.Tests
{
  public class LoadTests
  {
    [Fact]
    public void LoadingWritesTheLogAndBuildsTheNativeMenuWithDLStringsLabels()
    {
      Host.Start();
      Assert.Contains("Twinmotion Direct Link Rhino 6 macOS V1.0.8", Host.FirstDocumentLog);
      // Items are numbered 1 to 4 in the expected line and their labels come from DLStrings, so
      // the assertion follows any change to those resources.
      string menu = string.Format("Direct Link menu \"{0}\": 1 {1}, 2 {2}, 3 {3}, 4 {4}", Host.String("DLNativeMenuTitle"), Host.String("DLNativeMenuSynchronize"),
                                  Host.String("DLNativeMenuOptions"), Host.String("DLNativeMenuHelp"), Host.String("DLNativeMenuAbout"));
      Assert.Contains(menu, Host.LoadOutput);
      Assert.Contains("Tool palette \"Twinmotion Direct Link\": DL4RhinoSynchronize", Host.LoadOutput);
    }

    [Fact]
    public void ARhinoOtherThan6RefusesThePlugInWithItsMessage()
    {
      Host.Start();
      // ExeVersion makes the next LoadPlugIn see Rhino 5; the finally block sets 6 back and loads
      // again, asserting success, so later tests still find a loaded plug-in.
      RhinoApp.ExeVersion = 5;
      try
      {
        PlugIn refused = null;
        string output = Host.CaptureOutput(() => refused = PlugIn.LoadPlugIn(Host.PlugInPath));
        Assert.Null(refused);
        Assert.Contains("This is Rhino 5 and Twinmotion Direct Link is for Rhino 6", output);
      }
      finally
      {
        RhinoApp.ExeVersion = 6;
        Assert.NotNull(PlugIn.LoadPlugIn(Host.PlugInPath));
      }
    }

    [Fact]
    public void ScanDBWritesTheDumpOfTheDocument()
    {
      RhinoDoc doc = Host.NewDocument();
      Assert.Equal(Result.Success, Host.Run("DL4RhinoScanDB"));
      string log = Host.Log();
      Assert.Contains("Unit system Millimeters, \"millimeter\"", log);
      Assert.Contains("\tLayer[2] \"Walls\"", log);
      Assert.Contains("Current perspective viewport name is Perspective", log);
      Assert.Contains("Object type = Mesh \"Wall box\"", log);
      Assert.Contains("Object type = InstanceReference \"Chair 2\"", log);
      Assert.Contains("Mesh Faces=6 Vertices=8 UVs=8", log);
      // The pattern allows exactly one line of any text between the Associate material line and
      // the tab-indented texture count line.
      Assert.Matches(new Regex("Associate material \"Wood\".*\n.*\n\tHas 1 textures"), log);
    }

    [Fact]
    public void TheUpdateCheckRunsOncePerRunHoweverManyDocumentsAreOpened()
    {
      Host.Start();
      const string attempt = "when trying to download version string";
      // Start saved the first document's log, which must hold the download attempt exactly once;
      // opening two more documents must not raise the count taken before them.
      Assert.Single(Regex.Matches(Host.FirstDocumentLog, attempt).Cast<Match>());
      int before = Regex.Matches(Host.Log(), attempt).Count;
      Host.NewDocument();
      Host.NewDocument();
      Assert.Equal(before, Regex.Matches(Host.Log(), attempt).Count);
    }

    [Fact]
    public void TheExampleClosesItsDocumentWhenInputEndsAndExitsCleanly()
    {
      string dataHome = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe"))
      { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
      start.EnvironmentVariables["XDG_DATA_HOME"] = dataHome; // its own plug-in data folder, apart from this run's log
      using (Process example = Process.Start(start))
      {
        // Closing standard input ends the example's input, and reading all its output before
        // waiting keeps the child from blocking on a full pipe.
        example.StandardInput.WriteLine("DL4RhinoSendCamera");
        example.StandardInput.Close();
        example.StandardOutput.ReadToEnd();
        Assert.True(example.WaitForExit(60000));
        Assert.Equal(0, example.ExitCode);
      }
      // Single also asserts that exactly one DL4Rhino.log was written anywhere under the fresh
      // folder.
      string log = File.ReadAllText(Directory.GetFiles(dataHome, "DL4Rhino.log", SearchOption.AllDirectories).Single());
      Assert.Contains("DL4Rhino.DLDocEventsHandler.OnCloseDocument", log);
      Directory.Delete(dataHome, true);
    }
  }
}
