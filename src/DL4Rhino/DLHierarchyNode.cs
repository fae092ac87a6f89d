/*
 * Builds the Direct Link scene hierarchy. DLHierarchyNode creates one native node whose GUID is an
 * MD5 hash of its colon-joined path. DLLayerDB maps Rhino layer indexes to such nodes lazily,
 * creating each parent layer's node before its child's and caching the results so each layer gets
 * one node per DLLayerDB.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;

namespace DL4Rhino
{
    public class DLHierarchyNode
    {
        public DLHierarchyNode mParent { get; private set; }
        public Guid mGuid { get; private set; }
        public IntPtr mSceneNode { get; private set; } // Native DL object that represents this node in Direct Link app
        string mName;
        /// <summary>
        /// Default collapse value for Init when a caller passes no other value. DLLayerDB always
        /// passes 0 instead.
        /// </summary>
        const UInt64 kHideThisGroup = 1234567890;

        public DLHierarchyNode()
        {
            // Does nothing
        }

        /// <summary>
        /// Must run once after construction, before mSceneNode or mGuid are used. If the native
        /// call returns a zero handle, it throws ArgumentException, leaving the parent, name and
        /// GUID set but no scene node.
        /// </summary>
        public void Init(DLDocSync inDocSync, string inName, DLHierarchyNode inParent, UInt64 inTimeStamp = 1, 
            string inCollapseKey = "Hidden", UInt64 inCollapseValue = kHideThisGroup)
        {
            // The parent and name must be assigned first, because GetFullName reads them to build
            // the GUID source string.
            mParent = inParent;
            mName = inName;
            // The same path always hashes to the same GUID, so a layer rebuilt with the same name
            // chain keeps its id.
            mGuid = DLTools.GuidFromStringMD5("Hierarchy " + GetFullName());

            Guid lParentGuid = Guid.Empty;
            IntPtr lParent = IntPtr.Zero;
            // A root node passes a zero native parent and the empty Guid.
            if (inParent != null)
            {
                lParent = inParent.mSceneNode;
                lParentGuid = inParent.mGuid;
            }

            mSceneNode = DLNativeBridge.DLRhinoNative_CreateHierarchyNode(inDocSync.mSynchronizer, lParent,
                lParentGuid.ToString(), inName, mGuid.ToString(), inTimeStamp, inCollapseKey, inCollapseValue);
            if (mSceneNode == IntPtr.Zero)
            {
                throw new ArgumentException("DL4Rhino.DLHierarchyNode - Cannot create hierarchy node");
            }
        }

        /// <summary>
        /// The root's name is left out. Under a project node P, layer A yields "A" and its sublayer
        /// B yields "A:B", which hashes from "Hierarchy A:B".
        /// </summary>
        public string GetFullName()
        {
            if (mParent!= null && mParent.mParent != null)
            {
                return mParent.GetFullName() + ":" + mName;
            }
            return mName;
        }
    }

    public class DLLayerDB
    {
        DLHierarchyNode[] mLayersNodes;
        DLDocSync mDocSync;

        public DLLayerDB(DLDocSync inDocSync)
        {
            // Sized once from the layer count at construction. Indexes of layers added later fail
            // the range check in GetLayer.
            mLayersNodes = new DLHierarchyNode[inDocSync.mDoc.Layers.Count];
            mDocSync = inDocSync;
        }

        /// <summary>
        /// Returns the cached node for a layer index, or creates it. Top-level layers hang under
        /// the project node, and nested ones first get their parent built through recursion.
        /// </summary>
        public DLHierarchyNode GetLayer(int inLayer)
        {
            if (inLayer < 0 || inLayer >= mLayersNodes.Length)
            {
                throw new IndexOutOfRangeException("Invalid Index " + inLayer.ToString());
            }

            DLHierarchyNode lLayerNode = mLayersNodes[inLayer];
            if (lLayerNode == null)
            {
                Rhino.DocObjects.Layer lLayer = mDocSync.mDoc.Layers[inLayer];

                DLHierarchyNode lParent = null;

                if (lLayer.ParentLayerId == Guid.Empty)
                {
                    lParent = mDocSync.mProjectNode;
                }
                else 
                { 
                    Rhino.DocObjects.Tables.LayerTable lLayerTable = mDocSync.mDoc.Layers;
                    // A linear scan by Id that stops at the first match, because the loop
                    // condition checks lParent.
                    for (int lLayerIndex = 0; lLayerIndex < lLayerTable.Count && lParent == null; lLayerIndex++)
                    {
                        if (lLayerTable[lLayerIndex].Id == lLayer.ParentLayerId)
                        {
                            lParent = GetLayer(lLayerIndex);
                        }
                    }

                    if (lParent == null)
                    {
                        throw new InvalidOperationException("Cannot find parent layer");
                    }
                }

                String lName = lLayer.Name;
                // Unnamed layers get a name built from their index, for example index 3 becomes
                // "Layer #3".
                if (lName == null || lName == "") // Peculiarity of Rhino3D
                {
                    lName = "Layer #" + inLayer.ToString();
                }

                lLayerNode = new DLHierarchyNode();
                string lCollapseKey = "";
                // Layer nodes are marked "Hidden" only when merging by material or by layer.
                // Otherwise the key is empty. Either way the collapse value is 0.
                if (mDocSync.mOptions.mMerge == DLOptions.EMerge.kMergeByMaterial || mDocSync.mOptions.mMerge == DLOptions.EMerge.kMergeByLayer)
                    lCollapseKey = "Hidden";                
                lLayerNode.Init(mDocSync, lName, lParent, inTimeStamp: 1, inCollapseKey: lCollapseKey, inCollapseValue: 0);

                mLayersNodes[inLayer] = lLayerNode;
            }
            return lLayerNode;
        }
    } // DLLayerDB
} // namespace DL4Rhino
