/*
 * Assigns integer ids to materials, deduplicating them by MTMaterial value equality. A native
 * material is created only the first time an id is assigned. A synthetic back-face material shares
 * this id space.
 */
using System.Collections.Generic;
using Rhino.DocObjects;

namespace DL4Rhino
{
  public class DLMaterialDB {
    /// <summary>
    /// Ids handed out start at 1, so this value never collides with a real id.
    /// </summary>
    public static int MATERIAL_UNDEFINED = -1;
    private DLDocSync mDocSync;
    private Rhino.DocObjects.Material mBackFacesMaterial;
    private Dictionary<MTMaterial, int> mMapMTMaterial2MTMatId = new Dictionary<MTMaterial, int>();
    private int mCurrentMTMatId = 1;

    public DLMaterialDB(DLDocSync inDocSync)
    {
      mDocSync = inDocSync;
    }

    /// <summary>
    /// Equal materials map to one id. For example, materials A, B, and a copy of A get ids 1, 2, 1.
    /// Without a doc sync, only the id is assigned and no native material is created.
    /// </summary>
    public int GetMTMaterialId(Rhino.DocObjects.Material inMaterial, out MTMaterial.EMappingMode outMappingMode)
    {
      MTMaterial mtMaterial = new MTMaterial(inMaterial);
      int mtMatId;
      if (!mMapMTMaterial2MTMatId.TryGetValue(mtMaterial, out mtMatId))
      {
        mtMatId = mCurrentMTMatId++;
        if (mDocSync != null)
          mtMaterial.CreateMTMaterial(mDocSync, mtMatId);
        mMapMTMaterial2MTMatId.Add(mtMaterial, mtMatId);
      }
      // The mode comes from the wrapper built for this lookup, which is derived from the same
      // input material.
      outMappingMode = mtMaterial.mTextureProjectionMode;
      return mtMatId;
    }

    public void CreateMTMaterials(DLDocSync inDocSync) {
    }

    /// <summary>
    /// Requires a doc sync, since it reads the back-face color from its options. The material is
    /// rebuilt only when that color changes. A new color yields a new id, while a reverted color
    /// finds its earlier id again through value equality.
    /// </summary>
    public int GetBackFaceMaterialId()
    {
      if (mBackFacesMaterial == null || mBackFacesMaterial.DiffuseColor != mDocSync.mOptions.mBackFaceColor)
      {
        mBackFacesMaterial = new Rhino.DocObjects.Material();
        mBackFacesMaterial.Name = "BackFaces";
        mBackFacesMaterial.DiffuseColor = mDocSync.mOptions.mBackFaceColor;
        mBackFacesMaterial.AmbientColor = System.Drawing.Color.White;
        mBackFacesMaterial.SpecularColor = System.Drawing.Color.White;
        mBackFacesMaterial.Transparency = 0.0;
      }
      MTMaterial.EMappingMode mappingMode;
      return GetMTMaterialId(mBackFacesMaterial, out mappingMode);
    }

    public void Verbose()
    {
      foreach (KeyValuePair<MTMaterial, int> mtMaterial2MTMatId in mMapMTMaterial2MTMatId)
        mtMaterial2MTMatId.Key.Verbose(mtMaterial2MTMatId.Value);
    }
  }
}
