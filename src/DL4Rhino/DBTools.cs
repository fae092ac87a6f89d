using System;
using System.Diagnostics;
using System.IO;
using Rhino;

namespace DL4Rhino
{
  internal class DBTools
  {
    private static StreamWriter sLogWriter;

    public static void SetLogWriter(StreamWriter inLogWriter)
    {
      if (sLogWriter != null)
      {
        sLogWriter.WriteLine("DL4Rhino close at: {0}", (object) DateTime.Now);
        sLogWriter.Close();
        sLogWriter = (StreamWriter) null;
      }
      sLogWriter = inLogWriter;
      DBTools.Write2Log("DL4Rhino start at: " + DateTime.Now.ToString());
    }

    private static void Write2Log(string inLine)
    {
      if (sLogWriter == null)
        return;
      sLogWriter.WriteLine(inLine);
      sLogWriter.Flush();
    }

    public static void ThrowIfNull(object inReference)
    {
      if (inReference != null)
        return;
      StackFrame frame = new StackTrace().GetFrame(1);
      string inMsg = "reference is null in " + ((object) frame.GetMethod()).ToString() + " [" + frame.GetILOffset().ToString() + "]";
      DBTools.TraceF("--> DL4RhinoInfo throw exception {0}", (object) inMsg);
      throw new NullReferenceException(inMsg);
    }

    public static void ThrowIfNull(object inReference, string inMsg)
    {
      if (inReference != null)
        return;
      StackFrame frame = new StackTrace().GetFrame(1);
      string inMsg1 = inMsg + " - " + ((object) frame.GetMethod()).ToString() + " [" + frame.GetILOffset().ToString() + "]";
      DBTools.TraceF("--> DL4RhinoInfo throw exception {0}", (object) inMsg1);
      throw new NullReferenceException(inMsg1);
    }

    public static void Assert(bool inAssertionResult)
    {
      if (inAssertionResult)
        return;
      StackFrame frame = new StackTrace().GetFrame(1);
      string inMsg = "Assertion is false in " + ((object) frame.GetMethod()).ToString() + " [" + frame.GetILOffset().ToString() + "]";
      DBTools.TraceF("--> DL4RhinoInfo throw exception {0}", (object) inMsg);
      throw new InvalidOperationException(inMsg);
    }

    public static void Assert(bool inAssertionResult, string inMsg)
    {
      if (inAssertionResult)
        return;
      StackFrame frame = new StackTrace().GetFrame(1);
      string inMsg1 = inMsg + " - " + ((object) frame.GetMethod()).ToString() + " [" + frame.GetILOffset().ToString() + "]";
      DBTools.TraceF("--> DL4RhinoInfo throw exception {0}", (object) inMsg1);
      throw new InvalidOperationException(inMsg1);
    }

    public static void DebugF(string format, params object[] args)
    {
      DBTools.Write2Log(string.Format(format, args));
    }

    public static void TraceF(string format, params object[] args)
    {
      DBTools.Write2Log(string.Format(format, args));
    }

    [Conditional("DBTOOLS_VERBOSE")]
    public static void VerboseF(string format, params object[] args)
    {
      DBTools.Write2Log(string.Format(format, args));
    }
  }
}
