/*
 * Builds the Eto options panel for the link, copies values between a DLOptions object and its
 * controls, and hosts that panel in two places: a modal dialog and a page in Rhino's Options
 * window. Both hosts call CreateLayouts first, then fill the controls with InitWith. When the user
 * confirms, they write the result of TryGetOptions back to the shared DLDocSync.mOptions.
 * DLOptions holds the values and their defaults, and stores them in two ways: an
 * ArchivableDictionary covering every field, and plug-in PersistentSettings covering only the
 * fields the panel edits.
 */
using DL4Rhino;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Collections;
using Rhino.FileIO;
using Rhino.PlugIns;
using Rhino.UI;
using System;
using System.IO;
using System.Text;

namespace DL4Rhino
{
    /// <summary>
    /// Owns the controls of one options panel. The control fields are assigned only inside
    /// CreateLayouts, so InitWith and TryGetOptions need CreateLayouts to have run first on the
    /// same instance.
    /// </summary>
    public class DLOptionsLayout
    {
        public DLOptionsLayout(DLDocSync inDocSync)
        {
            mDocSync = inDocSync;
        }

        /// <summary>
        /// Builds six group boxes of equal width, stacks them vertically and returns the root
        /// layout. Each dropdown item uses an enum member name as its Key, so SelectedKey converts
        /// to the enum with ToString in InitWith and back with Enum.TryParse in TryGetOptions.
        /// </summary>
        public Control CreateLayouts()
        {
            Label mergeLabel = new Label { Text = DLStrings.DLRhinoOptionsMerge };
            // Only three of the five EMerge values have an entry here.
            mDropDownMerge = new DropDown()
            {
                Items =
            {
                    new ListItem {Text = DLStrings.DLRhinoOptionsNoMerge, Key = DLOptions.EMerge.kNoMerge.ToString()},
                    new ListItem {Text = DLStrings.DLRhinoOptionsMergeByLayer, Key = DLOptions.EMerge.kMergeByLayer.ToString()},
                    new ListItem {Text = DLStrings.DLRhinoOptionsMergeByMaterial, Key = DLOptions.EMerge.kMergeByMaterial.ToString()},
                }
            };

            TableLayout tableMerge = new TableLayout
            {
                Padding = new Padding(0, 0, 0, 0),
                Spacing = new Size(5, 5),
                Rows =
                {
                    new TableRow(mergeLabel, mDropDownMerge, null),
                }
            };

            DynamicLayout dynLayContent = new DynamicLayout {
                DefaultSpacing = new Size(5, 5),
                Padding = new Padding(10)
            };

            // The trailing null cell takes up the spare width, so the table keeps its natural size
            // and stays at the left.
            dynLayContent.AddSeparateRow(new Control[] { tableMerge, null });
            GroupBox groupBoxContent = new GroupBox
            {
                Text = DLStrings.DLRhinoOptionsContent,
                Content = dynLayContent
            };
            // All six group boxes use the same fixed width so their edges line up in the stacked
            // layout.
            groupBoxContent.Width = 420;

            mCheckTMMaterials = new CheckBox { Text = DLStrings.DLRhinoOptionsSubstituteMaterials };
            DynamicLayout dynLaySubst = new DynamicLayout
            {
                DefaultSpacing = new Size(5, 5),
                Padding = new Padding(10)
            };

            dynLaySubst.AddSeparateRow(new Control[] { mCheckTMMaterials, null });
            GroupBox groupBoxSubstitution = new GroupBox
            {
                Text = DLStrings.DLRhinoOptionsSubstitutions,
                Content = dynLaySubst
            };
            groupBoxSubstitution.Width = 420;

            DynamicLayout dynlayCheckGroupOptions;
            Label meshingLabel = new Label { Text = DLStrings.DLRhinoOptionsMeshing };
            // Labels and keys do not share names: Low, Medium, High and Ultra map to kMinimal,
            // kDensity0, kCoarse and kSmooth.
            mDropDownMeshing = new DropDown()
            {
                Items =
                {
                    new ListItem {Text = DLStrings.DLRhinoOptionsDefault, Key = DLOptions.EMeshingQuality.kDefault.ToString()},
                    new ListItem {Text = DLStrings.DLRhinoOptionsLow, Key = DLOptions.EMeshingQuality.kMinimal.ToString()},
                    new ListItem {Text = DLStrings.DLRhinoOptionsMedium, Key = DLOptions.EMeshingQuality.kDensity0.ToString()},
                    new ListItem {Text = DLStrings.DLRhinoOptionsHigh, Key = DLOptions.EMeshingQuality.kCoarse.ToString()},
                    new ListItem {Text = DLStrings.DLRhinoOptionsUltra, Key = DLOptions.EMeshingQuality.kSmooth.ToString()},
                }
            };

            TableLayout tableMeshing = new TableLayout
            {
                Padding = new Padding(0,0,0,0),
                Spacing = new Size(5, 5),
                Rows =
                {
                    new TableRow(meshingLabel, mDropDownMeshing, null),
                }
            };

            // When checked, TryGetOptions stores EMeshing.kObject; when unchecked, it stores
            // EMeshing.kGlobal.
            mUseCustomMeshing = new CheckBox { Text = DLStrings.DLRhinoOptionsUseObjectCustomMeshing, Checked = true };

            dynlayCheckGroupOptions = new DynamicLayout {
                DefaultSpacing = new Size(5, 5),
                Padding = new Padding(10)
            };
            dynlayCheckGroupOptions.AddSeparateRow(new Control[] { tableMeshing, null });
            dynlayCheckGroupOptions.AddSeparateRow(new Control[] { mUseCustomMeshing, null });
            GroupBox groupBoxMeshing = new GroupBox
            {
                Text = DLStrings.DLRhinoOptionsNurbsConversion,
                Content = dynlayCheckGroupOptions
            };
            groupBoxMeshing.Width = 420;

            mCheckOptimize = new CheckBox { Text = DLStrings.DLRhinoOptionsOptimizeGeometry };

            mCheckExcludeObjectSmaller = new CheckBox { Text = DLStrings.DLRhinoOptionsExcludeObjectSmallerThan, Checked = true };
            // InitWith overwrites this text with the stored size in document units, and the unit
            // label with the document's unit name.
            mTextBoxExcludeObjectSmaller = new TextBox { Text = "50,0" };
            mLabelUnit = new Label { Text = "mm" };
            TableLayout tableOptimize = new TableLayout
            {
                Padding = new Padding(0, 0, 0, 0),
                Spacing = new Size(5, 5),
                Rows =
                {
                    new TableRow(mCheckExcludeObjectSmaller, mTextBoxExcludeObjectSmaller, mLabelUnit, null),
                }
            };
            // Reuses the same variable for a second, separate layout that belongs to the
            // optimization group.
            dynlayCheckGroupOptions = new DynamicLayout
            {
                DefaultSpacing = new Size(5, 5),
                Padding = new Padding(10)
            };
            dynlayCheckGroupOptions.AddSeparateRow(new Control[] { mCheckOptimize, null });
            dynlayCheckGroupOptions.AddSeparateRow(new Control[] { tableOptimize, null });
            GroupBox groupBoxOptimize = new GroupBox
            {
                Text = DLStrings.DLRhinoOptimization,
                Content = dynlayCheckGroupOptions
            };
            groupBoxOptimize.Width = 420;
            // Keeps the size box enabled only while its checkbox is checked. The handler flips
            // Enabled only when the two states differ, so repeated events leave it unchanged.
            mCheckExcludeObjectSmaller.CheckedChanged += (sender, e) =>
            {
                if (mTextBoxExcludeObjectSmaller.Enabled != mCheckExcludeObjectSmaller.Checked)
                    mTextBoxExcludeObjectSmaller.Enabled = !mTextBoxExcludeObjectSmaller.Enabled;
            };

            mCheckComPort = new CheckBox { Text = DLStrings.DLRhinoOptionsComPort, Checked = true };
            mTextBoxComPort = new TextBox { Text = "" };
            TableLayout tableSetupServerPort = new TableLayout
            {
                Padding = new Padding(10),
                Spacing = new Size(5, 5),
                Rows =
                {
                    new TableRow(mCheckComPort, mTextBoxComPort, null),
                }
            };
            GroupBox groupBoxServerPort = new GroupBox
            {
                Text = DLStrings.DLRhinoOptionsConnection,
                Content = tableSetupServerPort
            };
            groupBoxServerPort.Width = 420;

            mButtonSaveAsDefault = new Button { Text = DLStrings.DLRhinoOptionsSaveAsDefault };
            
            // Stores the current control values as the plug-in defaults. Nothing is saved if any
            // dropdown or the size text fails to parse.
            mButtonSaveAsDefault.Click += (sender, e) =>
            {
                if (TryGetOptions(out DLOptions options))
                    options.SaveInSettings(DL4RhinoPlugin.Instance.Settings);
            };
            

            mButtonInitFromFactory = new Button { Text = DLStrings.DLRhinoOptionsResetToFactory };
            // Resets only the controls to the field-initializer defaults of DLOptions. The
            // document options stay unchanged until the host applies them.
            mButtonInitFromFactory.Click += (sender, e) =>
            {
                InitWith(new DLOptions());
            };

            TableLayout tableButtonGroup = new TableLayout
            {
                Padding = new Padding(0, 4, 0, 0),
                Spacing = new Size(40, 5),
                Rows =
                {
                    new TableRow(null, mButtonSaveAsDefault, mButtonInitFromFactory, null),
                }
            };
            GroupBox groupBoxDefault = new GroupBox
            {
                Text = DLStrings.DLRhinoOptionsDefaults,
                Content = tableButtonGroup
            };
            groupBoxDefault.Width = 420;

            // Enables the port text box only while the port checkbox is checked, in the same way
            // as the size box.
            mCheckComPort.CheckedChanged += (sender, e) =>
            {
                if (mTextBoxComPort.Enabled != mCheckComPort.Checked)
                    mTextBoxComPort.Enabled = !mTextBoxComPort.Enabled;
            };

            // put all together
            DynamicLayout dynlayout = new DynamicLayout()
            {
                DefaultSpacing = new Size(5, 5),
                Padding = new Padding(10)
            };
            dynlayout.AddSeparateRow(new Control[] { groupBoxContent, null });
            dynlayout.AddSeparateRow(new Control[] { groupBoxSubstitution, null });
            dynlayout.AddSeparateRow(new Control[] { groupBoxMeshing, null });
            dynlayout.AddSeparateRow(new Control[] { groupBoxOptimize, null });
            dynlayout.AddSeparateRow(new Control[] { groupBoxServerPort, null });
            dynlayout.AddSeparateRow(new Control[] { groupBoxDefault, null });
            // A final empty row takes up the leftover height, so the groups stay packed at the
            // top.
            dynlayout.Add((Control)null);
            return dynlayout;
        }

        /// <summary>
        /// Fills the controls from options. The size is converted from its stored unit to document
        /// units by dividing by DLTools.ScaleFromUnit. For example, if that call returns 0.001, a
        /// stored 0.05 appears as 50.
        /// </summary>
        public void InitWith(DLOptions options)
        {
            mDropDownMerge.SelectedKey = options.mMerge.ToString();

            mCheckTMMaterials.Checked = options.mUseTwinmotionMaterials;

            mCheckExcludeObjectSmaller.Checked = options.mExcludeObjectSmaller;
            double smallerSize = options.mSmallerSize / DLTools.ScaleFromUnit(mDocSync.mDoc.ModelUnitSystem);
            // G4 keeps at most four significant digits, so 12.3456 shows as "12.35". Reading the
            // value back through TryGetOptions can therefore change it slightly.
            mTextBoxExcludeObjectSmaller.Text = $"{smallerSize:G4}";
            mLabelUnit.Text = mDocSync.mDoc.GetUnitSystemName(true, false, true, true);

            mCheckOptimize.Checked = options.mOptimizeGeometry;

            mDropDownMeshing.SelectedKey = options.mMeshingQuality.ToString();
            mUseCustomMeshing.Checked = (options.mMeshing == DLOptions.EMeshing.kObject);

            mCheckComPort.Checked = options.mUsePort;
            mTextBoxComPort.Text = options.mPort;
        }

        /// <summary>
        /// Starts from a copy of the document options, made through a dictionary round-trip. Fields
        /// without a control here, such as back-face settings, BIM data and texture path, therefore
        /// keep their document values. The method returns false at the first value that cannot be
        /// parsed. In that case options is only partly filled and should not be used.
        /// </summary>
        public bool TryGetOptions(out DLOptions options)
        {
            options = new DLOptions();
            options.InitWithDictionary(mDocSync.mOptions.AsArchivableDictionary());
            // A null or unknown SelectedKey makes Enum.TryParse fail, so the whole read fails.
            if (!Enum.TryParse(mDropDownMerge.SelectedKey, out options.mMerge))
                return false;
            options.mUseTwinmotionMaterials = mCheckTMMaterials.Checked.Value;
            options.mExcludeObjectSmaller = mCheckExcludeObjectSmaller.Checked.Value;
            // double.TryParse uses the current culture's number format.
            if (!double.TryParse(mTextBoxExcludeObjectSmaller.Text, out double smallerSize))
                return false;
            // Converts back to the stored unit by multiplying by the same factor that InitWith
            // divides by.
            options.mSmallerSize = smallerSize * DLTools.ScaleFromUnit(mDocSync.mDoc.ModelUnitSystem);
            options.mOptimizeGeometry = mCheckOptimize.Checked.Value;
            if (!Enum.TryParse(mDropDownMeshing.SelectedKey, out options.mMeshingQuality))
                return false;
            options.mMeshing = (mUseCustomMeshing.Checked.Value?DLOptions.EMeshing.kObject:DLOptions.EMeshing.kGlobal);

            options.mUsePort = mCheckComPort.Checked.Value;
            options.mPort = mTextBoxComPort.Text;
            return true;
        }

        /// <summary>
        /// Public so the hosting dialog and page can write the accepted options back to the
        /// document sync object.
        /// </summary>
        public DLDocSync mDocSync;
        DropDown mDropDownMerge;
        CheckBox mCheckTMMaterials;
        CheckBox mCheckExcludeObjectSmaller;
        TextBox mTextBoxExcludeObjectSmaller;
        Label mLabelUnit;
        CheckBox mCheckOptimize;
        DropDown mDropDownMeshing;
        CheckBox mUseCustomMeshing;
        Button mButtonSaveAsDefault;
        Button mButtonInitFromFactory;

        CheckBox mCheckComPort;
        TextBox mTextBoxComPort;

    }

    /// <summary>
    /// Modal dialog that wraps one DLOptionsLayout plus OK and Cancel buttons.
    /// </summary>
    public class DLOptionDialog : Dialog<DialogResult>
    {
        public DLOptionsLayout mOptionLayout;
        public DLOptionDialog(DLDocSync inDocSync)
        {
            Title = DLStrings.DLRhinoOptionDialogTitle;
            mOptionLayout = new DLOptionsLayout(inDocSync);
            Control content = mOptionLayout.CreateLayouts();
            // Must come after CreateLayouts, because that call creates the controls InitWith
            // fills.
            mOptionLayout.InitWith(inDocSync.mOptions);

            DefaultButton = new Button { Text = DLStrings.DLRhinoOk };
            DefaultButton.Click += (sender, e) =>
            {
                // The dialog closes only when every control parses. Otherwise it stays open and
                // the document options are left as they were.
                if (mOptionLayout.TryGetOptions(out DLOptions options))
                {
                    mOptionLayout.mDocSync.mOptions = options;
                    Close(DialogResult.Ok);
                }
            };

            AbortButton = new Button { Text = DLStrings.DLRhinoCancel };
            // Cancel closes without touching mDocSync.mOptions, so edits made in the dialog are
            // discarded.
            AbortButton.Click += (sender, e) => Close(DialogResult.Cancel);

            var buttons = new TableLayout
            {
                Padding = new Padding(5, 10, 5, 5),
                Spacing = new Size(40, 5),
                Rows = { new TableRow(null, AbortButton, DefaultButton, null) }
            };

            Content = new TableLayout
            {
                Padding = new Padding(5),
                Spacing = new Size(5, 5),
                Rows =
                {
                    new TableRow( content ),
                    new TableRow(buttons)
                }
            };
        }

        /// <summary>
        /// Applies the options and closes with Ok only if TryGetOptions succeeds, in the same way
        /// as the OK button's click handler.
        /// </summary>
        void OnOk(object sender, EventArgs e)
        {
            if (mOptionLayout.TryGetOptions(out DLOptions options))
            {
                mOptionLayout.mDocSync.mOptions = options;
                Close(DialogResult.Ok);
            }
        }

        /// <summary>
        /// Closes with Cancel and leaves the document options unchanged.
        /// </summary>
        void OnCancel(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }
    }


    /// <summary>
    /// Rhino Options page. The panel control is created lazily on the first PageControl access.
    /// Until then, activation and apply report success without doing anything.
    /// </summary>
    class DLOptionsPage : OptionsDialogPage
    {
        public DLOptionsPage(DLDocSync inDocSync) : base("Twinmotion Direct Link")
        {
            mDocSync = inDocSync;
        }

        public override bool OnActivate(bool active)
        {
            return mPageControl == null || mPageControl.OnActivate(active);
        }

        public override bool OnApply()
        {
            return mPageControl == null || mPageControl.OnApply();
        }

        public override void OnCancel()
        {
            if (mPageControl != null)
                mPageControl.OnCancel();
        }


        public override System.Drawing.Image PageImage
        {
            get
            {
                string path = Path.Combine(DL4RhinoPlugin.sResourcePath, "TmLogo.png");
                // Loads the logo once and caches it. The file is read fully into memory, so the
                // Image does not keep the file open. The MemoryStream is not disposed because the
                // Image draws from it.
                return mPageImage ?? (mPageImage = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(path))));
            }
        }

        public override object PageControl
        {
            get
            {
                if (mPageControl == null)
                    mPageControl = new DLOptionsPageControl(mDocSync);
                return mPageControl;
            }
        }

        DLOptionsPageControl mPageControl;
        DLDocSync mDocSync;
        System.Drawing.Image mPageImage;
    }

    /// <summary>
    /// Panel shown inside the Options page. It refills its controls from the document options on
    /// each activation and writes them back on apply.
    /// </summary>
    class DLOptionsPageControl : Panel
    {
        public DLOptionsPageControl(DLDocSync inDocSync)
        {
            mOptionLayout = new DLOptionsLayout(inDocSync);
            Content = mOptionLayout.CreateLayouts();
        }

        public bool OnActivate(bool active)
        {
            // Refilling on every activation discards edits that were left unapplied the last time
            // the page was shown.
            if (active)
                mOptionLayout.InitWith(mOptionLayout.mDocSync.mOptions);
            return true;
        }

        public bool OnApply()
        {
            // Returns false when a value cannot be parsed, and the document options stay as they
            // were.
            if(mOptionLayout.TryGetOptions(out DLOptions options))
            {
                mOptionLayout.mDocSync.mOptions = options;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Nothing to undo here, because the document options change only in OnApply.
        /// </summary>
        public void OnCancel()
        {
        }

        DLOptionsLayout mOptionLayout;
    }


    /// <summary>
    /// Settings for the link. The field initializers are the factory defaults that the reset button
    /// loads.
    /// </summary>
    public class DLOptions
    {
        /// <summary>
        /// Passed as the version number of the ArchivableDictionary built in
        /// AsArchivableDictionary.
        /// </summary>
        public int mVersion = 1;

        public enum EMerge
        {
            kNoMerge = 0,
            kMergeByType = 1,
            kMergeByLayer = 2,
            kMergeByMaterial = 3,
            kMergeByLayerAndMaterial = 4,
        }
        public EMerge mMerge = EMerge.kMergeByMaterial;

        public bool mSendBIMData = false;
        public bool mUseTwinmotionMaterials = true;
        public bool mUseTwinmotionObjects = false;
        public bool mExcludeObjectSmaller = true;
        /// <summary>
        /// Kept in the unit of DLTools.ScaleFromUnit; the layout converts it to and from document
        /// units for display.
        /// </summary>
        public double mSmallerSize = 0.05;
        public bool mOptimizeGeometry = true;

        public bool mFixTextureUV = false;

        /// <summary>
        /// Stored under the key "URL", and mUsePort under "UseURL", in both the dictionary and the
        /// settings.
        /// </summary>
        public string mPort = "";
        public bool mUsePort = false;
        
        public enum EBackFace
        {
            kBackFaceOff = 0,
            kBackFaceUseFrontFace = 1,
            kBackFaceUseBackFaceMaterial = 2,
        }

        public EBackFace mBackFace = EBackFace.kBackFaceUseFrontFace;        
        public bool mForceBackFace = false;
        /// <summary>
        /// Saved as an ARGB integer and rebuilt with Color.FromArgb when read back.
        /// </summary>
        public System.Drawing.Color mBackFaceColor = System.Drawing.Color.Cyan;

        public enum EMeshing
        {
            kObject = 0,
            kGlobal = 1,
        };
        public EMeshing mMeshing = EMeshing.kObject;

        public enum EMeshingQuality
        {
            kDefault = 0,
            kMinimal = 1,
            kDensity0 = 2,
            kCoarse = 3, // => "high"
            kSmooth = 4,
        };

        public EMeshingQuality mMeshingQuality = EMeshingQuality.kCoarse;

        public bool mAutoSyncCamera = false;

        public string mTexturePath = "";

        /// <summary>
        /// Writes every field under a fixed key. The non-short-circuit &amp; makes every Set run
        /// even after one has returned false. A single debug message reports that at least one Set
        /// failed.
        /// </summary>
        public ArchivableDictionary AsArchivableDictionary()
        {
            var dic = new ArchivableDictionary(mVersion, "DLOptions");

            if (!(dic.SetEnumValue("Merge", mMerge)
                & dic.Set("SendBIMData", mSendBIMData)
                & dic.Set("UseTwinmotionMaterials", mUseTwinmotionMaterials)
                & dic.Set("UseTwinmotionObjects", mUseTwinmotionObjects)
                & dic.Set("ExcludeObjectSmaller", mExcludeObjectSmaller)
                & dic.Set("SmallerSize", mSmallerSize)
                & dic.Set("OptimizeGeometry", mOptimizeGeometry)
                & dic.Set("FixUV", mFixTextureUV)
                & dic.Set("UseURL", mUsePort)
                & dic.Set("URL", mPort)
                & dic.SetEnumValue("BackFace", mBackFace)
                & dic.Set("ForceBackFace", mForceBackFace)
                & dic.Set("BackFaceColor", mBackFaceColor.ToArgb())
                & dic.SetEnumValue("Meshing", mMeshing)
                & dic.SetEnumValue("MeshingQuality", mMeshingQuality)
                & dic.Set("AutoSyncCamera", mAutoSyncCamera)
                & dic.Set("TexturePath", mTexturePath)
                ))
            {
                DBTools.DebugF($"DL4Rhino.DLOptions.AsArchivableDictionary - One call to set returnd false");
            }
            
            return dic;
        }
        /// <summary>
        /// Reads the fields in the same order they were written. The back-face, meshing, camera and
        /// texture keys fall back to their defaults when missing. Any exception is caught and
        /// logged, so fields read before the failure take the new values and the rest keep their
        /// previous ones.
        /// </summary>
        public void InitWithDictionary(ArchivableDictionary dic)
        {
            try
            {
                mMerge = dic.GetEnumValue<EMerge>("Merge");
                mSendBIMData = dic.GetBool("SendBIMData");
                mUseTwinmotionMaterials = dic.GetBool("UseTwinmotionMaterials");
                mUseTwinmotionObjects = dic.GetBool("UseTwinmotionObjects");
                mExcludeObjectSmaller = dic.GetBool("ExcludeObjectSmaller");
                mSmallerSize = dic.GetDouble("SmallerSize");
                mOptimizeGeometry = dic.GetBool("OptimizeGeometry");
                mFixTextureUV = dic.GetBool("FixUV");
                mUsePort = dic.GetBool("UseURL");
                // On failure this only logs; mPort still receives whatever TryGetString sets as
                // its out value.
                if (!dic.TryGetString("URL", out mPort))
                {
                    DBTools.DebugF($"DL4Rhino.DLOptions.InitWithDictionary - URL cannot be read");
                }

                if (!dic.TryGetEnumValue("BackFace", out mBackFace))
                    mBackFace = EBackFace.kBackFaceUseFrontFace;

                mForceBackFace = dic.GetBool("ForceBackFace", false);

                // Uses the ARGB integer of Cyan as the default when the key is missing, which
                // matches the field initializer.
                mBackFaceColor = System.Drawing.Color.FromArgb(dic.GetInteger("BackFaceColor", System.Drawing.Color.Cyan.ToArgb()));

                if (!dic.TryGetEnumValue("Meshing", out mMeshing))
                    mMeshing = EMeshing.kObject;

                if (!dic.TryGetEnumValue("MeshingQuality", out mMeshingQuality))
                    mMeshingQuality = EMeshingQuality.kCoarse;

                mAutoSyncCamera = dic.GetBool("AutoSyncCamera", false);
                mTexturePath = dic.GetString("TexturePath", "");

            }
            catch (Exception e)
            {
                DBTools.DebugF("DL4Rhino.DLOptions.InitWithDictionary - An exception occurs {0}", e.ToString());
            } 
        }

        /// <summary>
        /// Saves only the nine fields the options panel edits. Back-face, BIM data, UV fix, camera
        /// and texture path are not stored in the plug-in settings.
        /// </summary>
        public void SaveInSettings(PersistentSettings outSetting)
        {          
            outSetting.SetEnumValue<EMerge>("Merge", mMerge);
            outSetting.SetBool("UseTwinmotionMaterials",mUseTwinmotionMaterials);
            outSetting.SetBool("ExcludeObjectSmaller", mExcludeObjectSmaller);
            outSetting.SetDouble("SmallerSize", mSmallerSize);
            outSetting.SetBool("OptimizeGeometry", mOptimizeGeometry);
            outSetting.SetBool("UseURL", mUsePort);
            outSetting.SetString("URL", mPort);
            outSetting.SetEnumValue("Meshing", mMeshing);
            outSetting.SetEnumValue("MeshingQuality", mMeshingQuality);
        }

        /// <summary>
        /// Reads the plug-in defaults, using a fallback for each missing key. Merge falls back to
        /// kNoMerge and UseTwinmotionMaterials to false, while the field initializers are
        /// kMergeByMaterial and true. The other fallbacks match the initializers.
        /// </summary>
        public void InitWithSetting(PersistentSettings inSetting)
        {
            if (!inSetting.TryGetEnumValue<EMerge>("Merge", out mMerge))
                mMerge = EMerge.kNoMerge;
            mUseTwinmotionMaterials = inSetting.GetBool("UseTwinmotionMaterials",false);
            mExcludeObjectSmaller = inSetting.GetBool("ExcludeObjectSmaller", true);
            mSmallerSize = inSetting.GetDouble("SmallerSize", 0.05);
            mOptimizeGeometry = inSetting.GetBool("OptimizeGeometry", true);
            mUsePort = inSetting.GetBool("UseURL", false);
            mPort = inSetting.GetString("URL", "");
            if (!inSetting.TryGetEnumValue<EMeshing>("Meshing", out mMeshing))
                mMeshing = EMeshing.kObject;
            if (!inSetting.TryGetEnumValue<EMeshingQuality>("MeshingQuality", out mMeshingQuality))
                mMeshingQuality = EMeshingQuality.kCoarse;
        }
    }


}
