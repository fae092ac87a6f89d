using System.Collections.Generic;
using Rhino.DocObjects;

namespace DL4Rhino
{
  public class DLMaterialDB {
    public static int MATERIAL_UNDEFINED = -1;
    private DLDocSync mDoc;
    private Rhino.DocObjects.Material mBackFacesMaterial;
    private Dictionary<MTMaterial, int> mMapMTMaterial2MTMatId = new Dictionary<MTMaterial, int>();
    private int currentMTMatId = 1;

    public DLMaterialDB(DLDocSync inDoc)
    {
      mDoc = inDoc;
    }

    public int GetMTMaterialId(Rhino.DocObjects.Material inMaterial, out MTMaterial.EMappingMode outMappingMode)
    {
      MTMaterial mtMaterial = new MTMaterial(inMaterial);
      int outMTMatId;
      if (!mMapMTMaterial2MTMatId.TryGetValue(mtMaterial, out outMTMatId))
      {
        outMTMatId = currentMTMatId++;
        if (mDoc != null)
          mtMaterial.CreateMTMaterial(mDoc, outMTMatId);
        mMapMTMaterial2MTMatId.Add(mtMaterial, outMTMatId);
      }
      outMappingMode = mtMaterial.mTextureProjectionMode;
      return outMTMatId;
    }

    public void CreateMTMaterials(DLDocSync inDoc) {
    }

    public int GetBackFaceMaterialId()
    {
      if (mBackFacesMaterial == null || mBackFacesMaterial.DiffuseColor != mDoc.mOptions.mBackFaceColor)
      {
        mBackFacesMaterial = new Rhino.DocObjects.Material();
        mBackFacesMaterial.Name = "BackFaces";
        mBackFacesMaterial.DiffuseColor = mDoc.mOptions.mBackFaceColor;
        mBackFacesMaterial.AmbientColor = System.Drawing.Color.White;
        mBackFacesMaterial.SpecularColor = System.Drawing.Color.White;
        mBackFacesMaterial.Transparency = 0.0;
      }
      MTMaterial.EMappingMode outMappingMode;
      return GetMTMaterialId(mBackFacesMaterial, out outMappingMode);
    }

    public void Verbose()
    {
      foreach (KeyValuePair<MTMaterial, int> mtMaterial2MTMatId in mMapMTMaterial2MTMatId)
        mtMaterial2MTMatId.Key.Verbose(mtMaterial2MTMatId.Value);
    }
  }
}
