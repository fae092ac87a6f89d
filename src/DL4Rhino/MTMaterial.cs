/*
 * Wraps a Rhino material as a value-comparable key and creates its native counterpart. Equality
 * and hashing both use colors, six-decimal-rounded scalars, the name, and the bitmap, bump and
 * transparency textures, so a dictionary can merge identical materials. CreateMTMaterial builds
 * the native material from a deterministic GUID, then sets its values, textures and an optional
 * substitution in that order. The projection mode of the diffuse texture is captured at
 * construction for callers that need it.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;

namespace DL4Rhino
{
  public class MTMaterial
  {
    /// <summary>
    /// kUnknow covers view-dependent projections (View, Emap, Screen) that have no fixed UV or
    /// world mapping.
    /// </summary>
    public enum EMappingMode
    {
      kUnknow,
      kUV,
      kWCS,
      kWCSBox
    }

    /// <summary>
    /// Stays kUV when there is no render material or diffuse texture, or when the projection mode
    /// is not one handled by the switch.
    /// </summary>
    public EMappingMode mTextureProjectionMode = EMappingMode.kUV;
    /// <summary>
    /// Scalars are scaled by this factor and rounded, so values equal to six decimals compare
    /// equal. For example, 0.1234567 becomes Floor(123456.7 + 0.5) = 123457.
    /// </summary>
    private static double kTolerance = 1000000.0;
    private ulong mTimeStamp;

    public Rhino.DocObjects.Material mMaterial { get; private set; }

    public MTMaterial(Rhino.DocObjects.Material inMaterial)
    {
      if (inMaterial == null)
        throw new NullReferenceException("material is null in DL4Rhino.MTMaterial.MTMaterial");

      mMaterial = inMaterial;
      Rhino.Render.RenderMaterial renderMaterial = mMaterial.RenderMaterial;
      if (renderMaterial != null)
      {
        RenderTexture textureFromUsage = renderMaterial.GetTextureFromUsage(RenderMaterial.StandardChildSlots.Diffuse);
        if (textureFromUsage != null)
        {
          switch (textureFromUsage.GetProjectionMode())
          {
            case Rhino.Render.TextureProjectionMode.View:
            case Rhino.Render.TextureProjectionMode.Emap:
            case Rhino.Render.TextureProjectionMode.Screen:
              mTextureProjectionMode = EMappingMode.kUnknow;
              break;
            case Rhino.Render.TextureProjectionMode.MappingChannel:
              mTextureProjectionMode = EMappingMode.kUV;
              break;
            case Rhino.Render.TextureProjectionMode.Wcs:
              mTextureProjectionMode = EMappingMode.kWCS;
              break;
            case Rhino.Render.TextureProjectionMode.WcsBox:
              mTextureProjectionMode = EMappingMode.kWCSBox;
              break;
          }
          DBTools.TraceF("MTMaterial - \"{0}\" mode={1}", textureFromUsage.Name, mTextureProjectionMode);
        }
      }
      // This timestamp, taken at wrapping time, is passed to the native material on creation.
      mTimeStamp = DLTools.GetCurrentTimeStamp();
    }

    /// <summary>
    /// Two null textures count as equal, while a null texture and a non-null one do not.
    /// </summary>
    private static bool CompareTextures(Rhino.DocObjects.Texture t1, Rhino.DocObjects.Texture t2)
    {
      if (t1 == null)
        return t2 == null;
      return t2 != null && t1.FileName == t2.FileName && t1.WrapU == t2.WrapU && t1.WrapV == t2.WrapV && t1.WrapW == t2.WrapW && t1.UvwTransform == t2.UvwTransform;
    }

    public override bool Equals(object inOther)
    {
      MTMaterial mtMaterial = (MTMaterial) inOther;
      if (mMaterial == null)
        return mtMaterial.mMaterial == null;
      if (mtMaterial.mMaterial == null)
        return false;
      // Uses the same rounded values as GetHashCode, so materials that compare equal also hash
      // equal.
      bool equal = mMaterial.DiffuseColor == mtMaterial.mMaterial.DiffuseColor && mMaterial.AmbientColor == mtMaterial.mMaterial.AmbientColor && mMaterial.SpecularColor == mtMaterial.mMaterial.SpecularColor && Math.Abs(Math.Floor(mMaterial.Reflectivity * kTolerance + 0.5) - Math.Floor(mtMaterial.mMaterial.Reflectivity * kTolerance + 0.5)) < float.Epsilon && Math.Abs(Math.Floor(mMaterial.IndexOfRefraction * kTolerance + 0.5) - Math.Floor(mtMaterial.mMaterial.IndexOfRefraction * kTolerance + 0.5)) < float.Epsilon && Math.Abs(Math.Floor(mMaterial.Transparency * kTolerance + 0.5) - Math.Floor(mtMaterial.mMaterial.Transparency * kTolerance + 0.5)) < float.Epsilon && mMaterial.Name == mtMaterial.mMaterial.Name;
      if (equal)
      {
        // The texture slots are checked in sequence, and the remaining ones are skipped once one
        // differs.
        equal = CompareTextures(mMaterial.GetBitmapTexture(), mtMaterial.mMaterial.GetBitmapTexture());
        if (equal)
        {
          equal = CompareTextures(mMaterial.GetBumpTexture(), mtMaterial.mMaterial.GetBumpTexture());
          if (equal)
            equal = CompareTextures(mMaterial.GetTransparencyTexture(), mtMaterial.mMaterial.GetTransparencyTexture());
        }
      }
      return equal;
    }

    private static int GetTextureHashCode(Rhino.DocObjects.Texture t)
    {
      int hash = 0;
      if (t != null)
      {
        if (t.FileName != null)
          hash += t.FileName.GetHashCode();
        hash += t.WrapU.GetHashCode() + t.WrapV.GetHashCode() + t.WrapW.GetHashCode();
        hash += t.UvwTransform.GetHashCode();
      }
      return hash;
    }

    /// <summary>
    /// Adds the parts rather than mixing them, so swapped values can collide. Equals still
    /// separates those cases.
    /// </summary>
    public override int GetHashCode()
    {
      int hash = 0;
      if (mMaterial != null)
      {
        hash = hash + mMaterial.DiffuseColor.GetHashCode() + mMaterial.AmbientColor.GetHashCode() + mMaterial.SpecularColor.GetHashCode() + Math.Floor(mMaterial.Reflectivity * kTolerance + 0.5).GetHashCode() + Math.Floor(mMaterial.IndexOfRefraction * kTolerance + 0.5).GetHashCode() + Math.Floor(mMaterial.Transparency * kTolerance + 0.5).GetHashCode();
        if (mMaterial.Name != null)
          hash += mMaterial.Name.GetHashCode();
        hash += GetTextureHashCode(mMaterial.GetBitmapTexture()) + GetTextureHashCode(mMaterial.GetBumpTexture()) + GetTextureHashCode(mMaterial.GetTransparencyTexture());
      }
      return hash;
    }

    public static string StringForTexture(Rhino.DocObjects.Texture t)
    {
      string str = "";
      if (t != null)
      {
        if (t.FileName != null)
          str += t.FileName;
        str += t.TextureType.ToString() + t.WrapU.ToString() + t.WrapV.ToString() + t.WrapW.ToString();
        str += t.UvwTransform.ToString();
      }
      return str;
    }

    /// <summary>
    /// Concatenates the material's properties as text and hashes it with MD5, so the same property
    /// values give the same GUID on every run. Unlike Equals, the texture strings also include the
    /// texture type.
    /// </summary>
    public Guid GuidFromHashCode()
    {
      string str = mMaterial.DiffuseColor.ToArgb().ToString() + mMaterial.AmbientColor.ToArgb().ToString() + mMaterial.SpecularColor.ToArgb().ToString() + Math.Floor(mMaterial.Reflectivity * kTolerance + 0.5).ToString() + Math.Floor(mMaterial.IndexOfRefraction * kTolerance + 0.5).ToString() + Math.Floor(mMaterial.Transparency * kTolerance + 0.5).ToString();
      if (mMaterial.Name != null)
        str += mMaterial.Name;
      str += StringForTexture(mMaterial.GetBitmapTexture()) + StringForTexture(mMaterial.GetBumpTexture()) + StringForTexture(mMaterial.GetTransparencyTexture());
      return DLTools.GuidFromStringMD5(str);
    }

    private void AddTexture(DLDocSync inDocSync, HandleRef mtMaterial, Rhino.DocObjects.Texture t)
    {
      if (t == null || !t.Enabled)
        return;
      // Falls back to the stored file name when the document cannot locate the file.
      string fileName = inDocSync.mDoc.FindFile(t.FileName);
      if (fileName == null)
        fileName = t.FileName;
      // The texture path is prepended by plain concatenation, so it must already end with any
      // needed separator.
      if (inDocSync.mOptions.mUsePort && !string.IsNullOrWhiteSpace(inDocSync.mOptions.mTexturePath))
        fileName = inDocSync.mOptions.mTexturePath + fileName;
      // The alpha-transparency flag comes from the material, not the texture, so all three texture
      // slots pass the same value.
      bool transparency = mMaterial.AlphaTransparency;
      DLNativeBridge.DLRhinoNative_Material_SetTextures(mtMaterial, fileName, (int) t.TextureType, t.WrapU == TextureUvwWrapping.Clamp, t.WrapV == TextureUvwWrapping.Clamp, t.WrapW == TextureUvwWrapping.Clamp, transparency, t.UvwTransform.ToFloatArray(true));
    }

    /// <summary>
    /// Requires a doc sync with a live synchronizer. Without a name, the material becomes, for
    /// example, "Material #3" for id 3.
    /// </summary>
    public void CreateMTMaterial(DLDocSync inDocSync, int inMTMatId)
    {
      string name = mMaterial.Name;
      if (name == null)
        name = "Material #" + inMTMatId.ToString();
      Guid guid = GuidFromHashCode();
      HandleRef mtMaterial = new HandleRef(this, DLNativeBridge.DLRhinoNative_Material_New(inDocSync.mSynchronizer, name, inMTMatId, guid.ToString(), mTimeStamp));
      // A zero handle means native creation failed, and nothing further is set.
      if (mtMaterial.Handle == IntPtr.Zero)
        throw new ArgumentException("DL4Rhino.MTMaterial.CreateMTMaterial - MT material is null");
      
      double transparency = mMaterial.Transparency;
      int argb = mMaterial.DiffuseColor.ToArgb();
      // Replaces a black diffuse color when the material is mostly transparent. For example,
      // transparency 0.8 with a black diffuse sends the transparent color instead, with
      // transparency capped at 0.5.
      if (transparency > 0.5 && argb == -16777216 /*black*/)
      {
        argb = mMaterial.TransparentColor.ToArgb();
        transparency = 0.5;
      }

      DLNativeBridge.DLRhinoNative_Material_SetValues(mtMaterial, argb, mMaterial.AmbientColor.ToArgb(), mMaterial.SpecularColor.ToArgb(), mMaterial.Reflectivity, mMaterial.IndexOfRefraction, transparency);
      
      // Textures are added only after the base values are set. Null or disabled slots are skipped
      // inside AddTexture.
      AddTexture(inDocSync, mtMaterial, mMaterial.GetBitmapTexture());
      AddTexture(inDocSync, mtMaterial, mMaterial.GetBumpTexture());
      AddTexture(inDocSync, mtMaterial, mMaterial.GetTransparencyTexture());
      
      // A substitution is applied last, and only when the option is on and one is found for this
      // material.
      if (inDocSync.mOptions.mUseTwinmotionMaterials)
      {
        DLSubstitution substitution = DLSubstitution.GetSubstitution(mMaterial);
        if (substitution != null)
          DLNativeBridge.DLRhinoNative_Material_SetSubstitution(mtMaterial, substitution.mTMGuid.ToString(), substitution.mModulate, substitution.mModulateColor.ToArgb());
      }
    }

    /// <summary>
    /// Logs the material's identity, colors, each texture with its type, channel and wrapping, and
    /// any user strings, under the given id.
    /// </summary>
    public void Verbose(int inMTMatId)
    {
      DBTools.TraceF("Associate material \"{0}\" {1} {{{2}}}, {3}", mMaterial.Name, mMaterial.MaterialIndex, mMaterial.Id, inMTMatId);
      DBTools.TraceF("\tColor Diffuse={0}, Ambiant={1}, Specular={2}, Transparency={3}", mMaterial.DiffuseColor.ToString(), mMaterial.AmbientColor.ToString(), mMaterial.SpecularColor.ToString(), mMaterial.Transparency);
      Rhino.DocObjects.Texture[] textures = mMaterial.GetTextures();
      if (textures != null && textures.GetLength(0) > 0)
      {
        DBTools.TraceF("\tHas {0} textures", textures.GetLength(0));
        for (int index = 0; index < textures.GetLength(0); ++index)
        {
          Rhino.DocObjects.Texture texture = textures[index];
          string fullPath = texture.FileReference.FullPath;
          DBTools.TraceF("\t\t{0}, Type={1}, Channel={2}", fullPath, texture.TextureType, texture.MappingChannelId);
          // A transform is logged only when it is applied and is not the identity.
          if (texture.ApplyUvwTransform && !DLTools.IsIdentity(texture.UvwTransform))
            DBTools.TraceF("\t\tTransform {0}", texture.UvwTransform);
          DBTools.TraceF("\t\tWrap U={0}, V={1}, W={2}", texture.WrapU, texture.WrapV, texture.WrapW);
        }
      }
      NameValueCollection userStrings = mMaterial.GetUserStrings();
      // Materials without user-string keys end the log output here.
      if (userStrings == null || !userStrings.HasKeys())
        return;
      DBTools.TraceF("\t\tUser strings {0}", userStrings);
    }
  }
}
