/*
 * Keeps one synchronization object per Rhino document and drives a sync that runs on a worker
 * thread while a progress display runs on the calling thread. Synchronize starts
 * SynchronizeThread, which sends either geometry or the camera. Both paths go through InitSynchro,
 * the native synchronize call and FinishSynchro, in that order. InitSynchro registers callbacks
 * with a native synchronizer, and CollectObjects, CreateGeometryX and CreateCameraX hand their
 * Rhino work to the UI thread. Change tracking is shared through mDictTimeStamp: document event
 * handlers replace an object's entry, GetTimeStamp marks it requested during a collection, and
 * CollectChanged then reports entries as modified or deleted. The sync id, options and a timestamp
 * are stored in the document through ReadDocument and WriteDocument.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Rhino;
using Rhino.Commands;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;



namespace DL4Rhino
{
/// <summary>
/// Derives from DLProgressCallback, whose mCallbackInstance is passed to the native side when the
/// synchronizer is created in InitSynchro.
/// </summary>
public class DLDocSync : DLProgressCallback, IDisposable
{
    // ** public enum **

    public enum EMajor
    {
        /// <summary>
        /// kCurrent equals kFirstVersion, so WriteDocument stamps chunks as 1.1 and ReadDocument
        /// accepts any version from 1.1 up.
        /// </summary>
        kFirstVersion = 1,
        kCurrent = kFirstVersion
    };

    public enum EMinor
    {
        kFirstVersion = 1,
        kCurrent = kFirstVersion
    };


    // ** public types **

    public delegate int CBCollectObjects(int inSyncMode);

    /// <summary>
    /// The object id arrives as a string and is parsed with the Guid constructor in
    /// CreateGeometryX.
    /// </summary>
    public delegate int CBCreateGeometry(string inGuid);

    public delegate int CBCreateCamera(int inSyncMode);


    // ** public data **

    private static Dictionary<RhinoDoc, DLDocSync> sDoc2Sync = new Dictionary<RhinoDoc, DLDocSync>();

    public string mString;

    public RhinoDoc mDoc { get; private set; } = null;
    /// <summary>
    /// A zero handle means no native synchronizer exists yet; InitSynchro creates one lazily and
    /// Cleanup deletes it and resets the handle to zero.
    /// </summary>
    public HandleRef mSynchronizer { get; private set; } = new HandleRef(null, IntPtr.Zero);
    public DLLayerDB mLayerDB { get; private set; } = null;

    public DLOptions mOptions
    {
        get
        {
            return _options;
        }

        set
        {
            _options = value;
            OptionsChanged();
        }
    }

    /// <summary>
    /// Keeping the delegates in fields keeps them reachable by the garbage collector while they are
    /// registered with the native synchronizer.
    /// </summary>
    public CBCollectObjects mCBCollectObjects { get; private set; }
    public CBCreateGeometry mCBCreateGeometry { get; private set; }
    public CBCreateCamera mCBCreateCamera { get; private set; }

    private DLOptions _options;
    /// <summary>
    /// Snapshot of the options taken by FinishSynchro; it stays null until the first sync
    /// completes, so the first InitSynchro does no options comparison.
    /// </summary>
    private DLOptions mPreviousOptions = null;
    /// <summary>
    /// Stays empty until ReadDocument loads a stored id or InitSynchro generates a new one.
    /// </summary>
    public Guid mGuid = Guid.Empty;
    /// <summary>
    /// The value 1 marks a timestamp not yet loaded, so ReadDocument only adopts the stored
    /// timestamp while it is still 1; InitSynchro resets it to 1 whenever it creates a new id.
    /// </summary>
    public ulong mLastWriteTimeStamp = 1;

    /// <summary>
    /// Set when InitSynchro generates a new id and cleared by WriteDocument, so Synchronize shows
    /// its alert until the document has been saved with that id.
    /// </summary>
    private bool mAlertDocGuid = false;

    /// <summary>
    /// Size threshold in model units, computed by InitSynchro; it stays 0.0 when small-object
    /// exclusion is off.
    /// </summary>
    public double mMinSize;

    public DLIProgression mProgression;

    public DLHierarchyNode mProjectNode { get; private set; } = null;
    /// <summary>
    /// One entry per tracked object id; clearing it drops every tracked state, and each object gets
    /// a fresh entry at its next GetTimeStamp.
    /// </summary>
    public Dictionary<Guid, DLObjectTime> mDictTimeStamp { get; private set; } = null;

    /// <summary>
    /// Five slots: slot 0 is null and slots 1 to 4 hold increasing mesh densities 0.0, 0.33, 0.66
    /// and 1.0.
    /// </summary>
    public MeshingParameters[] mMeshingParameters;
    public DLCamera mCamera;
    private bool mSyncCamera;
    /// <summary>
    /// Eto UITimer intervals are in seconds, so while auto camera sync is on, SyncCameraChange runs
    /// about once a second on the UI thread.
    /// </summary>
    private Eto.Forms.UITimer mAutoSyncTimer;
    /// <summary>
    /// Written by the worker thread and read by Synchronize only after Join, so the read sees the
    /// final value.
    /// </summary>
    private DLSyncException.EProblem mProblem;
    /// <summary>
    /// Created in CollectObjects and used by CreateGeometry during the same native sync;
    /// FinishSynchro drops it.
    /// </summary>
    private DLCollect mCollect;

    /// <summary>
    /// Looks up without creating; it throws when the stored sync object points at another document,
    /// which would mean the static map is inconsistent.
    /// </summary>
    public // ** public accessors **
    static DLDocSync GetExistingDocSync(RhinoDoc doc)
    {
        if (!sDoc2Sync.TryGetValue(doc, out DLDocSync ret))
        {
            return null;
        }
        else if (ret.mDoc != doc)
        {
            throw new System.InvalidOperationException("DL4Rhino.DLDocSync.GetExistingDocSync - Invalid association");
        }

        return ret;
    }

    /// <summary>
    /// Creates and registers the sync object on the first request for a document, then returns that
    /// same instance for later requests.
    /// </summary>
    public static DLDocSync GetDocSync(RhinoDoc doc)
    {
        if (!sDoc2Sync.TryGetValue(doc, out DLDocSync docSync))
        {
            docSync = new DLDocSync(doc);
            sDoc2Sync[doc] = docSync;
        }
        else if (docSync.mDoc != doc)
        {
            throw new System.InvalidOperationException("DL4Rhino.DLDocSync.GetDocSync - Invalid association");
        }

        return docSync;
    }

    public // ** public constructors **
    DLDocSync(RhinoDoc doc)
    {
        mDoc = doc;

        mMeshingParameters = new MeshingParameters[5];

        mMeshingParameters[0] = null;
        mMeshingParameters[1] = new MeshingParameters(0.0);
        mMeshingParameters[2] = new MeshingParameters(0.33);
        mMeshingParameters[3] = new MeshingParameters(0.66);
        mMeshingParameters[4] = new MeshingParameters(1.0);

        // Wraps this object with a zero handle; the real native handle is only set in InitSynchro.
        mSynchronizer = new HandleRef(this, System.IntPtr.Zero);

        mDictTimeStamp = new Dictionary<Guid, DLObjectTime>();

        _options = new DLOptions();

        // Writes the backing field instead of the property, because the setter calls
        // OptionsChanged, which uses mAutoSyncTimer, and the timer does not exist yet at this
        // point.
        _options.InitWithSetting(DL4RhinoPlugin.Instance.Settings);

        mCBCollectObjects = new CBCollectObjects(this.CollectObjects);
        mCBCreateGeometry = new CBCreateGeometry(this.CreateGeometryX);
        mCBCreateCamera = new CBCreateCamera(this.CreateCameraX);

        // The timer is created stopped; only OptionsChanged starts it, when mAutoSyncCamera is
        // set.
        mAutoSyncTimer = new Eto.Forms.UITimer();
        mAutoSyncTimer.Interval = 1;
        mAutoSyncTimer.Elapsed += (sender, args) =>
        {
            SyncCameraChange();
        };
    }

    private void TimerTick(System.Object sender, System.EventArgs e)
    {
        SyncCameraChange();
    }

    /// <summary>
    /// Logs when the object is finalized while still tied to a document or a native handle, then
    /// runs the same Cleanup as Dispose.
    /// </summary>
    ~DLDocSync()
    {
        if ((mDoc != null) || (mSynchronizer.Handle != System.IntPtr.Zero))
        {
            DBTools.DebugF("DL4Rhino.DLDocSync.~DLDocSync - Object wasn't disposed");
        }

        Cleanup();
    }

    /// <summary>
    /// Cleanup is guarded step by step, so a later finalizer or second Cleanup finds nothing left
    /// to release; SuppressFinalize skips the finalizer entirely.
    /// </summary>
    public // ** public methods **
    void Dispose()
    {
        Cleanup();
        System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Native-facing wrapper for CreateGeometry. The geometry work runs through
    /// RhinoApp.InvokeOnUiThread, and the lambda reports its outcome in the shared DLResult, which
    /// is read once the invoke call returns. Inside the lambda a DLSyncException maps to its own
    /// problem code and any other exception maps to kBug. Outside it, a malformed id string makes
    /// the Guid constructor throw a FormatException, and the method returns 1.
    /// </summary>
    private int CreateGeometryX(string inGuid)
    {
        DLResult res;

        try
        {
            Guid id = new Guid(inGuid);

            res = new DLResult();

            Rhino.RhinoApp.InvokeOnUiThread(new System.Action<Guid, DLResult>((Guid guid, DLResult outResult) =>
            {
                try
                {
                    CreateGeometry(guid);

                    outResult.mProblem = DLSyncException.EProblem.kNoProblem;
                }
                catch (DLSyncException se)
                {
                    Rhino.RhinoApp.WriteLine(DL4Rhino.DLStrings.DLCaughtException, "DL4Rhino.DLDocSync.CreateGeometryX", se.Message);
                    DBTools.DebugF("=== DL4Rhino.DLDocSync.CreateGeometryX caught exception \"{0}\"", se.Message);

                    outResult.mProblem = se.mProblem;
                }
                catch (System.Exception e)
                {
                    Rhino.RhinoApp.WriteLine(DL4Rhino.DLStrings.DLCaughtException, "DL4Rhino.DLDocSync.CreateGeometryX", e.Message);
                    DBTools.DebugF("=== DL4Rhino.DLDocSync.CreateGeometryX caught exception \"{0}\"", e.Message);
                    DBTools.DebugF("{0}", e.StackTrace);

                    outResult.mProblem = DLSyncException.EProblem.kBug;
                }
            }), new object[] { id, res });
 
            return (int)res.mProblem;
        }
        catch (DLSyncException fe)
        {
            Rhino.RhinoApp.WriteLine(DL4Rhino.DLStrings.DLCaughtException, "DL4Rhino.DLDocSync.CreateGeometryX", fe.Message);
            DBTools.DebugF("=== DL4Rhino.DLDocSync.CreateGeometryX caught exception \"{0}\"", fe.Message);

            return (int)fe.mProblem;
        }
        catch (System.Exception e)
        {
            Rhino.RhinoApp.WriteLine(DL4Rhino.DLStrings.DLCaughtException, "DL4Rhino.DLDocSync.CreateGeometryX", e.Message);
            DBTools.DebugF("=== DL4Rhino.DLDocSync.CreateGeometryX caught exception \"{0}\"", e.Message);
            DBTools.DebugF("{0}", e.StackTrace);

            return 1;
        }
    }

    /// <summary>
    /// FindId returns null for an id not in the document, and that null is passed to the collector
    /// as is; this relies on mCollect having been set by CollectObjects earlier in the same sync.
    /// </summary>
    private void CreateGeometry(Guid inGuid)
    {
        RhinoObject rhinoObject = mDoc.Objects.FindId(inGuid);

        mCollect.CollectObject(rhinoObject);
    }

    /// <summary>
    /// Returns 0 on success, the problem code for a DLSyncException, and 1 for any other exception.
    /// </summary>
    private int CreateCameraX(int inSyncMode)
    {
        try
        {
            CreateCamera(inSyncMode);

            return 0;
        }
        catch (DLSyncException e)
        {
            Rhino.RhinoApp.WriteLine(DL4Rhino.DLStrings.DLCaughtException, "DL4Rhino.DLDocSync.CreateCameraX", e.Message);
            DBTools.DebugF("=== DL4Rhino.DLDocSync.CreateCameraX caught exception \"{0}\"", e.Message);

            return (int)e.mProblem;
        }
        catch (System.Exception e)
        {
            Rhino.RhinoApp.WriteLine(DL4Rhino.DLStrings.DLCaughtException, "DL4Rhino.DLDocSync.CreateCameraX", e.Message);
            DBTools.DebugF("=== DL4Rhino.DLDocSync.CreateCameraX caught exception \"{0}\"", e.Message);
            DBTools.DebugF("{0}", e.StackTrace);

            return 1;
        }
    }

    /// <summary>
    /// Mode 1 re-reads the active viewport camera; other modes keep the camera already stored by
    /// SyncCameraChange or SendActiveCamera. The method returns true in every case.
    /// </summary>
    private bool CreateCamera(int inSyncMode)
    {
        if (inSyncMode == 1)
        {
            mCamera = GetActiveCamera();
        }

        if (mCamera != null)
        {
            mCamera.Setup(mSynchronizer);
        }

        return true;
    }

    private
    void Cleanup()
    {
        // Releases resources in order: stops and disposes the timer, unregisters the document from
        // the static map, then deletes the native synchronizer.
        if (mAutoSyncTimer != null)
        {
            if (mAutoSyncTimer.Started)
            {
                mAutoSyncTimer.Stop();
            }
             
            mAutoSyncTimer.Dispose();
            mAutoSyncTimer = null;
        }

        if (mDoc != null)
        {
            sDoc2Sync.Remove(mDoc);
            mDoc = null;
        }

        if (mSynchronizer.Handle != System.IntPtr.Zero)
        {
            DLNativeBridge.DLRhinoNative_DeleteSynchronizer(mSynchronizer);
            mSynchronizer = new System.Runtime.InteropServices.HandleRef(this, System.IntPtr.Zero);
        }

        mCBCreateGeometry = null;
        mCBCreateCamera = null;
    }

    /// <summary>
    /// Stores the mode for the worker, starts SynchronizeThread and runs the progression on the
    /// calling thread. Join then waits for the worker before mProgression is cleared, because the
    /// worker calls EndProgression on its last line. On any problem the user sees a message and all
    /// tracking is discarded: kUserCancel returns Cancel and every other problem returns Failure.
    /// </summary>
    public Rhino.Commands.Result Synchronize(bool inSyncCamera)
    {
        mSyncCamera = inSyncCamera;

        using (DLProgression pp = new DLProgression(mDoc.RuntimeSerialNumber))
        {
            mProgression = pp;

            Thread threadOb = new Thread(new ThreadStart(SynchronizeThread));
            
            threadOb.Start();
            
            pp.Run();

            threadOb.Join();

            mProgression = null;
        }

        if (mProblem != DLSyncException.EProblem.kNoProblem)
        {
            DBTools.TraceF("DL4Rhino.DLDocSync.Synchronize - Show synchronization problem alert {0}", mProblem);

            DLTools.ShowMessage(DL4Rhino.DLSyncException.GetProblemMessage(mProblem), true);

            // ** Force retry **
            mDictTimeStamp.Clear();

            if (mProblem == DLSyncException.EProblem.kUserCancel)
            {
                return Result.Cancel;
            }

            return Result.Failure;
        }
        else if (mAlertDocGuid == true)
        {
            DBTools.TraceF("DL4Rhino.DLDocSync.Synchronize - Show preserve synchronization alert");

            DLTools.ShowMessage(DL4Rhino.DLStrings.DLPreserveSyncData, false);
        }

        return Result.Success;
    }

    private
    void OptionsChanged()
    {
        if (_options.mAutoSyncCamera)
        {
            if (!mAutoSyncTimer.Started)
            {
                mAutoSyncTimer.Start();
            }
        }
        else 
        { 
            if (mAutoSyncTimer.Started)
            {
                mAutoSyncTimer.Stop();
            }
        }
    }

    private // ** private methods **
    void SynchronizeThread()
    {
        // Starts as kBug and becomes kNoProblem only when the chosen sync returns without
        // throwing.
        mProblem = DLSyncException.EProblem.kBug;

        try
        {
            if (mSyncCamera)
            {
                SynchronizeCamera();
            }
            else
            {
                SynchronizeGeometry();
            }

            mProblem = DLSyncException.EProblem.kNoProblem;
        }
        catch (DLSyncException e)
        {
            mProblem = e.mProblem;

            RhinoApp.WriteLine("DL4Rhino.DLDocSync.SynchronizeThread DLSyncException \"{0}\"", e.mProblem);
            DBTools.DebugF("DL4Rhino.DLDocSync.SynchronizeThread DLSyncException \"{0}\"", e.mProblem);
        }
        catch (System.Exception e)
        {
            mProblem = DLSyncException.EProblem.kBug;

            RhinoApp.WriteLine("DL4Rhino.DLDocSync.SynchronizeThread caught exception \"{0}\"", e.Message);
            DBTools.DebugF("=== DL4Rhino.DLDocSync.SynchronizeThread caught exception \"{0}\"", e.Message);
            DBTools.DebugF("{0}", e.StackTrace);
        }

        // Callbacks are unregistered even after a failure, because FinishSynchro is skipped when
        // the sync throws; EndProgression then lets the progression running in Synchronize finish.
        DLNativeBridge.DLRhinoNative_SetUpCallback(mSynchronizer, null, null, null, null, null);

        mProgression.EndProgression();
    }

    /// <summary>
    /// Prepares the native side for one sync: options comparison, synchronizer creation, callback
    /// registration, document id, scale and size threshold, then a fresh project root node and
    /// layer database.
    /// </summary>
    void InitSynchro()
    {
        mProgression.StartPhase(DL4Rhino.DLStrings.DLRhinoPhaseInitializeSync);

        double normalizeFactor;

        string port;

        if (mPreviousOptions != null) 
        {
            // Any difference in these exported settings empties mDictTimeStamp. The size is
            // compared with a Single.Epsilon tolerance, so for example 0.5 against 0.5 counts as
            // unchanged.
            bool optionsChanged = mPreviousOptions.mBackFace != mOptions.mBackFace
                || mPreviousOptions.mBackFaceColor.ToArgb() != mOptions.mBackFaceColor.ToArgb()
                || mPreviousOptions.mForceBackFace != mOptions.mForceBackFace
                || mPreviousOptions.mExcludeObjectSmaller != mOptions.mExcludeObjectSmaller 
                || Math.Abs(mPreviousOptions.mSmallerSize - mOptions.mSmallerSize) > Single.Epsilon
                || mPreviousOptions.mUseTwinmotionMaterials != mOptions.mUseTwinmotionMaterials
                || mPreviousOptions.mMeshingQuality != mOptions.mMeshingQuality 
                || mPreviousOptions.mOptimizeGeometry != mOptions.mOptimizeGeometry
                || mPreviousOptions.mFixTextureUV != mOptions.mFixTextureUV
                || mPreviousOptions.mMerge != mOptions.mMerge;
 
            if (optionsChanged) 
            {
                RhinoApp.WriteLine("DL4Rhino.DLDocSync.InitSynchro options change cause force resend");
                DBTools.DebugF("DL4Rhino.DLDocSync.InitSynchro options change cause force resend");
                mDictTimeStamp.Clear();
            }
        }

        if (mSynchronizer.Handle == System.IntPtr.Zero)
        {
            mSynchronizer = new System.Runtime.InteropServices.HandleRef(this, DLNativeBridge.DLRhinoNative_CreateSynchronizer(mCallbackInstance));
        }

        // Registers three callbacks from this object and the two progress callbacks from the
        // current progression; SynchronizeThread and FinishSynchro register nulls again
        // afterwards.
        DLNativeBridge.DLRhinoNative_SetUpCallback(mSynchronizer, mCBCollectObjects, mCBCreateGeometry, mCBCreateCamera,
                                                   mProgression.mCBNewSubPhase, mProgression.mCBSubUpdate);

        // A document with no stored id gets a new one, its write timestamp restarts at 1, and the
        // save alert is armed.
        if (mGuid == Guid.Empty)
        {
            mGuid = Guid.NewGuid();
            mLastWriteTimeStamp = 1;
            mAlertDocGuid = true;
        }

        // Converts the threshold into model units. For example, a smaller size of 2 with a factor
        // of 4 gives an mMinSize of 0.5, and the native side receives the factor divided by 0.01,
        // so 4 is sent as 400.
        normalizeFactor = DLTools.ScaleFromUnit(mDoc.ModelUnitSystem);
        mMinSize = 0.0;
        if (mOptions.mExcludeObjectSmaller)
        {
            mMinSize = mOptions.mSmallerSize / normalizeFactor;
        }

        // The port is passed as null unless mUsePort is set.
        port = null;
        if (mOptions.mUsePort)
        {
            port = mOptions.mPort;
        }

        DLNativeBridge.DLRhinoNative_InitSyncData(mSynchronizer, mDoc.Path, mGuid.ToString(), mLastWriteTimeStamp, (int)mOptions.mMerge, mOptions.mFixTextureUV,
                                                  mOptions.mOptimizeGeometry, normalizeFactor / 0.01, port);

        DBTools.TraceF("DL4Rhino.DLDocSync.InitSynchro {0}, Unit {1} / Scale {2}", GetDescription(), mDoc.GetUnitSystemName(true, false, true, true), normalizeFactor);

        string projectname = mDoc.Name;

        // Both a null and an empty document name produce the root node name "Unsaved".
        if (projectname == null || projectname == "") 
        {
            projectname = "Unsaved";
        }

        mProjectNode = new DLHierarchyNode();
        mProjectNode.Init(this, projectname, null, 1, "", 0);

        mLayerDB = new DLLayerDB(this);
    }

    /// <summary>
    /// After a successful native sync this drops the collector and saves the options through their
    /// dictionary form into a separate DLOptions instance, which the next InitSynchro compares
    /// against.
    /// </summary>
    void FinishSynchro()
    {
        DLNativeBridge.DLRhinoNative_SetUpCallback(mSynchronizer, null, null, null, null, null);

        // ** Collect store hierarchy, so delete it **
        mCollect = null;

        mPreviousOptions = new DLOptions();
        mPreviousOptions.InitWithDictionary(mOptions.AsArchivableDictionary());
    }

    /// <summary>
    /// Modes 1 and 2 both clear all tracking before collecting; any other mode keeps the existing
    /// entries, so only changes since the last collection are reported. Collection runs on the UI
    /// thread, and CollectChanged then reports the results on the calling thread. Returns 0 on
    /// success, the problem code for a DLSyncException, and 1 for any other exception.
    /// </summary>
    int CollectObjects(int inSyncMode)
    {
        try
        {
            if (inSyncMode == 1)
            {
                mDictTimeStamp.Clear();
            }
            else if (inSyncMode == 2)
            {
                mDictTimeStamp.Clear();
            }
            else
            {
            }

            mCollect = new DLCollect(this);

            RhinoApp.InvokeOnUiThread(new System.Action<DLCollect>((DLCollect collector) =>
            {
                collector.CollectObjects();
            }), new [] { mCollect });

            CollectChanged();

            return 0;
        }
        catch (DLSyncException e)
        {
            RhinoApp.WriteLine("DL4Rhino.DLDocSync.CollectObjects DLSyncException \"{0}\"", e.mProblem);
            DBTools.DebugF("DL4Rhino.DLDocSync.CollectObjects DLSyncException \"{0}\"", e.mProblem);

            return (int)e.mProblem;
        }
        catch (System.Exception e)
        {
            RhinoApp.WriteLine(DL4Rhino.DLStrings.DLCaughtException, "DL4Rhino.DLDocSync.CollectObjects", e.Message);
            DBTools.DebugF("=== DL4Rhino.DLDocSync.CollectObjects caught exception \"{0}\"", e.Message);
            DBTools.DebugF("{0}", e.StackTrace);

            return 1;
        }
    }

    private
    void SynchronizeGeometry()
    {
        // If the native call throws, FinishSynchro is not reached, so mPreviousOptions keeps its
        // older snapshot and mCollect is not released.
        InitSynchro();

        mProgression.StartPhase(DL4Rhino.DLStrings.DLRhinoPhaseSendingGeometry);

        DLSyncException.ReThrowProblem(DLNativeBridge.DLRhinoNative_Synchronize(mSynchronizer));

        FinishSynchro();
    }

    private
    DLCamera GetActiveCamera()
    {
        // Asks for standard views only, without page views, and returns the first view that yields
        // a camera; it returns null when no view does.
        foreach (var item in mDoc.Views.GetViewList(true, false))
        {
            DLCamera camera = DLCamera.CreateFromView(item.ActiveViewport);

            if (camera != null)
            {
                return camera;
            }
        }

        return null;
    }

    public
    void SynchronizeCamera()
    {
        // With no stored camera nothing is sent, and SynchronizeThread still records kNoProblem.
        if (mCamera != null)
        {
            InitSynchro();

            DLSyncException.ReThrowProblem(DLNativeBridge.DLRhinoNative_Synchronize(mSynchronizer));

            FinishSynchro();
        }
    }

    public
    void SyncCameraChange()
    {
        // Called on each timer tick; it runs a full camera sync only when the native connection
        // reports ready and the active camera differs from the stored one.
        if (DLNativeBridge.DLRhinoNative_IsConnectionReady(mSynchronizer) != 0)
        {
            DLCamera camera = GetActiveCamera();

            if (camera != null && !camera.Equals(mCamera))
            {
                mCamera = camera;

                Synchronize(true);
            }
        }
    }

    public
    void SendActiveCamera()
    {
        // Same as SyncCameraChange except that the camera is sent even when it equals the one sent
        // last time.
        if (DLNativeBridge.DLRhinoNative_IsConnectionReady(mSynchronizer) != 0)
        {
            DLCamera camera = GetActiveCamera();

            if ( camera != null )
            {
                mCamera = camera;

                Synchronize(true);
            }
        }
    }

    public
    void ReadDocument(BinaryArchiveReader archive, EMajor inMajor, EMinor inMinor)
    {
        // The reads must stay in the order WriteDocument writes them: id, options dictionary, then
        // timestamp. The options are changed in place rather than through the setter, so
        // OptionsChanged is not run here.
        if (inMajor > EMajor.kFirstVersion
            || (inMajor == EMajor.kFirstVersion && inMinor >= EMinor.kFirstVersion))
        {
            mGuid = archive.ReadGuid();

            ArchivableDictionary options = archive.ReadDictionary();
            mOptions.InitWithDictionary(options);

            ulong timestamp = (ulong)archive.ReadInt64();

            if (mLastWriteTimeStamp == 1)
            {
                mLastWriteTimeStamp = timestamp;
            }
        }
    }

    public
    void WriteDocument(BinaryArchiveWriter archive)
    {
        DBTools.TraceF("DL4Rhino.DLDocSync.WriteDocument - Document saved");

        // Clearing mAlertDocGuid below marks the generated id as saved, which stops the alert in
        // Synchronize.
        archive.Write3dmChunkVersion((int)EMajor.kCurrent, (int)EMinor.kCurrent);

        archive.WriteGuid(mGuid);

        archive.WriteDictionary(mOptions.AsArchivableDictionary());

        archive.WriteInt64((long)DLTools.GetCurrentTimeStamp());

        mAlertDocGuid = false;
    }

    // ** Callback **
    public
    void CollectChanged()
    {
        // Entries not requested by GetTimeStamp during this collection are reported as deleted and
        // removed. Requested entries are reset and reported as modified when their timestamp
        // moved. Removal happens in a second loop, because removing keys while enumerating a
        // Dictionary throws InvalidOperationException.
        mProgression.StartPhase(DL4Rhino.DLStrings.DLRhinoPhaseCollectChanges);

        List<Guid> deleted = new List<Guid>();

        foreach (KeyValuePair<Guid, DLObjectTime> pair in mDictTimeStamp)
        {
            if (pair.Value.mRequested == false)
            {
                deleted.Add(pair.Key);
            }
            else
            {
                pair.Value.mRequested = false;

                if (pair.Value.mPreviousTimeStamp != pair.Value.mTimeStamp)
                {
                    DLNativeBridge.DLRhinoNative_AddModified(mSynchronizer, pair.Key.ToString());

                    pair.Value.mPreviousTimeStamp = pair.Value.mTimeStamp;
                }
            }
        }

        foreach (Guid item in deleted)
        {
            mDictTimeStamp.Remove(item);
            DLNativeBridge.DLRhinoNative_AddDeleted(mSynchronizer, item.ToString());
        }
    }

    public
    void SetTimeStamp(RhinoObject obj)
    {
        SetTimeStamp(obj.Id);
    }

    /// <summary>
    /// Replaces any existing entry with a fresh DLObjectTime, which discards its requested flag and
    /// previous timestamp; an empty id is only logged.
    /// </summary>
    public
    void SetTimeStamp(Guid inId)
    {
        if (inId != Guid.Empty)
        {
            if (mDictTimeStamp.TryGetValue(inId, out DLObjectTime time))
            {
                mDictTimeStamp.Remove(inId);
            }

            mDictTimeStamp.Add(inId, new DLObjectTime());
        }
        else 
        { 
            DBTools.DebugF("DL4Rhino.DLDocSync.SetTimeStamp - Invalid object id"); 
        }
    }

    public
    ulong GetTimeStamp(RhinoObject obj)
    {
        if (obj.Id != Guid.Empty)
        {
            if (!mDictTimeStamp.TryGetValue(obj.Id, out DLObjectTime time))
            {
                time = new DLObjectTime();
                mDictTimeStamp[obj.Id] = time;
            }

            time.mRequested = true;

            return time.mTimeStamp;
        }
        else 
        { 
            DBTools.DebugF("DL4Rhino.DLDocSync.GetTimeStamp - Object hasn't have an id"); 
        }

        return 0;
    }

    public
    string GetDescription()
    {
        // Only a null path falls back to the placeholder title; an empty path is returned as is.
        return mDoc.Path != null ? mDoc.Path : "Sans titre";
    }

    /// <summary>
    /// This handler and the add, replace, delete, undelete, purge and attribute handlers below all
    /// refresh the object's tracking entry through SetTimeStamp. A deleted object is then reported
    /// as deleted only if the next collection does not request it.
    /// </summary>
    public
    void AddRhinoObject(RhinoObjectEventArgs e)
    {
        DBTools.TraceF("> AddRhinoObject ({0})", e.ObjectId);

        SetTimeStamp(e.TheObject);
    }

    public
    void ReplaceRhinoObject(RhinoReplaceObjectEventArgs e)
    {
        DBTools.TraceF("> ReplaceRhinoObject ({0}{{{1}}})", e.NewRhinoObject.ObjectType, e.ObjectId);
        DBTools.TraceF("\tUndoActive = {0}", e.Document.UndoActive);
        DBTools.TraceF("\tRedoActive = {0}", e.Document.RedoActive);

        SetTimeStamp(e.NewRhinoObject);
    }

    public
    void DeleteRhinoObject(RhinoObjectEventArgs e)
    {
        DBTools.TraceF("> DeleteRhinoObject ({0}{{{1}}})", e.TheObject.ObjectType, e.ObjectId);

        SetTimeStamp(e.TheObject);
    }

    public
    void UndeleteRhinoObject(RhinoObjectEventArgs e)
    {
        DBTools.TraceF("> UndeleteRhinoObject ({0}{{{1}}})", e.TheObject.ObjectType, e.ObjectId);

        SetTimeStamp(e.TheObject);
    }

    public
    void PurgeRhinoObject(RhinoObjectEventArgs e)
    {
        DBTools.TraceF("> OnPurgeRhinoObject ({0}{{{1}}})", e.TheObject.ObjectType, e.ObjectId);

        SetTimeStamp(e.TheObject);
    }

    public
    void ModifyObjectAttributes(RhinoModifyObjectAttributesEventArgs e)
    {
        DBTools.TraceF("> OnModifyObjectAttributes ({0}{{{1}}})", e.RhinoObject.ObjectType, e.RhinoObject.Id);

        SetTimeStamp(e.RhinoObject);
    }

    /// <summary>
    /// Refreshes every object about to be transformed and builds a comma-separated list of them for
    /// the trace.
    /// </summary>
    public
    void BeforeTransformObjects(RhinoTransformObjectsEventArgs e)
    {
        string msg = "";

        int count = e.ObjectCount;

        for (int i = 0; i < count; ++i)
        {
            RhinoObject o = e.Objects[i];

            msg += string.Format(msg != "" ? ", {0}{{{1}}}" : "{0}{{{1}}}", o.ObjectType, o.Id);

            SetTimeStamp(o);
        }

        DBTools.TraceF("> OnBeforeTransformObjects [{0}]({1})", count, msg);
    }

    /// <summary>
    /// Only Modified events act, and only once something is tracked. If any layer uses the material
    /// index, LayerMaterialChanged clears all tracking and the object scan is skipped. Otherwise
    /// each object whose own material index matches gets a fresh entry; for example, index 3 used
    /// by no layer refreshes only the objects with MaterialIndex 3.
    /// </summary>
    public
    void MaterialTableEvent(MaterialTableEventArgs e)
    {
        if (e.EventType == MaterialTableEventType.Modified)
        {
            DBTools.TraceF("> MaterialModified {0}", e.Index);

            if (mDictTimeStamp.Count == 0)
            {
                return;
            }

            LayerTable layerTable = mDoc.Layers;

            for (int i = 0; i < layerTable.Count; ++i)
            {
                Layer l = layerTable[i];

                if (l.RenderMaterialIndex == e.Index)
                {
                    LayerMaterialChanged(l.Id);
                    
                    return;
                }
            }
            
            RhinoObject[] oo = mDoc.Objects.GetObjectList(new ObjectEnumeratorSettings());

            for (int i = 0; i < oo.Length; ++i)
            {
                RhinoObject o = oo[i];

                if (o.Attributes.MaterialIndex == e.Index)
                {
                    ObjectMaterialChanged(o.Id);
                }
            }
        }
        else
        {
            DBTools.TraceF("> MaterialTableEvent - {0} EventType={1} Index={2}", e.Document.Path, e.EventType, e.Index);
        }
    }

    /// <summary>
    /// The layer id is used only for tracing; every tracked entry is dropped.
    /// </summary>
    public
    void LayerMaterialChanged(Guid inLayerId)
    {
        // ** Send all geometry **

        DBTools.TraceF("> LayerMaterialChanged {{{0}}}", inLayerId.ToString());

        mDictTimeStamp.Clear();
    }

    /// <summary>
    /// Only this object's tracking entry is replaced, unlike a layer material change, which clears
    /// everything.
    /// </summary>
    public
    void ObjectMaterialChanged(Guid inObjectId)
    {
        DBTools.TraceF("> ObjectMaterialChanged {{{0}}}", inObjectId.ToString());

        SetTimeStamp(inObjectId);
    }

} // DLDocSync

} // DL4Rhino
