/*
 * Reports progress only through Rhino's status bar meter, with no dialog, and lets the Escape key
 * cancel. Work runs on the calling thread, so Update and SubUpdate call RhinoApp.Wait, first after
 * 1 s and then at most every 0.1 s, letting Rhino process messages, including the Escape event
 * that sets mEscapeKeyPressed. The next progress call then throws DLUserCancelledException. The
 * constructor subscribes to EscapeKeyPressed and EndProgression unsubscribes, so EndProgression
 * must be called to detach the handler. Sub-phases are not displayed.
 */
using System;
using Rhino;
using Rhino.DocObjects;
using Eto.Forms;

namespace DL4Rhino
{   
  public class DLRhinoProgression : DLIProgression
  {
    private int mProgressMeter = 0;
    private bool mEscapeKeyPressed = false;
    /// <summary>
    /// Set when the object is constructed, so the first RhinoApp.Wait happens no sooner than one
    /// second after construction.
    /// </summary>
    private long mDelay = DateTime.Now.Ticks + TimeSpan.TicksPerSecond;

    public
    DLRhinoProgression (uint inDocSerialNumber) : base (inDocSerialNumber)
    {
      RhinoApp.EscapeKeyPressed += EscapeKeyPressed;
    }

    public override void
    StartPhase (String inPhaseName, int inMaxValue, int inCurrentValue)
    {
      // Rhino shows one meter at a time here, so the previous phase's meter is hidden first.
      if (mProgressMeter == 1)
      {
        Rhino.UI.StatusBar.HideProgressMeter (mDocSerialNumber);
        mProgressMeter = 0;
      }
      mProgressMeter = Rhino.UI.StatusBar.ShowProgressMeter (mDocSerialNumber, 0, inMaxValue, inPhaseName, true, inMaxValue != 0);
    }

    public override void
    StartSubPhase (string inSubPhaseName, int inSubMaxValue, int inCurrentSubValue)
    {
    }

    public override void
    Update (int inNewValue)
    {
      if (mProgressMeter == 1)
      {
        Rhino.UI.StatusBar.UpdateProgressMeter (mDocSerialNumber, inNewValue, true);
        if (DateTime.Now.Ticks > mDelay)
        {
          RhinoApp.Wait ();
          // 1000000 ticks is 0.1 s, which limits how often Wait is called while still letting the
          // Escape key be seen.
          mDelay = DateTime.Now.Ticks + 1000000;
        }
      }
      if (mEscapeKeyPressed)
      {
        throw new DLUserCancelledException ();
      }
    }

    public override void
    SubUpdate (int inNewSubValue)
    {
      if (DateTime.Now.Ticks > mDelay)
      {
        RhinoApp.Wait ();
        mDelay = DateTime.Now.Ticks + 1000000;
      }
      if (mEscapeKeyPressed)
      {
        throw new DLUserCancelledException ();
      }
    }

    public override void
    ThrowIfCancelled ()
    {
      if (mEscapeKeyPressed)
      {
        throw new DLUserCancelledException ();
      }
    }

    public override void
    EndPhase ()
    {
    }

    public override void
    EndProgression ()
    {
      if (mProgressMeter == 1)
      {
        Rhino.UI.StatusBar.HideProgressMeter (mDocSerialNumber);
        mProgressMeter = 0;
        mEscapeKeyPressed = false;
      }
      RhinoApp.EscapeKeyPressed -= EscapeKeyPressed;
    }

    private void
    EscapeKeyPressed (object sender, System.EventArgs e)
    {
      mEscapeKeyPressed = true;
    }
  }
}
