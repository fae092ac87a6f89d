/*
 * Shows the progress of a long job in a modal Eto dialog with a phase bar, a sub-phase bar and a
 * Cancel button, and mirrors the phase on Rhino's status bar meter. The worker thread calls
 * StartPhase, StartSubPhase, Update, SubUpdate, EndPhase and EndProgression, which only store
 * values under accessLock and raise change flags. Run, on the UI side, shows the dialog and starts
 * a 0.1 s UITimer whose UpdateDisplay copies pending values into the controls. Cancel sets a flag
 * that the next Update, SubUpdate or ThrowIfCancelled turns into DLUserCancelledException on the
 * worker. EndProgression sets mFinish, and the next UpdateDisplay closes the dialog so Run
 * returns.
 */
using System;
using Rhino;
using Eto.Forms;
using Eto.Drawing;
using Rhino.UI;
using Rhino.DocObjects;

namespace DL4Rhino
{  
  public class DLProgressDialog : Eto.Forms.Dialog
  {
    public
    DLProgressDialog ()
    {
    }
  }

  public class DLProgression : DLIProgression, IDisposable
  {
    /// <summary>
    /// The code treats a ShowProgressMeter result of 1 as a meter being shown, which is hidden
    /// before a new one is shown and when the job ends.
    /// </summary>
    private int mProgressMeter = 0;
    /// <summary>
    /// The flags are volatile because worker and UI threads read and write them without always
    /// taking accessLock.
    /// </summary>
    private volatile bool mCancelRequested = false;
    private volatile bool mFinish = false;

    private String mPhaseName = "";
    private int mMaxValue = 0;
    private int mValue = 0;
    private volatile bool mNewPhase = false;

    private String mSubPhaseName = "";
    private int mSubMaxValue = 0;
    private int mSubValue = 0;
    /// <summary>
    /// Tick time before which sub-phase changes are held back; UpdateDisplay pushes it forward on
    /// each main-phase refresh.
    /// </summary>
    private long mSubDelay = 0;
    private readonly object accessLock = new object();
    private volatile bool mChanged = false;
    private volatile bool mSubChanged = false;

    private DLProgressDialog mProgressDialog;
    private Label mProcessLabel;
    private ProgressBar mProgressBar;
    private Label mPercentLabel;
    private Label mSubProcessLabel;
    private ProgressBar mSubProgressBar;
    private Label mSubPercentLabel;
    private Button mCancelButton;

    public
    DLProgression (uint inDocSerialNumber) : base (inDocSerialNumber)
    {
      mProcessLabel = new Label {
        Text = "",
        Width = 280
      };
      mProcessLabel.TextAlignment = TextAlignment.Center;

      mProgressBar = new ProgressBar {
        Width = 200,
      };

      mPercentLabel = new Label {
        Text = "",
        Width = 40
      };
      mPercentLabel.TextAlignment = TextAlignment.Left;

      var progressLayout = new TableLayout {
        Width = 280,
        Height = 20,
        Padding = new Padding (40, 0, 0, 0),
        Spacing = new Size (0, 0),
        Rows =
            {
                new TableRow (mProgressBar, mPercentLabel, null)
            }
      };

      mSubProcessLabel = new Label {
        Text = "",
        Width = 280
      };
      mSubProcessLabel.TextAlignment = TextAlignment.Center;

      mSubProgressBar = new ProgressBar {
        Width = 200,
      };

      mSubPercentLabel = new Label {
        Text = "",
        Width = 40
      };
      mSubPercentLabel.TextAlignment = TextAlignment.Left;

      var subProgressLayout = new TableLayout {
        Width = 280,
        Height = 20,
        Padding = new Padding (40, 0, 0, 0),
        Spacing = new Size (0, 0),
        Rows =
            {
                new TableRow (mSubProgressBar, mSubPercentLabel, null)
            }
      };

      mCancelButton = new Button {
        Text = DLStrings.DLRhinoCancel
      };
      // Closing the dialog makes ShowModal in Run return, while the worker only stops at its next
      // progress call, when it sees mCancelRequested.
      mCancelButton.Click += (sender, e) => {
        mCancelRequested = true;
        mProgressDialog.Close ();
      };

      DynamicLayout layout = new DynamicLayout {
        DefaultSpacing = new Size (5, 5),
        Padding = new Padding (10)
      };
      layout.AddSeparateRow (mProcessLabel, null);
      layout.AddSeparateRow (progressLayout, null);
      layout.AddSeparateRow (mSubProcessLabel, null);
      layout.AddSeparateRow (subProgressLayout, null);
      layout.AddSeparateRow (null, mCancelButton, null);
      layout.Add (null);

      mProgressDialog = new DLProgressDialog {
        Content = layout,
        Title = DLStrings.DLRhinoProgressionDialogTitle,
        DisplayMode = DialogDisplayMode.Attached
      };
      // Built here once; Run only shows it, and Dispose releases it, so the object cannot be run
      // again after Dispose.
      mProgressDialog.RestorePosition ();
    }

    public void
    Dispose ()
    {
      mProgressDialog.Dispose ();
      mProgressDialog = null;
      GC.SuppressFinalize (this);
    }

    public void
    Run ()
    {
      // 3333333 ticks of 100 ns is about 0.33 s: a job that calls EndProgression within that time
      // never shows the dialog or the status meter.
      long lDelay = DateTime.Now.Ticks + 3333333;
      while (!mFinish && DateTime.Now.Ticks < lDelay)
      {
        System.Threading.Thread.Sleep (10);
      }
      // The first UpdateDisplay fills the controls before the dialog appears instead of waiting
      // for the first timer tick.
      if (!mFinish)
      {
        UpdateDisplay ();
        UITimer progressTimer = new UITimer {
          Interval = 0.1
        };
        progressTimer.Elapsed += (e, n) => {
          UpdateDisplay ();
        };
        
        progressTimer.Start ();
        mProgressDialog.ShowModal (RhinoEtoApp.MainWindow);
        progressTimer.Stop ();
        progressTimer.Dispose ();

        // Covers the Cancel path, where the dialog closed without UpdateDisplay seeing mFinish and
        // hiding the meter.
        if (mProgressMeter == 1)
        {
          Rhino.UI.StatusBar.HideProgressMeter (mDocSerialNumber);
          mProgressMeter = 0;
        }
      }
    }

    public override void
    StartPhase (String inPhaseName, int inMaxValue, int inCurrentValue)
    {
      // The unlocked comparison skips repeated calls with the same values; new values also clear
      // the sub-phase and set mNewPhase so UpdateDisplay rebuilds the bar and the status meter.
      if (inPhaseName != mPhaseName || inMaxValue != mMaxValue || inCurrentValue != mValue)
      {
        lock (accessLock)
        {
          mPhaseName = inPhaseName;
          mMaxValue = inMaxValue;
          mValue = inCurrentValue;
          mChanged = true;
          mNewPhase = true;
          mSubPhaseName = "";
          mSubMaxValue = 0;
          mSubValue = 0;
        }
      }
    }

    public override void
    StartSubPhase (string inSubPhaseName, int inSubMaxValue, int inCurrentSubValue)
    {
      if (inSubPhaseName != mSubPhaseName || inSubMaxValue != mSubMaxValue || inCurrentSubValue != mSubValue)
      {
        lock (accessLock)
        {
          mSubPhaseName = inSubPhaseName;
          mSubMaxValue = inSubMaxValue;
          mSubValue = inCurrentSubValue;
          mSubChanged = true;
        }
      }
    }

    public override void
    Update (int inNewValue)
    {
      // Only a changed value takes the lock, but the cancel check below runs on every call.
      if (mValue != inNewValue)
      {
        lock (accessLock)
        {
          mValue = inNewValue;
          mChanged = true;
        }
      }
      if (mCancelRequested)
      {
        throw new DLUserCancelledException ();
      }
    }

    public override void
    SubUpdate (int inNewSubValue)
    {
      if (mSubValue != inNewSubValue)
      {
        lock (accessLock)
        {
          mSubValue = inNewSubValue;
          mSubChanged = true;
        }
      }
      if (mCancelRequested)
      {
        throw new DLUserCancelledException ();
      }
    }

    public override void
    ThrowIfCancelled ()
    {
      if (mCancelRequested)
      {
        throw new DLUserCancelledException ();
      }
    }

    public override void
    EndPhase ()
    {
      if (mMaxValue != 0)
      {
        // The bar's maximum is mMaxValue - 1, so this fills it: with mMaxValue 10, value 9 shows
        // 100%. It also throws if a cancel is pending.
        Update (mMaxValue - 1);
      }
    }

    public void UpdateDisplay ()
    {
      // The unlocked read of mChanged is a cheap poll; the flag is cleared inside the lock so a
      // change made after this point is picked up on the next tick.
      if (mChanged)
      {
        lock (accessLock)
        {
          mChanged = false;

          if (mNewPhase)
          {
            if (mProcessLabel.Text != mPhaseName)
            {
              mProcessLabel.Text = mPhaseName;
            }
            // A maximum of 0 means the total is unknown, so the bar runs indeterminate and the
            // status meter is shown without a limit.
            if (mMaxValue == 0)
            {
              mProgressBar.MaxValue = 0;
              mProgressBar.Indeterminate = true;
            }
            else
            {
              mProgressBar.MaxValue = mMaxValue - 1;
              mProgressBar.Indeterminate = false;
            }
            if (mSubProcessLabel.Text != "")
            {
              mSubProcessLabel.Text = "";
            }
            // A new phase hides the old sub-phase bar until a sub-phase update is displayed.
            mSubProgressBar.Visible = false;

            if (mProgressMeter == 1)
            {
              Rhino.UI.StatusBar.HideProgressMeter (mDocSerialNumber);
              mProgressMeter = 0;
            }
            mProgressMeter = Rhino.UI.StatusBar.ShowProgressMeter (mDocSerialNumber, 0, mMaxValue, mPhaseName, true, mMaxValue != 0);
            mNewPhase = false;
          }
          if (mProgressBar.Value != mValue)
          {
            mProgressBar.Value = mValue;
            string lPercentage = "";
            if (mMaxValue > 1)
            {
              // Values run from 0 to mMaxValue - 1: with mMaxValue 5 and mValue 2 this is 2/4,
              // shown as " 50%". A maximum of 0 or 1 shows no percentage, which avoids dividing by
              // zero.
              lPercentage = string.Format (" {0:0%}", (float)mValue / (float)(mMaxValue - 1));
            }
            mPercentLabel.Text = lPercentage;
          }

          if (mProgressMeter == 1)
          {
            Rhino.UI.StatusBar.UpdateProgressMeter (mDocSerialNumber, mValue, true);
          }

          // 30000000 ticks is 3 s: sub-phase changes are shown only after the main bar has gone 3
          // s without a refresh, and mSubChanged stays set so the latest values are kept until
          // then.
          mSubDelay = DateTime.Now.Ticks + 30000000;

        }
      }

      if (mSubChanged)
      {
        if (DateTime.Now.Ticks > mSubDelay)
        {
          lock (accessLock)
          {
            mSubChanged = false;

            if (mSubProcessLabel.Text != mSubPhaseName)
            {
              mSubProcessLabel.Text = mSubPhaseName;
            }

            // An empty sub-phase name, as set by StartPhase, hides the sub bar entirely.
            if (mSubPhaseName.Length == 0)
            {
              mSubProgressBar.MaxValue = 0;
              mSubProgressBar.Indeterminate = true;
              mSubProgressBar.Visible = false;
              mSubPercentLabel.Text = "";
            }
            else
            {
              if (mSubMaxValue == 0)
              {
                mSubProgressBar.MaxValue = 0;
                mSubProgressBar.Indeterminate = true;
                mSubProgressBar.Visible = true;
                mSubProgressBar.Value = 0;
                mSubPercentLabel.Text = "";
              }
              else
              {
                mSubProgressBar.MaxValue = mSubMaxValue - 1;
                mSubProgressBar.Indeterminate = false;
                mSubProgressBar.Visible = true;
                if (mSubProgressBar.Value != mSubValue)
                {
                  mSubProgressBar.Value = mSubValue;
                }
                // The same 0 to max-1 scale as the main bar: with mSubMaxValue 3 and mSubValue 1,
                // 1/2 gives " 50%".
                string lPercentage = mSubMaxValue > 1 ? string.Format (" {0:0%}", (float)mSubValue / (float)(mSubMaxValue - 1)) : "";
                if (mSubPercentLabel.Text != lPercentage)
                {
                  mSubPercentLabel.Text = lPercentage;
                }
              }
            }
          }
        }
      }
      // Closing here ends ShowModal in Run; this runs on each tick after EndProgression.
      if (mFinish)
      {
        mProgressDialog.Close ();

        if (mProgressMeter == 1)
        {
          Rhino.UI.StatusBar.HideProgressMeter (mDocSerialNumber);
          mProgressMeter = 0;
        }
      }
    }

    public override void
    EndProgression ()
    {
      mFinish = true;
    }
  }
}
