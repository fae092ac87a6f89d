/*
 * Provides static logging and fail-fast checks shared by the plugin. A single static StreamWriter
 * set through SetLogWriter receives every line, and each line is flushed at once. The throw
 * helpers log a message naming the calling method before they throw. Nothing is written until a
 * writer is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using Rhino;

namespace DL4Rhino
{
  internal class DBTools
  {
    /// <summary>
    /// Shared by every logging call. While it is null, all output is silently dropped.
    /// </summary>
    private static StreamWriter sLogWriter;

    /// <summary>
    /// Writes a close line to the previous writer and closes it before switching. Passing null
    /// closes the old log and turns logging off, so the start line is dropped.
    /// </summary>
    public static void SetLogWriter(StreamWriter inLogWriter)
    {
      if (sLogWriter != null)
      {
        sLogWriter.WriteLine("DL4Rhino close at: {0}", DateTime.Now);
        sLogWriter.Close();
        sLogWriter = null;
      }
      sLogWriter = inLogWriter;
      Write2Log("DL4Rhino start at: " + DateTime.Now.ToString());
    }

    private static void Write2Log(string inLine)
    {
      if (sLogWriter == null)
        return;
      sLogWriter.WriteLine(inLine);
      // Flushing each line keeps the log complete even if the host process ends abruptly.
      sLogWriter.Flush();
    }

    public static void ThrowIfNull(object inReference)
    {
      if (inReference != null)
        return;
      // Frame 1 is the method that called this helper, so the message names the caller and its IL
      // offset rather than this method.
      StackFrame frame = new StackTrace().GetFrame(1);
      string msg = "reference is null in " + frame.GetMethod().ToString() + " [" + frame.GetILOffset().ToString() + "]";
      TraceF("--> DL4RhinoInfo throw exception {0}", msg);
      throw new NullReferenceException(msg);
    }

    public static void ThrowIfNull(object inReference, string inMsg)
    {
      if (inReference != null)
        return;
      StackFrame frame = new StackTrace().GetFrame(1);
      string msg = inMsg + " - " + frame.GetMethod().ToString() + " [" + frame.GetILOffset().ToString() + "]";
      TraceF("--> DL4RhinoInfo throw exception {0}", msg);
      throw new NullReferenceException(msg);
    }

    public static void Assert(bool inAssertionResult)
    {
      if (inAssertionResult)
        return;
      StackFrame frame = new StackTrace().GetFrame(1);
      string msg = "Assertion is false in " + frame.GetMethod().ToString() + " [" + frame.GetILOffset().ToString() + "]";
      TraceF("--> DL4RhinoInfo throw exception {0}", msg);
      // Unlike ThrowIfNull, a failed assertion raises InvalidOperationException.
      throw new InvalidOperationException(msg);
    }

    public static void Assert(bool inAssertionResult, string inMsg)
    {
      if (inAssertionResult)
        return;
      StackFrame frame = new StackTrace().GetFrame(1);
      string msg = inMsg + " - " + frame.GetMethod().ToString() + " [" + frame.GetILOffset().ToString() + "]";
      TraceF("--> DL4RhinoInfo throw exception {0}", msg);
      throw new InvalidOperationException(msg);
    }

    /// <summary>
    /// Behaves exactly like TraceF.
    /// </summary>
    public static void DebugF(string format, params object[] args)
    {
      Write2Log(string.Format(format, args));
    }

    public static void TraceF(string format, params object[] args)
    {
      Write2Log(string.Format(format, args));
    }

    /// <summary>
    /// Calls are removed at compile time unless DBTOOLS_VERBOSE is defined where the call is
    /// compiled. Their arguments are then not evaluated either.
    /// </summary>
    [Conditional("DBTOOLS_VERBOSE")]
    public static void VerboseF(string format, params object[] args)
    {
      Write2Log(string.Format(format, args));
    }
  }
}
