using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Security.Permissions;
using Rhino.PlugIns;
using Rhino.DocObjects;
using Rhino.UI;
using RhinoMac.Runtime;

using System.Resources;
using System.Runtime.InteropServices;
using System.Security;

namespace DL4Rhino
{
    // Rhino plug-in interface via C#.  C# plug-ins must have a class derived from Rhino.PlugIns.PlugIn.
    public class DL4RhinoPlugin : Rhino.PlugIns.PlugIn
    {
                        
        private static bool     sNativeInitialized = false;
        private int             mExeVersion = 6;                          // The expected major Rhino version for Mac
        public static DL4RhinoPlugin Instance { get; private set; }       // singleton access
        public static string    sPlugInDataPath { get; private set; }
        public static string    sPlugInPath { get; private set; }
        public static string    sResourcePath { get; private set; }

        public delegate void Callback(int command);
        public delegate int CBGetLocalizedString(string inMsgLabel, System.IntPtr outStdStringPtr);
        public Callback         mCallbackInstance { get; private set; } = null;
        public CBGetLocalizedString mCBGetLocalizedString { get; private set; } = null;
        

        /// <summary>
        /// Loading at startup sets up the palette and native link before any command is run.
        /// </summary>
        public override Rhino.PlugIns.PlugInLoadTime LoadTime { get { return Rhino.PlugIns.PlugInLoadTime.AtStartup; } }

        public DL4RhinoPlugin()
        { 
            Instance = this;
            DebuggerInUnicode();
            StartListening();
            // Localized strings follow Rhino's interface language, which is given as a numeric
            // culture identifier.
            DLStrings.Culture = new System.Globalization.CultureInfo(Rhino.ApplicationSettings.AppearanceSettings.LanguageIdentifier);
            DLDocEventsHandler.Initialize();
        }

        private void DebuggerInUnicode()
        {
        }

        private void StartListening()
        {
            Rhino.RhinoDoc.AddRhinoObject               += OnAddRhinoObject;
            Rhino.RhinoDoc.ReplaceRhinoObject           += OnReplaceRhinoObject;
            Rhino.RhinoDoc.DeleteRhinoObject            += OnDeleteRhinoObject;
            Rhino.RhinoDoc.UndeleteRhinoObject          += OnUndeleteRhinoObject;
            Rhino.RhinoDoc.PurgeRhinoObject             += OnPurgeRhinoObject;
            Rhino.RhinoDoc.ModifyObjectAttributes       += OnModifyObjectAttributes;
            Rhino.RhinoDoc.BeforeTransformObjects       += OnBeforeTransformObjects;
        }

        private void StopListening()
        {
            // Removes exactly the handlers added in StartListening. Because the handlers are
            // static, the same delegates match on removal.
            Rhino.RhinoDoc.AddRhinoObject               -= OnAddRhinoObject;
            Rhino.RhinoDoc.ReplaceRhinoObject           -= OnReplaceRhinoObject;
            Rhino.RhinoDoc.DeleteRhinoObject            -= OnDeleteRhinoObject;
            Rhino.RhinoDoc.UndeleteRhinoObject          -= OnUndeleteRhinoObject;
            Rhino.RhinoDoc.PurgeRhinoObject             -= OnPurgeRhinoObject;
            Rhino.RhinoDoc.ModifyObjectAttributes       -= OnModifyObjectAttributes;
            Rhino.RhinoDoc.BeforeTransformObjects       -= OnBeforeTransformObjects;
        }

        ///
        /// <summary>OnLoad
        /// Called after the plug-in has been created but before it is loaded.</summary>
        ///
        protected override Rhino.PlugIns.LoadReturnCode OnLoad(ref string errorMessage)
        {
            // Resources are looked up in a "Resources" folder next to the plug-in assembly.
            sPlugInPath = System.IO.Path.GetDirectoryName(this.Assembly.Location);
            sResourcePath = System.IO.Path.Combine(sPlugInPath, "Resources");
            
            try
            {
                string LocalAppDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                // When no local application data folder exists, sPlugInDataPath stays null and no
                // log file is opened.
                if (LocalAppDataPath != "")
                {
                    string DLPlugInPath = System.IO.Path.Combine(LocalAppDataPath, "ExampleVendor");
                    System.IO.Directory.CreateDirectory(DLPlugInPath);
                    // For example, mExeVersion 6 gives the folder "Twinmotion Direct Link 2020
                    // Rhino 6".
                    sPlugInDataPath = System.IO.Path.Combine(DLPlugInPath, "Twinmotion Direct Link 2020 Rhino " + mExeVersion.ToString());
                    System.IO.Directory.CreateDirectory(sPlugInDataPath);
                    // The log is overwritten on each load, because append is false. It is written
                    // in UTF-8 into the per-version data folder.
                    DBTools.SetLogWriter(new System.IO.StreamWriter(System.IO.Path.Combine(sPlugInDataPath, "DL4Rhino.log"), false, System.Text.Encoding.UTF8));
                }
            }
            catch
            {
                // A failure here does not stop loading. The plug-in continues without a log file.
                DBTools.DebugF("Cannot create log file");
            }

            try
            {
                string platform = "macOS";
                int exeVersion = Rhino.RhinoApp.ExeVersion;
                string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                string debugInfo = "";
  
                DBTools.DebugF("Twinmotion Direct Link Rhino {0} {1} V{2}{3}", mExeVersion, platform, version, debugInfo);
                // Any major version other than mExeVersion cancels loading. The log writer is
                // released first, because no further OnLoad code runs to close it.
                if (exeVersion != mExeVersion)
                {
                    // The loading of the plug-in is canceled because the Rhino exe is not the one expected
                    errorMessage = string.Format("This is Rhino {0} and Twinmotion Direct Link is for Rhino {1}", exeVersion, mExeVersion);
                    DBTools.DebugF(errorMessage);
                    DBTools.SetLogWriter(null);
                    return Rhino.PlugIns.LoadReturnCode.ErrorNoDialog;
                }
                DBTools.DebugF("Application path \"{0}\"", Rhino.RhinoApp.GetExecutableDirectory().FullName);
                DBTools.DebugF("Plugin path \"{0}\"", sPlugInPath);

                bool isDarkMode = false;
                // Native initialization runs once per process, even if OnLoad is reached again. On
                // later passes isDarkMode stays false, so the light palette is loaded.
                if (!sNativeInitialized)
                {
                    mCallbackInstance = MenuCommand;
                    mCBGetLocalizedString = GetLocalizeString;
                    
                    // Keep these delegates referenced by properties for as long as the plug-in
                    // lives. Native code holds only function pointers to them, so the delegates
                    // must not be garbage-collected while native code can still call back.
                    isDarkMode = DLNativeBridge.DLRhinoNative_Initialize(sPlugInPath, sPlugInDataPath, mCallbackInstance, mCBGetLocalizedString) != 0;
                    sNativeInitialized = true;
                }

                SetUpPalette(isDarkMode);
            }
            catch (System.Exception e)
            {
                DBTools.DebugF("=== DL4Rhino.DL4RhinoPlugin.OnLoad caught exception \"{0}\"", e.Message);
                DBTools.DebugF("{0}", e.StackTrace);
                Rhino.RhinoApp.WriteLine(DLStrings.DLCaughtException, "DL4Rhino.DL4RhinoPlugin.OnLoad", e.Message);

                // The exception is logged and shown on the command line, then rethrown so Rhino
                // sees the load as failed.
                throw;
            }

            return base.OnLoad(ref errorMessage);
        }

        /// <summary>
        /// Callback for native menu items. Codes 1 to 4 map to the scriptable "_-" forms of the
        /// plug-in commands, with "_Enter" accepting the defaults. Any other code is only reported.
        /// </summary>
        private void MenuCommand(int command)
        {
            string strCommand = null;
            switch (command)
            {
                case 1: // Synchronize
                    strCommand = "_-DL4RhinoSynchronize _Enter";
                    break;
                case 2: // Settings
                    strCommand = "_-DL4RhinoSettings _Enter";
                    break;
                case 3: // Info
                    strCommand = "_-DL4RhinoInfo _Enter";
                    break;
                case 4: // About
                    strCommand = "_-DL4RhinoAbout _Enter";
                    break;
                default:
                    System.Console.WriteLine("Unknown command is {0}", command);
                    Rhino.RhinoApp.WriteLine("Unknown command is {0}", command);
                    break;
            }

            // RunScript is called with echo off, so the script text is not shown on the command
            // line.
            if (strCommand != null)
                Rhino.RhinoApp.RunScript(strCommand, false);
        }

        /// <summary>
        /// Callback for native code. It writes the localized text for inMsgLabel into the native
        /// string at outStdStringPtr and returns 1. When the label is unknown, it writes the label
        /// itself and returns 0.
        /// </summary>
        private int GetLocalizeString(string inMsgLabel, System.IntPtr outStdStringPtr)
        {
            string localizeString = DLStrings.ResourceManager.GetString(inMsgLabel, DLStrings.Culture);

            if (localizeString == null)
            {
                DBTools.DebugF("DL4Rhino.DL4RhinoPlugin.GetLocalizeString - Uknown string \"{0}\"",inMsgLabel);
                DLNativeBridge.DLRhinoNative_SetString(outStdStringPtr, inMsgLabel);
                return 0;
            }
            DLNativeBridge.DLRhinoNative_SetString(outStdStringPtr, localizeString);
            return 1;
        }

        protected void SetUpPalette(bool inDarkMode)
        {
            string paletteName = "Palette DirectLink Rhino.plist";
            if (inDarkMode)
            {
                paletteName = "Palette DirectLink Rhino Dark.plist";
            }
            MacPlatformService.LoadToolPaletteCollection(System.IO.Path.Combine(sResourcePath, paletteName));
        }

        ///
        /// <summary>Use this function to add one or more pages to Rhino's document
        /// properties dialog.  The pages will be displayed when the user opens
        /// the document properties dialog.</summary>
        /// <param name="doc">The document whose properties are being displayed.</param>
        /// <param name="pages">Pages should be added to this collection.</param>
        ///
        protected override void DocumentPropertiesDialogPages(Rhino.RhinoDoc doc, List<OptionsDialogPage> pages)
        {
            // Each properties dialog gets a page bound to that document's DLDocSync.
            DLOptionsPage page = new DLOptionsPage(DLDocSync.GetDocSync(doc));
            pages.Add(page);
        }

        #region Persistence System
        ///
        /// <summary>Reads document data from a 3dm file.</summary>
        /// <param name="doc">The document being read</param>
        /// <param name="archive">
        /// An archive containing all of the saved document data.
        /// All of a plug-in's document data is inside a single chunk.
        /// You can use the archive's Read... functions to read 
        /// native types from the file.
        /// </param>
        /// <param name="options">read options</param>
        /// 
        protected override void ReadDocument(Rhino.RhinoDoc doc, Rhino.FileIO.BinaryArchiveReader archive, Rhino.FileIO.FileReadOptions options)
        {
            int major = -1;
            int minor = -1;
            archive.Read3dmChunkVersion(out major, out minor);
            // Major 0 is what WriteDocument writes when the document had no sync data, so there is
            // nothing to read.
            if (major == 0)
                return;

            // The chunk version numbers are cast straight to DLDocSync's enums. A value read from
            // the file is passed on even when it matches no named member.
            DLDocSync.GetDocSync(doc).ReadDocument(archive, (DLDocSync.EMajor)major, (DLDocSync.EMinor)minor);
            return;
        }

        ///
        /// <summary>Determines if WriteDocument should be called for this document.  
        /// Return true if you want Rhino to save your file chunk for this document.  
        /// Return false if your plug-in has no unsaved information that needs to be
        /// saved for this document.</summary>
        ///
        protected override bool ShouldCallWriteDocument(Rhino.FileIO.FileWriteOptions options)
        {
            // A chunk is always written, so WriteDocument must always write a chunk version, even
            // when there is no sync data.
            return true;
        }

        ///
        /// <summary>Writes document data.</summary>
        /// <param name="doc">The document being written</param>
        /// <param name="archive">
        /// An archive receiving all of the saved document data.
        /// All of a plug-in's document data is inside a single chunk.
        /// </param>
        /// <param name="options">saving options</param>
        /// 
        protected override void WriteDocument(Rhino.RhinoDoc doc, Rhino.FileIO.BinaryArchiveWriter archive, Rhino.FileIO.FileWriteOptions options)
        {
            DLDocSync ds = DLDocSync.GetExistingDocSync(doc);
            if (ds != null)
                ds.WriteDocument(archive);
            else
                archive.Write3dmChunkVersion(0, 0);
        }
        
        #endregion

        #region RhinoObject event handling
       
        ///
        /// <summary>Called when a new RhinoObject is added to the Rhino document.</summary>
        ///
        public static void OnAddRhinoObject(object sender, RhinoObjectEventArgs e)
        {
        }

        ///
        /// <summary>Called when a new RhinoObject is replaced in the Rhino document.</summary>
        ///
        public static void OnReplaceRhinoObject(object sender, RhinoReplaceObjectEventArgs e)
        {
        }

        ///
        /// <summary>Called when a new RhinoObject is deleted from the Rhino document.</summary>
        ///
        public static void OnDeleteRhinoObject(object sender, RhinoObjectEventArgs e)
        {
        }

        ///
        /// <summary>Called when a new RhinoObject is undeleted in the Rhino document.</summary>
        ///
        public static void OnUndeleteRhinoObject(object sender, RhinoObjectEventArgs e)
        {
        }

        ///
        /// <summary>Called when a new RhinoObject is purged from the Rhino document.</summary>
        ///
        public static void OnPurgeRhinoObject(object sender, RhinoObjectEventArgs e)
        {
        }

        ///
        /// <summary>Called when an object's attributes are modified in the Rhino document.</summary>
        ///
        public static void OnModifyObjectAttributes(object sender, RhinoModifyObjectAttributesEventArgs e)
        {
        }


        ///
        /// <summary>Called before a Transform command has been applied to a RhinoObject.</summary>
        ///
        public static void OnBeforeTransformObjects(object sender, RhinoTransformObjectsEventArgs e)
        {
            string modelIdList = "";
            int numObjects = e.ObjectCount;
            for (int ind=0; ind<numObjects; ind++)
            {
                // Builds a list of the form "Type{id}, Type{id}". The doubled braces emit literal
                // braces, so two objects give something like "Brep{guid1}, Curve{guid2}".
                modelIdList += string.Format((modelIdList == "") ? "{0}{{{1}}}" : ", {0}{{{1}}}", e.Objects[ind].ObjectType, e.Objects[ind].Id);
            }
        }

        #endregion
    }
}
