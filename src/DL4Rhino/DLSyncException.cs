using System;
using System.Resources;

namespace DL4Rhino
{
    /// <summary>
    /// Carries an EProblem code; the base message is fixed, and the readable text comes from
    /// GetProblemMessage.
    /// </summary>
    public class DLSyncException : System.Exception
    {
        public EProblem mProblem;

        /// <summary>
        /// The numeric values matter because ReThrowProblem casts raw integers to this enum;
        /// renumbering changes what callers' codes mean.
        /// </summary>
        public enum EProblem
        {
            kNoProblem = 0, // Nothing went wrong
            kBug = 1, // Something went very wrong
            kUserCancel = 2, // We have been asked to stop

            kAppNotInstalled = 3, // The renderer is not answering or doesn't exist
            kAppSyncDataOlder = 4, // Renderer handle and old version of DL4Rhino's DL
            kAppSyncDataNewer = 5, // Renderer handle and new version of DL4Rhino's DL
            kAppNotReady = 6, // Renderer is answer but refuse to open (plugin unknown ?)

            kPortError = 7,
        }

        /// <summary>
        /// Zero returns quietly; any other value throws, even one outside the enum.
        /// ReThrowProblem(7) throws kPortError; ReThrowProblem(42) throws with mProblem 42, whose
        /// message is "Unknown problem".
        /// </summary>
        static public void ReThrowProblem(int inProblem)
        {
            if (inProblem != 0)
            {
                throw new DLSyncException((DLSyncException.EProblem)inProblem);
            }
        }

        public DLSyncException(EProblem inProblem) : base("DL sync. exception") {
            mProblem = inProblem;
        }

        public string GetProblemMessage()
        {
            return GetProblemMessage(mProblem);
        }

        static public string GetProblemMessage(EProblem inProblem)
        {
            switch (inProblem)
            {
                case EProblem.kNoProblem:
                    // No problem gives an empty message rather than text.
                    return "";
                case EProblem.kBug:
                    return DLStrings.DLProblemBug;
                case EProblem.kUserCancel:
                    return DLStrings.DLProblemUserCancel;

                // Problems with Renderer's communication
                case EProblem.kAppNotInstalled:
                    return DLStrings.DLProblemAppNotInstalled;
                case EProblem.kAppSyncDataOlder:
                    return DLStrings.DLProblemAppSyncDataOlder;
                case EProblem.kAppSyncDataNewer:
                    return DLStrings.DLProblemAppSyncDataNewer;
                case EProblem.kAppNotReady:
                    return DLStrings.DLProblemAppNotReady;

                case EProblem.kPortError:
                    return DLStrings.DLProblemPortError;
            }
            // Reached for integer values with no named member.
            return "Unknown problem";
        }
    } // DLSyncException
} // DL4Rhino
