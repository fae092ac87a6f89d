/*
 * Base class for progress reporting. Two callbacks built in the constructor turn (sub-phase,
 * value) calls into the abstract phase methods. Sub-phase 0 goes to StartPhase or Update, and any
 * other sub-phase goes to StartSubPhase or SubUpdate. Derived classes supply the display and
 * cancellation behaviour.
 */
using System;
using System.Text;

namespace DL4Rhino
{
    public abstract class DLIProgression
    {
        public delegate void CBNewSubPhase(String inMsgLabel, int inSubPhase, int inMaxValue, int inCurrentValue);
        public delegate int CBSubUpdate(int inSubPhase, int inNewValue);

        public CBNewSubPhase mCBNewSubPhase { get; private set; }
        public CBSubUpdate mCBSubUpdate { get; private set; }
        protected uint mDocSerialNumber;

        public abstract void StartPhase(String inPhaseName, int inMaxValue = 0, int inCurrentValue = 0);
        public abstract void StartSubPhase(String inSubPhaseName, int inSubMaxValue, int inCurrentSubValue);

        public abstract void Update(int inNewValue);
        public abstract void SubUpdate(int inNewSubValue);
        public abstract void ThrowIfCancelled();
        public abstract void EndPhase();
        public abstract void EndProgression();

        public DLIProgression(uint inDocSerialNumber)
        {
            this.mDocSerialNumber = inDocSerialNumber;
            // The label is first used as a resource key in DLStrings. If no string exists, the raw
            // label is shown. Exceptions are logged and swallowed, so a failing display never
            // stops the caller.
            this.mCBNewSubPhase = ((String inSubPhaseName, int inSubPhase, int inSubMaxValue, int inCurrentSubValue) => 
            {
                try
                {
                    String lString = DLStrings.ResourceManager.GetString(inSubPhaseName, DLStrings.Culture);
                    if (lString == null)
                    {
                        lString = inSubPhaseName;
                    }
                    if (inSubPhase == 0)
                    {
                        StartPhase(lString, inSubMaxValue, inCurrentSubValue);
                    }
                    else {
                        StartSubPhase(lString, inSubMaxValue, inCurrentSubValue);
                    }
                }
                catch (Exception e)
                {
                    DBTools.DebugF("=== DLIProgression.CBNewSubPhase caught exception \"{0}\"", e.Message);
                }
            });

            // Returns 0 when the update completes. Any exception thrown by Update or SubUpdate is
            // turned into 1, which is the only channel by which a stop can be reported back to the
            // caller.
            this.mCBSubUpdate = ((int inSubPhase, int inNewValue) => 
            {
                try
                {
                    if (inSubPhase == 0)
                    {
                        Update(inNewValue);
                    }
                    else
                    {
                        SubUpdate(inNewValue);
                    }
                    return 0; // Nobody cancel so far...
                }
                catch { return 1; } // Something fail or was cancelled
            });
        }
    } // DLIProgression
} // DL4Rhino
