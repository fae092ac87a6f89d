/*
 * Listens to Rhino document events and passes the object and material changes of each document to
 * that document's DLDocSync. Initialize attaches every handler once and UnInitialize detaches the
 * same set, using a static flag so that repeated calls do nothing. Each handler looks up the sync
 * with DLDocSync.GetExistingDocSync and does nothing more when the document has none.
 * New-document, open, save and property events are only traced, and new-document and end-of-open
 * also run an update check. Every handler catches all exceptions and logs the message and stack
 * trace, so no failure reaches Rhino's event dispatch.
 */
using System;
using System.Linq;
using System.Timers;

namespace DL4Rhino
{
    /*
     * Class responsible of receiving events from Rhino related to Document modifications
     * This could be for example creation of a new object
     */
    public class DLDocEventsHandler
    {
        // Catch events fired by Rhino
        static bool sInitialize = false;
        /// <summary>
        /// Subscribes every handler below to the static RhinoDoc events. The sInitialize guard
        /// stops a second call from adding the handlers again, which would make each event run
        /// twice.
        /// </summary>
        public static void Initialize()
        {
            if (!sInitialize)
            {
                // The flag is set before subscribing. If a subscription throws, a later call will
                // not retry.
                sInitialize = true;

                Rhino.RhinoDoc.NewDocument += OnNewDocument;
                Rhino.RhinoDoc.BeginOpenDocument += OnBeginOpenDocument;
                Rhino.RhinoDoc.EndOpenDocument += OnEndOpenDocument;
                Rhino.RhinoDoc.BeginSaveDocument += OnBeginSaveDocument;
                Rhino.RhinoDoc.EndSaveDocument += OnEndSaveDocument;
                Rhino.RhinoDoc.CloseDocument += OnCloseDocument;
                Rhino.RhinoDoc.DocumentPropertiesChanged += OnDocumentPropertiesChanged;

                // The explicit EventHandler wrapper behaves like the method-group form used above.
                Rhino.RhinoDoc.MaterialTableEvent += new EventHandler<Rhino.DocObjects.Tables.MaterialTableEventArgs>(OnMaterialTableEvent);
                Rhino.RhinoDoc.RenderMaterialsTableEvent += new EventHandler<Rhino.RhinoDoc.RenderContentTableEventArgs>(OnRenderMaterialsTableEvent);
                Rhino.RhinoDoc.RenderTextureTableEvent += new EventHandler<Rhino.RhinoDoc.RenderContentTableEventArgs>(OnRenderTextureTableEvent);

                Rhino.RhinoDoc.AddRhinoObject += OnAddRhinoObject;
                Rhino.RhinoDoc.ReplaceRhinoObject += OnReplaceRhinoObject;
                Rhino.RhinoDoc.DeleteRhinoObject += OnDeleteRhinoObject;
                Rhino.RhinoDoc.UndeleteRhinoObject += OnUndeleteRhinoObject;
                Rhino.RhinoDoc.PurgeRhinoObject += OnPurgeRhinoObject;
                Rhino.RhinoDoc.ModifyObjectAttributes += OnModifyObjectAttributes;
                Rhino.RhinoDoc.BeforeTransformObjects += OnBeforeTransformObjects;

            }
        }

        /// <summary>
        /// Removes exactly the handlers added by Initialize. It does nothing unless Initialize ran
        /// since the last removal.
        /// </summary>
        public static void UnInitialize()
        {
            if (sInitialize)
            {
                sInitialize = false;

                Rhino.RhinoDoc.NewDocument -= OnNewDocument;
                Rhino.RhinoDoc.BeginOpenDocument -= OnBeginOpenDocument;
                Rhino.RhinoDoc.EndOpenDocument -= OnEndOpenDocument;
                Rhino.RhinoDoc.BeginSaveDocument -= OnBeginSaveDocument;
                Rhino.RhinoDoc.EndSaveDocument -= OnEndSaveDocument;
                Rhino.RhinoDoc.CloseDocument -= OnCloseDocument;
                Rhino.RhinoDoc.DocumentPropertiesChanged -= OnDocumentPropertiesChanged;

                // A freshly built delegate still removes the one added earlier, because delegates
                // compare equal when their target and method match.
                Rhino.RhinoDoc.MaterialTableEvent -= new EventHandler<Rhino.DocObjects.Tables.MaterialTableEventArgs>(OnMaterialTableEvent);
                Rhino.RhinoDoc.RenderMaterialsTableEvent -= new EventHandler<Rhino.RhinoDoc.RenderContentTableEventArgs>(OnRenderMaterialsTableEvent);
                Rhino.RhinoDoc.RenderTextureTableEvent -= new EventHandler<Rhino.RhinoDoc.RenderContentTableEventArgs>(OnRenderTextureTableEvent);

                Rhino.RhinoDoc.AddRhinoObject -= OnAddRhinoObject;
                Rhino.RhinoDoc.ReplaceRhinoObject -= OnReplaceRhinoObject;
                Rhino.RhinoDoc.DeleteRhinoObject -= OnDeleteRhinoObject;
                Rhino.RhinoDoc.UndeleteRhinoObject -= OnUndeleteRhinoObject;
                Rhino.RhinoDoc.PurgeRhinoObject -= OnPurgeRhinoObject;
                Rhino.RhinoDoc.ModifyObjectAttributes -= OnModifyObjectAttributes;
                Rhino.RhinoDoc.BeforeTransformObjects -= OnBeforeTransformObjects;
            }
        }

        /// <summary>
        /// Only traces and checks for updates. A sync already tied to the document is reported but
        /// neither reused nor removed.
        /// </summary>
        public static void OnNewDocument(object sender, Rhino.DocumentEventArgs e)
        {
            try
            {
                if (DLDocSync.GetExistingDocSync(e.Document) != null)
                {
                    DBTools.TraceF("DL4Rhino.DLDocEventsHandler.OnNewDocument - Doc already exist {0}", e.Document.Path);
                }
                DBTools.TraceF("DL4Rhino.DLDocEventsHandler.OnNewDocument - {0}", e.Document.Path);
                // Runs the update check each time Rhino creates a new document.
                DLCheckUpdate.CheckUpdate();
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so Rhino goes on with the document
                // normally.
                DBTools.DebugF("=== DLDocEventsHandler.OnNewDocument caught exception \"{0}\"", ex.Message);
                DBTools.DebugF("{0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Trace-only handler for the start of an open. Syncs are not created here.
        /// </summary>
        public static void OnBeginOpenDocument(object sender, Rhino.DocumentOpenEventArgs e)
        {
            try
            {
                if (DLDocSync.GetExistingDocSync(e.Document) != null)
                {
                    DBTools.TraceF("DL4Rhino.DLDocEventsHandler.OnBeginOpenDocument - Doc already exist {0}", e.Document.Path);
                }
                DBTools.TraceF("DL4Rhino.DLDocEventsHandler.OnBeginOpenDocument - {0}", e.Document.Path);
            }
            catch (Exception ex)
            {
                DBTools.DebugF("=== DLDocEventsHandler.OnBeginOpenDocument caught exception \"{0}\"", ex.Message);
                DBTools.DebugF("{0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Traces the end of an open and runs the same update check as OnNewDocument.
        /// </summary>
        public static void OnEndOpenDocument(object sender, Rhino.DocumentOpenEventArgs e)
        {
            try
            {
                if (DLDocSync.GetExistingDocSync(e.Document) != null)
                {
                    DBTools.TraceF("DL4Rhino.DLDocEventsHandler.OnEndOpenDocument - Doc already exist {0}", e.Document.Path);
                }
                
                DBTools.TraceF("DL4Rhino.DLDocEventsHandler.OnEndOpenDocument - {0}", e.Document.Path);
                DLCheckUpdate.CheckUpdate();
            }
            catch (Exception ex)
            {
                DBTools.DebugF("=== DLDocEventsHandler.OnEndOpenDocument caught exception \"{0}\"", ex.Message);
                DBTools.DebugF("{0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Trace-only handler for the start of a save.
        /// </summary>
        public static void OnBeginSaveDocument(object sender, Rhino.DocumentSaveEventArgs e)
        {
            try
            {
                DBTools.TraceF("DL4Rhino.DLDocEventsHandler.OnBeginSaveDocument - {0}", e.Document.Path);
            }
            catch (Exception ex)
            {
                DBTools.DebugF("=== DLDocEventsHandler.OnBeginSaveDocument caught exception \"{0}\"", ex.Message);
                DBTools.DebugF("{0}", ex.StackTrace);
            }
        }


        /// <summary>
        /// Trace-only handler for the end of a save.
        /// </summary>
        public static void OnEndSaveDocument(object sender, Rhino.DocumentSaveEventArgs e)
        {
            try
            {
                DBTools.TraceF("DL4Rhino.DLDocEventsHandler.OnEndSaveDocument - {0}", e.Document.Path);
            }
            catch (Exception ex)
            {
                DBTools.DebugF("=== DLDocEventsHandler.OnEndSaveDocument caught exception \"{0}\"", ex.Message);
                DBTools.DebugF("{0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Tears down the document's sync when Rhino closes the document. Without this, the sync
        /// would outlive its document.
        /// </summary>
        public static void OnCloseDocument(object sender, Rhino.DocumentEventArgs e)
        {
            try
            {
                DLDocSync ds = DLDocSync.GetExistingDocSync(e.Document);
                if (ds != null)
                {
                    // Dispose runs before the trace, so the trace is still written even when no
                    // sync existed.
                    ds.Dispose();
                }
                DBTools.TraceF("DL4Rhino.DLDocEventsHandler.OnCloseDocument - {0}", e.Document.Path);
            }
            catch (Exception ex)
            {
                DBTools.DebugF("=== DLDocEventsHandler.OnCloseDocument caught exception \"{0}\"", ex.Message);
                DBTools.DebugF("{0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Trace-only handler for document property changes.
        /// </summary>
        public static void OnDocumentPropertiesChanged(object sender, Rhino.DocumentEventArgs e)
        {
            try
            {
                DBTools.TraceF("DL4Rhino.DLDocEventsHandler.OnDocumentPropertiesChanged - {0}", e.Document.Path);
            }
            catch (Exception ex)
            {
                DBTools.DebugF("=== DLDocEventsHandler.OnDocumentPropertiesChanged caught exception \"{0}\"", ex.Message);
                DBTools.DebugF("{0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Forwards the whole MaterialTableEventArgs to the document's sync, which decides what the
        /// change means.
        /// </summary>
        public static void OnMaterialTableEvent(object sender, Rhino.DocObjects.Tables.MaterialTableEventArgs e)
        {
            try
            {
                DLDocSync ds = DLDocSync.GetExistingDocSync(e.Document);
                if (ds != null)
                {
                    ds.MaterialTableEvent(e);
                }
            }
            catch (Exception ex)
            {
                DBTools.DebugF("=== DLDocEventsHandler.OnMaterialTableEvent caught exception \"{0}\"", ex.Message);
                DBTools.DebugF("{0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Reacts only to render material assignment changes. Other render-content table events do
        /// not reach any DLDocSync.
        /// </summary>
        public static void OnRenderMaterialsTableEvent(object sender, Rhino.RhinoDoc.RenderContentTableEventArgs e)
        {
            try
            {
                bool lFound = false;
                if (e is Rhino.RhinoDoc.RenderMaterialAssignmentChangedEventArgs)
                {
                    Rhino.RhinoDoc.RenderMaterialAssignmentChangedEventArgs c = e as Rhino.RhinoDoc.RenderMaterialAssignmentChangedEventArgs;
                    DLDocSync ds = DLDocSync.GetExistingDocSync(c.Document);
                                 
                    if (ds != null)
                    {
                        // The layer and object checks are independent, so one event that sets both
                        // flags notifies the sync twice: first for the layer, then for the object.
                        if (c.IsLayer)
                        {
                            ds.LayerMaterialChanged(c.LayerId);
                            lFound = true;
                        }
                        if (c.IsObject)
                        {
                            ds.ObjectMaterialChanged(c.ObjectId);
                            lFound = true;
                        }
                    }
                }
                
                if (!lFound)
                {
                    if (e.Document != null)
                    {
                        string p = e.Document.Path;
                    }
                }
            }
            catch (Exception ex)
            {
                DBTools.DebugF("=== DLDocEventsHandler.OnRenderMaterialsTableEvent caught exception \"{0}\"", ex.Message);
                DBTools.DebugF("{0}", ex.StackTrace);
            }
        }

        public static void OnRenderTextureTableEvent(object sender, Rhino.RhinoDoc.RenderContentTableEventArgs e)
        {
            try
            {
                if (e.Document != null)
                {
                    string p = e.Document.Path;
                }
            }
            catch (Exception ex)
            {
                DBTools.DebugF("=== DLDocEventsHandler.OnRenderTextureTableEvent caught exception \"{0}\"", ex.Message);
                DBTools.DebugF("{0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// The document comes from the added object itself, and the whole event args are forwarded.
        /// </summary>
        public static void OnAddRhinoObject(object sender, Rhino.DocObjects.RhinoObjectEventArgs e)
        {
            try
            {
                DLDocSync ds = DLDocSync.GetExistingDocSync(e.TheObject.Document);
                if (ds != null)
                {
                    ds.AddRhinoObject(e);
                }
            }
            catch (Exception ex)
            {
                DBTools.DebugF("=== DLDocEventsHandler.OnAddRhinoObject caught exception \"{0}\"", ex.Message);
                DBTools.DebugF("{0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// The document is taken from the new object of the replace pair.
        /// </summary>
        public static void OnReplaceRhinoObject(object sender, Rhino.DocObjects.RhinoReplaceObjectEventArgs e)
        {
            try
            {
                DLDocSync ds = DLDocSync.GetExistingDocSync(e.NewRhinoObject.Document);
                if (ds != null)
                {
                    ds.ReplaceRhinoObject(e);
                }
            }
            catch (Exception ex)
            {
                DBTools.DebugF("=== DLDocEventsHandler.OnReplaceRhinoObject caught exception \"{0}\"", ex.Message);
                DBTools.DebugF("{0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Forwards deletions to the sync of the deleted object's document.
        /// </summary>
        public static void OnDeleteRhinoObject(object sender, Rhino.DocObjects.RhinoObjectEventArgs e)
        {
            try
            {
                DLDocSync ds = DLDocSync.GetExistingDocSync(e.TheObject.Document);
                if (ds != null)
                {
                    ds.DeleteRhinoObject(e);
                }
            }
            catch (Exception ex)
            {
                DBTools.DebugF("=== DLDocEventsHandler.OnDeleteRhinoObject caught exception \"{0}\"", ex.Message);
                DBTools.DebugF("{0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Forwards undeletes to the sync of the restored object's document.
        /// </summary>
        public static void OnUndeleteRhinoObject(object sender, Rhino.DocObjects.RhinoObjectEventArgs e)
        {
            try
            {
                DLDocSync ds = DLDocSync.GetExistingDocSync(e.TheObject.Document);
                if (ds != null)
                {
                    ds.UndeleteRhinoObject(e);
                }
            }
            catch (Exception ex)
            {
                DBTools.DebugF("=== DLDocEventsHandler.OnUndeleteRhinoObject caught exception \"{0}\"", ex.Message);
                DBTools.DebugF("{0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Forwards purges to the sync of the purged object's document.
        /// </summary>
        public static void OnPurgeRhinoObject(object sender, Rhino.DocObjects.RhinoObjectEventArgs e)
        {
            try
            {
                DLDocSync ds = DLDocSync.GetExistingDocSync(e.TheObject.Document);
                if (ds != null)
                {
                    ds.PurgeRhinoObject(e);
                }
            }
            catch (Exception ex)
            {
                DBTools.DebugF("=== DLDocEventsHandler.OnPurgeRhinoObject caught exception \"{0}\"", ex.Message);
                DBTools.DebugF("{0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Attribute changes carry their own Document, so no object is needed for the lookup.
        /// </summary>
        public static void OnModifyObjectAttributes(object sender, Rhino.DocObjects.RhinoModifyObjectAttributesEventArgs e)
        {
            try
            {
                DLDocSync ds = DLDocSync.GetExistingDocSync(e.Document);
                if (ds != null)
                {
                    ds.ModifyObjectAttributes(e);
                }
            }
            catch (Exception ex)
            {
                DBTools.DebugF("=== DLDocEventsHandler.OnModifyObjectAttributes caught exception \"{0}\"", ex.Message);
                DBTools.DebugF("{0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Only the first object decides which document's sync gets the event. An empty transform
        /// set is skipped, which also keeps Objects[0] from being read out of range.
        /// </summary>
        public static void OnBeforeTransformObjects(object sender, Rhino.DocObjects.RhinoTransformObjectsEventArgs e)
        {
            try
            {
                if (e.ObjectCount > 0)
                {
                    DLDocSync ds = DLDocSync.GetExistingDocSync(e.Objects[0].Document);
                    if (ds != null)
                    {
                        ds.BeforeTransformObjects(e);
                    }
                }
            }
            catch (Exception ex)
            {
                DBTools.DebugF("=== DLDocEventsHandler.OnBeforeTransformObjects caught exception \"{0}\"", ex.Message);
                DBTools.DebugF("{0}", ex.StackTrace);
            }
        }
    } // DLDocEventsHandler
} // DL4Rhino
