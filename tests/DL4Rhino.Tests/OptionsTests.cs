/*
 * Drives the plug-in's options dialog and the document properties page through Host.Run, finding
 * controls by their DLStrings labels or contents. It then checks the DLOptions held by each
 * document's DLDocSync. The tests cover applying with OK, a size that is not a number, Cancel,
 * saving defaults to the plug-in settings and resetting to factory values. They also check that
 * the sync guid and options survive saving and reopening a .3dm file.
 */
using System;
using System.IO;
using System.Linq;
using DL4Rhino;
using Rhino;
using Rhino.Commands;
using Xunit;
using WF = System.Windows.Forms;

namespace DL4Rhino.Tests
{
  public class OptionsTests
  {
    /// <summary>Answers the options dialog: the entries, then the button with that DLStrings label.</summary>
    static Func<WF.Form, bool> OptionDialog(Action<WF.Form> enter, string button)
    {
      // Returning false for other windows leaves them to Host.Run's message-box handling;
      // returning true marks the dialog as seen so it is not answered again on the next poll.
      return form =>
      {
        if (form.Text != Host.String("DLRhinoOptionDialogTitle"))
          return false;
        enter(form);
        Host.Find<WF.Button>(form, b => b.Text == Host.String(button)).PerformClick();
        return true;
      };
    }

    /// <summary>
    /// The merge drop-down is told apart by its kMergeByLayer item. The size box is found by its
    /// current text 50, so Size only finds it before that text is edited.
    /// </summary>
    static DropDown Merge(WF.Form form) { return Host.Find<DropDown>(form, d => d.Items.OfType<ListItem>().Any(i => i.Key == "kMergeByLayer")); }
    static WF.CheckBox Check(WF.Form form, string label) { return Host.Find<WF.CheckBox>(form, c => c.Text == Host.String(label)); }
    static WF.TextBox Size(WF.Form form) { return Host.Find<WF.TextBox>(form, t => t.Text == "50"); }

    [Fact]
    public void OkInTheDialogSetsTheDocumentsOptions()
    {
      DLDocSync sync = DLDocSync.GetDocSync(Host.NewDocument());
      // None of these three options is touched in the dialog below; setting them first checks that
      // OK keeps them as they were.
      sync.mOptions.mTexturePath = "Textures";
      sync.mOptions.mAutoSyncCamera = true;
      sync.mOptions.mBackFace = DLOptions.EBackFace.kBackFaceOff;
      bool disabledWhenUnchecked = false, unit = false;
      Result result = Host.Run("DL4RhinoSettings", OptionDialog(form =>
      {
        Merge(form).SelectedKey = "kMergeByLayer";
        Check(form, "DLRhinoOptionsSubstituteMaterials").Checked = true;
        WF.TextBox size = Size(form);
        // Looks for a mm label among the controls under the size box's parent.
        unit = Host.All(size.Parent).OfType<WF.Label>().Any(l => l.Text == "mm");
        // Unchecking and then rechecking the exclude box shows that the size box's Enabled state
        // follows the check.
        Check(form, "DLRhinoOptionsExcludeObjectSmallerThan").Checked = false;
        disabledWhenUnchecked = !size.Enabled;
        Check(form, "DLRhinoOptionsExcludeObjectSmallerThan").Checked = true;
        size.Text = "120";
      }, "DLRhinoOk"));
      Assert.Equal(Result.Success, result);
      Assert.True(unit);
      Assert.True(disabledWhenUnchecked);
      Assert.Equal(DLOptions.EMerge.kMergeByLayer, sync.mOptions.mMerge);
      Assert.True(sync.mOptions.mUseTwinmotionMaterials);
      // The 120 typed into the box is stored as 0.12, a thousandth of it, compared to six decimal
      // places.
      Assert.Equal(0.12, sync.mOptions.mSmallerSize, 6);
      Assert.Equal("Textures", sync.mOptions.mTexturePath);
      Assert.True(sync.mOptions.mAutoSyncCamera);
      Assert.Equal(DLOptions.EBackFace.kBackFaceOff, sync.mOptions.mBackFace);
    }

    [Fact]
    public void ASizeThatIsNotANumberKeepsTheDialogOpenAndCancelLeavesTheOptions()
    {
      DLDocSync sync = DLDocSync.GetDocSync(Host.NewDocument());
      // Keeping the same reference lets Assert.Same prove the options object was never replaced.
      DLOptions before = sync.mOptions;
      int shown = 0;
      Host.Run("DL4RhinoSettings", form =>
      {
        if (form.Text != Host.String("DLRhinoOptionDialogTitle"))
          return false;
        // On the first sighting an invalid size is entered and OK pressed, but false is returned,
        // so the form stays unseen. If it is still open, the next poll offers it again, where
        // Cancel closes it.
        if (shown++ > 0)
        {
          Host.Find<WF.Button>(form, b => b.Text == Host.String("DLRhinoCancel")).PerformClick();
          return true;
        }
        Merge(form).SelectedKey = "kMergeByLayer";
        Size(form).Text = "abc";
        Host.Find<WF.Button>(form, b => b.Text == Host.String("DLRhinoOk")).PerformClick();
        return false;
      });
      // A count of 2 shows the dialog was still open after OK with the invalid size.
      Assert.Equal(2, shown);
      Assert.Same(before, sync.mOptions);
      Host.Run("DL4RhinoSettings", OptionDialog(form => Merge(form).SelectedKey = "kMergeByLayer", "DLRhinoCancel"));
      Assert.Same(before, sync.mOptions);
    }

    [Fact]
    public void SaveAsDefaultGivesANewDocumentTheOptionsAndResetShowsTheFactoryOnes()
    {
      DLDocSync sync = DLDocSync.GetDocSync(Host.NewDocument());
      // Snapshot of the saved plug-in settings, written back in the finally block so that Save as
      // default does not carry over to later tests.
      DLOptions settings = new DLOptions();
      settings.InitWithSetting(DL4RhinoPlugin.Instance.Settings);
      string afterReset = null;
      try
      {
        Host.Run("DL4RhinoSettings", OptionDialog(form =>
        {
          Merge(form).SelectedKey = "kMergeByLayer";
          Host.Find<WF.Button>(form, b => b.Text == Host.String("DLRhinoOptionsSaveAsDefault")).PerformClick();
          Host.Find<WF.Button>(form, b => b.Text == Host.String("DLRhinoOptionsResetToFactory")).PerformClick();
          afterReset = Merge(form).SelectedKey;
        }, "DLRhinoCancel"));
        // After Reset to factory the drop-down shows a default-constructed DLOptions' merge value,
        // though Cancel then closes the dialog without applying it.
        Assert.Equal(new DLOptions().mMerge.ToString(), afterReset);
        // A new document takes its options from the saved defaults, so it starts with
        // kMergeByLayer.
        Assert.Equal(DLOptions.EMerge.kMergeByLayer, DLDocSync.GetDocSync(Host.NewDocument()).mOptions.mMerge);
      }
      finally
      {
        settings.SaveInSettings(DL4RhinoPlugin.Instance.Settings);
      }
    }

    [Fact]
    public void TheDocumentPropertiesPageShowsAndAppliesTheOptions()
    {
      DLDocSync sync = DLDocSync.GetDocSync(Host.NewDocument());
      sync.mOptions.mUseTwinmotionMaterials = true;
      bool shown = false, image = false;
      // Any first unseen window is taken as the properties page, and its OK button is matched by
      // the plain text OK rather than a DLStrings label.
      Result result = Host.Run("_DocumentProperties", form =>
      {
        shown = Check(form, "DLRhinoOptionsSubstituteMaterials").Checked;
        image = Host.All(form).OfType<WF.PictureBox>().Any(p => p.Image != null);
        Merge(form).SelectedKey = "kMergeByLayer";
        Host.Find<WF.Button>(form, b => b.Text == "OK").PerformClick();
        return true;
      });
      Assert.Equal(Result.Success, result);
      Assert.True(shown);
      Assert.True(image);
      Assert.Equal(DLOptions.EMerge.kMergeByLayer, sync.mOptions.mMerge);
    }

    [Fact]
    public void ADocumentSavedAndOpenedAgainKeepsItsSyncGuidAndOptions()
    {
      string path = Path.Combine(Path.GetTempPath(), "DL4RhinoTests.3dm");
      RhinoDoc doc = Host.NewDocument();
      Host.Run("DL4RhinoSynchronize");
      DLDocSync sync = DLDocSync.GetExistingDocSync(doc);
      sync.mOptions.mMerge = DLOptions.EMerge.kMergeByLayer;
      Assert.Equal(Result.Success, Host.Run("_Save " + path));
      Assert.Equal(Result.Success, Host.Run("_Open " + path));
      DLDocSync opened = DLDocSync.GetExistingDocSync(RhinoDoc.ActiveDoc);
      // The reopened file is another RhinoDoc, so its guid and merge option can only come from
      // what was saved in the file.
      Assert.NotSame(doc, RhinoDoc.ActiveDoc);
      Assert.Equal(sync.mGuid, opened.mGuid);
      Assert.Equal(DLOptions.EMerge.kMergeByLayer, opened.mOptions.mMerge);

      // A document that was never synchronized is saved over the same path, and once reopened it
      // has no existing DLDocSync.
      Host.NewDocument();
      Host.Run("_Save " + path);
      Host.Run("_Open " + path);
      Assert.Null(DLDocSync.GetExistingDocSync(RhinoDoc.ActiveDoc));
    }
  }
}
