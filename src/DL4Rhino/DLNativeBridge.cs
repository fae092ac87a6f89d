/*
 * Declares the P/Invoke entry points into the native DLRhinoNative library. Initialize receives
 * the plug-in and data folder paths plus two managed callbacks, one for menu commands and one for
 * localized strings. CreateSynchronizer returns a native handle that the other synchronizer calls
 * take back wrapped in a HandleRef, until DeleteSynchronizer releases it. SetUpCallback gives the
 * native side managed delegates for collecting objects, building geometry and cameras, and
 * reporting progress. The hierarchy, data, material and object-builder calls all feed data into
 * that same synchronizer. SetString copies a managed string into a native string object whose
 * pointer was handed to a callback.
 */
using System.Runtime.InteropServices;

namespace DL4Rhino
{
    /// <summary>
    /// Every member is a static extern, and the library is loaded on the first call into any of
    /// them.
    /// </summary>
    public class DLNativeBridge
    {
        //
        // Initialize 
        //
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_Initialize")]
        public static extern int DLRhinoNative_Initialize([MarshalAs(UnmanagedType.LPWStr)] string inPluginFolderPath, [MarshalAs(UnmanagedType.LPWStr)] string inPluginDataFolderPath, DL4RhinoPlugin.Callback fn, DL4RhinoPlugin.CBGetLocalizedString inFctGetLocalizedString);

        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_GetInfo")]
        public static extern int DLRhinoNative_GetInfo();

        //
        // Synchronizer section
        //
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_CreateSynchronizer")]
        public static extern System.IntPtr DLRhinoNative_CreateSynchronizer(DLProgressCallback.Callback fn);
        
        /// <summary>
        /// HandleRef keeps the managed owner reachable until the native call returns, so the handle
        /// cannot be finalized in the middle of the call.
        /// </summary>
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_DeleteSynchronizer")]
        public static extern void DLRhinoNative_DeleteSynchronizer(System.Runtime.InteropServices.HandleRef inSynchronizer);

        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_IsConnectionReady")]
        public static extern int DLRhinoNative_IsConnectionReady(System.Runtime.InteropServices.HandleRef inSynchronizer);

        /// <summary>
        /// Native code keeps these delegates and calls them later, so managed code must hold
        /// references to them for as long as they may be called. A delegate that is
        /// garbage-collected leaves the native side calling a dead thunk. For the same reason the
        /// plug-in stores its Initialize callbacks in properties.
        /// </summary>
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_SetUpCallback")]
        public static extern void DLRhinoNative_SetUpCallback(System.Runtime.InteropServices.HandleRef inSynchronizer, DLDocSync.CBCollectObjects inCollectObjectsCB, DLDocSync.CBCreateGeometry inCreateGeometryCB, DLDocSync.CBCreateCamera inCreateCameraCB, DLIProgression.CBNewSubPhase inNewSubPhaseCB, DLIProgression.CBSubUpdate inSubUpdateCB);

        /// <summary>
        /// The file path is marshaled as wide UTF-16. The other string parameters carry no
        /// MarshalAs and no CharSet, so they use the default ANSI marshaling as narrow strings. The
        /// timestamp is a full 64-bit unsigned value.
        /// </summary>
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_InitSyncData")]
        public static extern void DLRhinoNative_InitSyncData(System.Runtime.InteropServices.HandleRef inSynchronizer, [MarshalAs(UnmanagedType.LPWStr)] string inFilePath, string inGuid, ulong inLastWriteTimeStamp, int inMergeType, bool inFloatUV, bool inOptimization, double inScale, string inPort);

        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_QueryGuids")]
        public static extern int DLRhinoNative_QueryGuids(System.Runtime.InteropServices.HandleRef inSynchronizer);

        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_Synchronize")]
        public static extern int DLRhinoNative_Synchronize(System.Runtime.InteropServices.HandleRef inSynchronizer);

        //
        // Hierarchy section
        //
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_CreateHierarchyNode")]
        public static extern System.IntPtr DLRhinoNative_CreateHierarchyNode(System.Runtime.InteropServices.HandleRef inSynchronizer, System.IntPtr inParentNode, string inParentGuid, [MarshalAs(UnmanagedType.LPWStr)] string inName, string inGuid, ulong inTimeStamp, string inCollapseKey, ulong inCollapseValue);
        
        /// <summary>
        /// A float array is passed as a pointer to its first element without its length, so the
        /// caller must supply at least as many elements as the native side reads.
        /// </summary>
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_SetupView")]
        public static extern void DLRhinoNative_SetupView(System.Runtime.InteropServices.HandleRef inSynchronizer, [MarshalAs(UnmanagedType.LPWStr)] string inName, string inId, float[] inMatrix, ulong inTimeStamp);

        //
        // Data section
        //
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_CreateDataNode")]
        public static extern void DLRhinoNative_CreateDataNode(System.Runtime.InteropServices.HandleRef inSynchronizer, string inObjectGuid, string inParentGuid, string inInstanceGuid, ulong inTimeStamp, bool inIgnoreTime);
        
        /// <summary>
        /// The name and collapse key go across as wide strings, while the object GUID goes as a
        /// narrow default string.
        /// </summary>
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_SetDataNode")]
        public static extern void DLRhinoNative_SetDataNode(System.Runtime.InteropServices.HandleRef inSynchronizer, string inObjectGuid, [MarshalAs(UnmanagedType.LPWStr)] string inName, bool inOptimize, [MarshalAs(UnmanagedType.LPWStr)] string inCollapseKey, ulong inCollapseValue);
        
        /// <summary>
        /// The instance matrix follows the same rule as the other float arrays: it is passed
        /// without a length, so it must be large enough for the native reader.
        /// </summary>
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_SetInstance")]
        public static extern void DLRhinoNative_SetInstance(System.Runtime.InteropServices.HandleRef inSynchronizer, string inObjectGuid, string inInstanceGuid, float[] inMatrix);
        
        /// <summary>
        /// The object is identified only by its GUID string. No name or geometry is passed with it.
        /// </summary>
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_AddDeleted")]
        public static extern void DLRhinoNative_AddDeleted(System.Runtime.InteropServices.HandleRef inSynchronizer, string inObjectGuid);
        
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_AddModified")]
        public static extern void DLRhinoNative_AddModified(System.Runtime.InteropServices.HandleRef inSynchronizer, string inObjectGuid);


        //
        // Material
        //
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_Material_New")]
        public static extern System.IntPtr DLRhinoNative_Material_New(System.Runtime.InteropServices.HandleRef inSynchronizer, [MarshalAs(UnmanagedType.LPWStr)] string inMTMatName, int inMTMatId, string inMaterialGuid, ulong inTimeStamp);
        
        /// <summary>
        /// This call takes the handle returned by Material_New, not the synchronizer handle. Colors
        /// are passed as packed ints.
        /// </summary>
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_Material_SetValues")]
        public static extern void DLRhinoNative_Material_SetValues(System.Runtime.InteropServices.HandleRef inMaterial, int inDiffuseColor, int inAmbientColor, int inSpecularColor, double inReflexion, double inRefracion, double inTransparency);
        
        /// <summary>
        /// Only the texture name is marshaled wide. The three clamp flags and the alpha flag are
        /// marshaled as plain bools.
        /// </summary>
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_Material_SetTextures")]
        public static extern void DLRhinoNative_Material_SetTextures(System.Runtime.InteropServices.HandleRef inMaterial, [MarshalAs(UnmanagedType.LPWStr)] string inTextureName, int inTextureType, bool InClampU, bool InClampV, bool InClampW, bool inAlphaTransparency, float[] inMatrix);
        
        /// <summary>
        /// The substitution takes a narrow GUID string together with a flag and a color for
        /// modulation.
        /// </summary>
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_Material_SetSubstitution")]
        public static extern void DLRhinoNative_Material_SetSubstitution(System.Runtime.InteropServices.HandleRef inMaterial, string inGuid, bool inModulate, int inModulateColor);

        // Object Builder
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_ObjectBuilder_New")]
        public static extern System.IntPtr DLRhinoNative_ObjectBuilder_New(System.Runtime.InteropServices.HandleRef inSynchronizer, string inGuid, float[] inMatrix);
        
        /// <summary>
        /// This releases a builder obtained from ObjectBuilder_New, whose IntPtr the caller wraps
        /// in a HandleRef.
        /// </summary>
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_ObjectBuilder_Delete")]
        public static extern void DLRhinoNative_ObjectBuilder_Delete(System.Runtime.InteropServices.HandleRef inObjBuilder);

        /// <summary>
        /// StartMesh receives the counts of vertices, faces, UVs and normals as separate ints.
        /// </summary>
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_ObjectBuilder_StartMesh")]
        public static extern void DLRhinoNative_ObjectBuilder_StartMesh(System.Runtime.InteropServices.HandleRef inObjBuilder, int nbVertices, int nbFaces, int nbUVs, int nbNormals);
        
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_ObjectBuilder_AddVertice")]
        public static extern void DLRhinoNative_ObjectBuilder_AddVertice(System.Runtime.InteropServices.HandleRef inObjBuilder, float x, float y, float z);
        
        /// <summary>
        /// A face is three vertex indices, so faces are triangles. Each face carries its own front
        /// and back material ids.
        /// </summary>
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_ObjectBuilder_AddFace")]
        public static extern void DLRhinoNative_ObjectBuilder_AddFace(System.Runtime.InteropServices.HandleRef inObjBuilder, int v0, int v1, int v2, int inFrontMatId, int inBackMatId);
        
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_ObjectBuilder_AddUV")]
        public static extern void DLRhinoNative_ObjectBuilder_AddUV(System.Runtime.InteropServices.HandleRef inObjBuilder, float x, float y);
        
        /// <summary>
        /// Each call passes the three UV pairs for one triangular face, one pair per corner.
        /// </summary>
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_ObjectBuilder_AddUVFace")]
        public static extern void DLRhinoNative_ObjectBuilder_AddUVFace(System.Runtime.InteropServices.HandleRef inObjBuilder, float u0, float v0, float u1, float v1, float u2, float v2);
        
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_ObjectBuilder_AddNormal")]
        public static extern void DLRhinoNative_ObjectBuilder_AddNormal(System.Runtime.InteropServices.HandleRef inObjBuilder, float x, float y, float z);
        
        /// <summary>
        /// The double-sided flag is passed at the finishing call, and the native status comes back
        /// as an int.
        /// </summary>
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_ObjectBuilder_Finish")]
        public static extern int DLRhinoNative_ObjectBuilder_Finish(System.Runtime.InteropServices.HandleRef inObjBuilder, bool inDoubleSide);

        // String
        [DllImport("DLRhinoNative", EntryPoint = "DLRhinoNative_SetString")]
        public static extern void DLRhinoNative_SetString(System.IntPtr inStdStringPtr, [MarshalAs(UnmanagedType.LPWStr)] string inString);
    }
}
