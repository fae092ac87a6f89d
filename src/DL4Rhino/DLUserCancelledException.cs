/*
 * Cancellation exception that always carries the kUserCancel problem code.
 */
namespace DL4Rhino
{
    public class DLUserCancelledException : DLSyncException
    {
        public DLUserCancelledException() : base(EProblem.kUserCancel) 
        {
        }
    } // DLUserCancelledException
} // DL4Rhino
