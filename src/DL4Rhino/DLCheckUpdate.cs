/*
 * Runs a one-time check per process that downloads a version text and, when that text does not
 * contain the running assembly's version, asks the user on the UI thread whether to open a help
 * page. Download failures are only logged, and any other failure is reported on the Rhino command
 * line.
 */
using System;
using System.Reflection;
using Eto.Forms;
using Rhino;

namespace DL4Rhino
{
  public class DLCheckUpdate
  {
    private static bool sChecked = false;

    public
    DLCheckUpdate ()
    {
    }

    public static void
    CheckUpdate ()
    {
      // sChecked is set before any network work, so a failed or empty download is not retried
      // later in the same process.
      if (sChecked)
      {
        return;
      }
      sChecked = true;

      try
      {
        string lVersionString = "";

        try
        {
          using (System.Net.WebClient wc = new System.Net.WebClient ())
          {
            string lUrl = string.Format ("https://updates.example/2020_DirectLinkRhino{0}.txt", 6);
            lVersionString = wc.DownloadString (lUrl);

          }
        }
        catch (Exception lException)
        {
          // On failure lVersionString stays empty, so the comparison below is skipped and no alert
          // is shown.
          DBTools.DebugF ("DL4RhinoPlugin.CheckUpdate caught an exception \"{0}\" when trying to download version string", lException.Message);
        }

        if (!string.IsNullOrWhiteSpace (lVersionString))
        {
          string lPluginVersion = Assembly.GetExecutingAssembly ().GetName ().Version.ToString ();
          if (!lVersionString.Contains (lPluginVersion))
          {
            DBTools.TraceF ("Plugin need update current({0}) != distributed({1})", lPluginVersion, lVersionString);

            Action lUpdateAlert = () => { ShowAlert (); };
            // The Yes/No dialog needs the UI thread, so a call from a worker thread is marshalled
            // there.
            if (RhinoApp.InvokeRequired)
            {
              RhinoApp.InvokeOnUiThread (lUpdateAlert);
            }
            else
            {
              lUpdateAlert ();
            }
          }
        }
      }
      catch (Exception lException)
      {
        RhinoApp.WriteLine (DLStrings.DLCaughtException, "DLCheckUpdate.CheckUpdate", lException.Message);
        DBTools.DebugF ("DL4RhinoPlugin.CheckUpdate caught an exception \"{0}\"", lException.Message);
      }
    }

    private static void
    ShowAlert ()
    {
      if (DLTools.ShowMessageYesNo (DLStrings.DLNewerVersion))
      {
        System.Diagnostics.Process.Start ("https://help.example");
      }
    }
  }
}
