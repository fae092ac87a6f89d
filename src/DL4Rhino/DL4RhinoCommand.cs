/*
 * Defines the plug-in's Rhino commands. Each one runs its work inside a try block, and on any
 * exception it writes the localized error to the Rhino command line and the message to the debug
 * log before returning Failure. Synchronize, Settings and SendCamera all go through the
 * per-document DLDocSync object returned by GetDocSync, so they share that document's sync state.
 * Settings and About show modal Eto dialogs between a restore and a save of the window position.
 * ScanDB processes the document with a fresh ScanDB each run.
 */
using System;
using System.IO;
using Eto.Drawing;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;

namespace DL4Rhino 
{ 
  public class DL4RhinoSynchronize : Rhino.Commands.Command
  {
    public override string EnglishName
    {
      // The plug-in's MenuCommand runs these commands by this name through RunScript, for example
      // "_-DL4RhinoSynchronize _Enter", so renaming a command breaks the native menu routing to
      // it.
      get { return "DL4RhinoSynchronize"; } 
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
            try
            {
                // The Result produced by the document's synchronizer is returned unchanged as the
                // command result.
                return DLDocSync.GetDocSync(doc).Synchronize(false);
            }
            catch (System.Exception e)
            {

                // Only the message reaches the command line, while the debug log also gets the
                // stack trace. Control then falls through to return Failure.
                RhinoApp.WriteLine(DLStrings.DLCaughtException, "DL4RhinoSynchronize", e.Message);
                DBTools.DebugF("=== DL4RhinoSynchronize caught exception \"{0}\"", e.Message);
                DBTools.DebugF("{0}", e.StackTrace);
            
            }
            return Rhino.Commands.Result.Failure;
        }
   }

  /// <summary>
  /// The Guid attribute gives the command a fixed Id that stays the same from session to session.
  /// </summary>
  [System.Runtime.InteropServices.Guid("b41097a3-5c53-414b-b56b-2fbaf277b05f")]
  public class DL4RhinoSettings : Rhino.Commands.Command
  {
      #region Methods
      public override string EnglishName
      {
          get { return "DL4RhinoSettings"; }
      }

      protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
      {
          // Starting at Failure means the exception path returns Failure without a separate
          // return.
          Result res = Result.Failure;
          try
          {
              // The dialog is bound to this document's synchronizer, so the settings it edits
              // belong to the active document.
              DLOptionDialog optionDialog = new DLOptionDialog(DLDocSync.GetDocSync(doc));
              // ShowModal blocks until the dialog closes, so the position is restored first and
              // saved afterwards. The dialog then reopens where the user left it.
              EtoExtensions.RestorePosition(optionDialog);
              Eto.Forms.DialogResult dlgRes = optionDialog.ShowModal(RhinoEtoApp.MainWindow);
              EtoExtensions.SavePosition(optionDialog);

              // An untitled document has a null Path, so the localized untitled label is printed
              // in its place.
              string hasFilePath = doc.Path == null ? DLStrings.DLUntitled : doc.Path;
              RhinoApp.WriteLine(DLStrings.DLExecutedFor, EnglishName, hasFilePath);

              // Success is reported whichever way the dialog was closed.
              res = Result.Success;
          }
          catch (Exception e)
          {
              RhinoApp.WriteLine(DLStrings.DLCaughtException, EnglishName, e.Message);
              DBTools.DebugF("=== DL4RhinoSettings caught exception \"{0}\"", e.Message);
          }

          return res;
      }
      #endregion

  }

    [System.Runtime.InteropServices.Guid("abbdb580-cfbd-434c-8f32-9002f325f4eb")]
    public class DL4RhinoInfo : Rhino.Commands.Command
    {
        #region Methods
        public override string EnglishName
        {
            get { return "DL4RhinoInfo"; }
        }

        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            Result res = Result.Failure;
            try
            {
                string hasFilePath = doc.Path == null ? DLStrings.DLUntitled : doc.Path;

                RhinoApp.WriteLine(DLStrings.DLExecutedFor, EnglishName, hasFilePath);

                // The page is opened through the operating system's default handler. If the launch
                // throws, the catch below leaves the result as Failure.
                System.Diagnostics.Process.Start("https://support.example");

                res = Result.Success;
            }
            catch (Exception e)
            {
                RhinoApp.WriteLine(DLStrings.DLCaughtException, EnglishName, e.Message);
                DBTools.DebugF("=== DL4RhinoInfo caught exception \"{0}\"", e.Message);

            }

            return res;
        }
        #endregion

    }

    [System.Runtime.InteropServices.Guid("ac099093-ba33-4a3d-a0a3-8fc6ae3ae35b")]
    public class DL4RhinoAbout : Rhino.Commands.Command
    {
        #region Methods
        public override string EnglishName
        {
            get { return "DL4RhinoAbout"; }
        }

        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            Result res = Result.Failure;
            try
            {
                string hasFilePath = doc.Path == null ? DLStrings.DLUntitled : doc.Path;

                RhinoApp.WriteLine(DLStrings.DLExecutedFor, EnglishName, hasFilePath);

                // The About dialog follows the same pattern of restoring the position, showing the
                // dialog modally and saving the position.
                DLAboutDialog aboutDialog = new DLAboutDialog();
                EtoExtensions.RestorePosition(aboutDialog);
                aboutDialog.ShowModal(RhinoEtoApp.MainWindow);
                EtoExtensions.SavePosition(aboutDialog);

                res = Result.Success;
             }
            catch (Exception e)
            {
                RhinoApp.WriteLine(DLStrings.DLCaughtException, "DL4RhinoInfo", e.Message);
                DBTools.DebugF("=== DL4RhinoInfo caught exception \"{0}\"", e.Message);
                DBTools.DebugF("{0}", e.StackTrace);
            }

            return res;
        }
        #endregion

    }
    
    [System.Runtime.InteropServices.Guid("5d4aeae5-312a-4736-b5f1-b8eda46f7240")]
    public class DL4RhinoSendCamera : Rhino.Commands.Command
    {
        public override string EnglishName
        {
            get {return "DL4RhinoSendCamera";}
        }


        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                // The active viewport's camera is sent through the document's synchronizer.
                // Success is returned only if that call does not throw.
                DLDocSync.GetDocSync(doc).SendActiveCamera();

                return Rhino.Commands.Result.Success;
            }
            catch (System.Exception e)
            {

                RhinoApp.WriteLine(DLStrings.DLCaughtException, "DL4RhinoSendCamera", e.Message);
                DBTools.DebugF("=== DL4RhinoSendCamera caught exception \"{0}\"", e.Message);
                DBTools.DebugF("{0}", e.StackTrace);
            }
            return Rhino.Commands.Result.Failure;
        }
    }
    
    [System.Runtime.InteropServices.Guid("bb66c987-1a3d-4b29-823a-0ef21de3e300")]
    public class DL4RhinoScanDB : Rhino.Commands.Command
    {
        public override string EnglishName
        {
            get { return "DL4RhinoScanDB"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            try
            {
                string hasFilePath = doc.Path == null ? DLStrings.DLUntitled : doc.Path;

                RhinoApp.WriteLine(DLStrings.DLExecutedFor, EnglishName, hasFilePath);

                // A new ScanDB is created for every run, so no scan state carries over between
                // invocations.
                ScanDB scanDB = new ScanDB();
                scanDB.ProcessDoc(doc);
                
                return Rhino.Commands.Result.Success;
            }
            catch (System.Exception e)
            {

                RhinoApp.WriteLine(DLStrings.DLCaughtException, "DL4RhinoScanDB", e.Message);
                DBTools.DebugF("=== DL4RhinoScanDB caught exception \"{0}\"", e.Message);
                DBTools.DebugF("{0}", e.StackTrace);
            }
            return Rhino.Commands.Result.Failure;
        }
    }

}
