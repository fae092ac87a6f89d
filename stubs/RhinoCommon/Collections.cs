// Stand-in for Rhino 6's RhinoCommon (Rhino.Collections, Rhino.PersistentSettings and Rhino.FileIO): typed
// key/value dictionaries, the plug-in settings, and the binary archive of a document file. Rhino itself
// (a CAD host) is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using Rhino.Collections;

namespace Rhino.Collections
{
  /// <summary>Typed values by key, with a version and a name.</summary>
  public class ArchivableDictionary
  {
    readonly Dictionary<string, object> mValues = new Dictionary<string, object>();
    public int Version { get; private set; }
    public string Name { get; private set; }

    public ArchivableDictionary(int version, string name) { Version = version; Name = name; }

    public int Count { get { return mValues.Count; } }
    public bool Set(string key, bool value) { mValues[key] = value; return true; }
    public bool Set(string key, int value) { mValues[key] = value; return true; }
    public bool Set(string key, double value) { mValues[key] = value; return true; }
    public bool Set(string key, string value) { mValues[key] = value; return true; }
    public bool SetEnumValue<T>(string key, T value) where T : struct { return Set(key, value.ToString()); }

    bool TryGet<T>(string key, out T value)
    {
      value = default(T);
      if (!mValues.TryGetValue(key, out object o) || !(o is T))
        return false;
      value = (T)o;
      return true;
    }

    T Get<T>(string key)
    {
      if (!TryGet(key, out T value))
        throw new KeyNotFoundException(string.Format("ArchivableDictionary \"{0}\" has no {1} value \"{2}\"", Name, typeof(T).Name, key));
      return value;
    }

    internal T Get<T>(string key, T defaultValue) { return TryGet(key, out T value) ? value : defaultValue; }

    public bool GetBool(string key) { return Get<bool>(key); }
    public bool GetBool(string key, bool defaultValue) { return Get(key, defaultValue); }
    public int GetInteger(string key, int defaultValue) { return Get(key, defaultValue); }
    public double GetDouble(string key) { return Get<double>(key); }
    public string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
    public bool TryGetString(string key, out string value) { return TryGet(key, out value); }
    public T GetEnumValue<T>(string key) where T : struct { return (T)Enum.Parse(typeof(T), Get<string>(key)); }

    public bool TryGetEnumValue<T>(string key, out T value) where T : struct
    {
      value = default(T);
      return TryGet(key, out string s) && Enum.TryParse(s, out value);
    }

    /// <summary>
    /// Uses a plain .NET BinaryWriter layout: version, name and count, then each key with a
    /// one-character type tag and its value. Rhino writes a dictionary in the openNURBS archive
    /// layout, so the two are not interchangeable.
    /// </summary>
    internal void Write(BinaryWriter writer)
    {
      writer.Write(Version);
      writer.Write(Name ?? "");
      writer.Write(mValues.Count);
      foreach (KeyValuePair<string, object> pair in mValues)
      {
        writer.Write(pair.Key);
        if (pair.Value is bool) { writer.Write('b'); writer.Write((bool)pair.Value); }
        else if (pair.Value is int) { writer.Write('i'); writer.Write((int)pair.Value); }
        else if (pair.Value is double) { writer.Write('d'); writer.Write((double)pair.Value); }
        else { writer.Write('s'); writer.Write((string)pair.Value ?? ""); }
      }
    }

    internal static ArchivableDictionary Read(BinaryReader reader)
    {
      ArchivableDictionary dic = new ArchivableDictionary(reader.ReadInt32(), reader.ReadString());
      int count = reader.ReadInt32();
      for (int i = 0; i < count; ++i)
      {
        string key = reader.ReadString();
        switch (reader.ReadChar())
        {
          case 'b': dic.Set(key, reader.ReadBoolean()); break;
          case 'i': dic.Set(key, reader.ReadInt32()); break;
          case 'd': dic.Set(key, reader.ReadDouble()); break;
          default: dic.Set(key, reader.ReadString()); break;
        }
      }
      return dic;
    }
  }
}

namespace Rhino
{
  /// <summary>A plug-in's settings; Rhino keeps them for the plug-in between documents.</summary>
  public class PersistentSettings
  {
    /// <summary>
    /// The values live only in this object's memory and nothing here outlives the process, whereas
    /// Rhino saves plug-in settings to disk and reads them back in a later session.
    /// </summary>
    readonly ArchivableDictionary mValues = new ArchivableDictionary(1, "Settings");

    public void SetBool(string key, bool value) { mValues.Set(key, value); }
    public void SetDouble(string key, double value) { mValues.Set(key, value); }
    public void SetString(string key, string value) { mValues.Set(key, value); }
    public void SetEnumValue<T>(string key, T value) where T : struct { mValues.SetEnumValue(key, value); }
    public bool GetBool(string key, bool defaultValue) { return mValues.GetBool(key, defaultValue); }
    public double GetDouble(string key, double defaultValue) { return mValues.Get(key, defaultValue); }
    public string GetString(string key, string defaultValue) { return mValues.GetString(key, defaultValue); }
    public bool TryGetEnumValue<T>(string key, out T value) where T : struct { return mValues.TryGetEnumValue(key, out value); }
  }
}

namespace Rhino.FileIO
{
  public class FileReadOptions { }
  public class FileWriteOptions { }

  public class BinaryArchiveWriter
  {
    readonly BinaryWriter mWriter;
    internal BinaryArchiveWriter(BinaryWriter writer) { mWriter = writer; }
    public void Write3dmChunkVersion(int major, int minor) { mWriter.Write(major); mWriter.Write(minor); }
    public void WriteGuid(Guid value) { mWriter.Write(value.ToByteArray()); }
    public void WriteInt64(long value) { mWriter.Write(value); }
    public void WriteDictionary(ArchivableDictionary dictionary) { dictionary.Write(mWriter); }
  }

  public class BinaryArchiveReader
  {
    readonly BinaryReader mReader;
    internal BinaryArchiveReader(BinaryReader reader) { mReader = reader; }
    public void Read3dmChunkVersion(out int major, out int minor) { major = mReader.ReadInt32(); minor = mReader.ReadInt32(); }
    public Guid ReadGuid() { return new Guid(mReader.ReadBytes(16)); }
    public long ReadInt64() { return mReader.ReadInt64(); }
    public ArchivableDictionary ReadDictionary() { return ArchivableDictionary.Read(mReader); }
  }
}
