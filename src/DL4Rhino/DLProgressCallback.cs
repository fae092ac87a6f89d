/*
 * Wraps a managed handler in a delegate that native code can call with UTF-16 progress text. Each
 * message is written to the log.
 */
using System.Runtime.InteropServices;

namespace DL4Rhino
{
  public class DLProgressCallback
  {
    /// <summary>
    /// Holding the delegate here keeps it referenced for as long as this object lives.
    /// </summary>
    public Callback mCallbackInstance { get; private set; }

    public DLProgressCallback()
    {
      mCallbackInstance = new Callback(Handler);
    }

    public delegate int Callback([MarshalAs(UnmanagedType.LPWStr)] string text);

    private int Handler(string text)
    {
      DBTools.TraceF("{0}", text);
      // Returns 0 for every message.
      return 0;
    }
  }
}
