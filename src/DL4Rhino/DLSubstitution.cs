/*
 * Maps Rhino material names to substitute materials identified by Guid. The map is read from a CSV
 * table and a translation file in the plugin's resource folder. LoadTable fills two static
 * dictionaries the first time they are needed. On a read error it sets sSubstitutions back to null
 * and rethrows, so a later call tries again. GetSubstitution turns a localized material name into
 * its English form, then looks up the substitution, returning null when none applies.
 */
namespace DL4Rhino
{
  #region Using Directives
  using System;
  using System.Collections.Generic;
  using Rhino;
  using Rhino.Geometry;
  using Rhino.DocObjects;
  #endregion // Using Directives

  /// <summary>
  /// Substitution for a Rhino material
  /// </summary>
  public class DLSubstitution
  {
    #region Member variables
    /// <summary>
    /// Guid of substituted material
    /// </summary>
    public Guid mTMGuid;
    /// <summary>
    /// If substituted material should be modulated
    /// </summary>
    public bool mModulate;
    /// <summary>
    /// Taken from column 0 of the CSV row.
    /// </summary>
    public string mTmName;
    /// <summary>
    /// Modulate color, if no diffuse color in rhino material
    /// </summary>
    public System.Drawing.Color mModulateColor = System.Drawing.Color.FromArgb(0);
    /// <summary>
    /// Rhino material path, not used now
    /// </summary>
    public string mRhinoPath;
    /// <summary>
    /// Line in substitution table csv file, for debug
    /// </summary>
    public int mLine = -1;
    #endregion // Member variables

    #region static methods
    /// <summary>
    /// table containing substitutions for material name
    /// </summary>
    static Dictionary<string, DLSubstitution> sSubstitutions;

    /// <summary>
    /// table containing translations for material name
    /// </summary>
    static Dictionary<string, string> sTranslations;

    public DLSubstitution(Guid inTMGuid)
    {
      mTMGuid = inTMGuid;
    }
    /// <summary>
    /// Load substitutions and translations from csv file
    /// </summary>
    public static void LoadTable()
    {
      // A non-null table means loading already succeeded, so later calls return at once.
      if (null == DLSubstitution.sSubstitutions) {
        DLSubstitution.sSubstitutions = new Dictionary<string, DLSubstitution>();
        string p = System.IO.Path.Combine(DL4RhinoPlugin.sResourcePath, "Rhino - Materials substitutions.csv");
        List<string[]> tab = null;
        try {
          tab = DLTools.ReadCSVFileMSStyle(p, ',', '\"');
        }
        catch(Exception) {
          RhinoApp.WriteLine("Error when reading material substitution file \"{0}\"", p);
          DLSubstitution.sSubstitutions = null;
          throw;
        }

        // Rows 0 to 2 are skipped. A later row is used only with a name in column 2, which becomes
        // the key, and a Guid in column 1. A non-blank column 4 turns on modulation, and column 5
        // holds the modulate color.
        int line = 3;
        try {
          int nbLine = tab.Count;
          while(line < nbLine) {
            string[] lineData = tab[line++];
            if(2 < lineData.Length && !string.IsNullOrWhiteSpace(lineData[2])) {
              string rhName = lineData[2];
              if(1 < lineData.Length && !string.IsNullOrWhiteSpace(lineData[1])) {
                // A malformed Guid throws here and reaches the catch below, which discards the
                // whole table.
                DLSubstitution substitution = new DLSubstitution(new Guid(lineData[1]));
                if(4 < lineData.Length && !string.IsNullOrWhiteSpace(lineData[4])) {
                  substitution.mModulate = true;
                }
                if(5 < lineData.Length && !string.IsNullOrWhiteSpace(lineData[5])) {
                  substitution.mModulateColor = DLTools.ColorFromString(lineData[5]);
                }
                if(0 < lineData.Length)
                  substitution.mTmName = lineData[0]; // actually optional and unused
                if(3 < lineData.Length)
                  substitution.mRhinoPath = lineData[3]; // actually optional and unused

                // line has already moved past this row, so mLine gets the row's 1-based number,
                // used when reporting duplicates.
                substitution.mLine = line;

                DLSubstitution existing;
                // When a name repeats, the first row wins and the later one is only logged.
                if(DLSubstitution.sSubstitutions.TryGetValue(rhName, out existing)) {
                  RhinoApp.WriteLine("DL4Rhino.DLSubstitution.LoadTable - Line {0}:Material name \"{1}\" already defined at line {2}", line, rhName, existing.mLine);
                  DBTools.DebugF("DL4Rhino.DLSubstitution.LoadTable - Line {0}:Material name \"{1}\" already defined at line {2}", line, rhName, existing.mLine);
                }
                else
                  DLSubstitution.sSubstitutions.Add(rhName, substitution);
              }
            }
          }
        }
        catch(Exception) {
          RhinoApp.WriteLine("Error at line {0} when reading material substitution file", line);
          DBTools.DebugF("Error at line {0} when reading material substitution file", line);
          DLSubstitution.sSubstitutions = null;
          throw;
        }
        DBTools.TraceF("{0} materials substitution readed, {1} substitutions created", line, DLSubstitution.sSubstitutions.Count);

        DLSubstitution.sTranslations = new Dictionary<string, string>();
        try {
          line = 0;
          using (System.IO.StreamReader r = new System.IO.StreamReader(
              System.IO.Path.Combine(DL4RhinoPlugin.sResourcePath, "RhinoMaterialTranslation.txt")))
          {
            // The file is read as pairs of lines, a localized name followed by an English name. A
            // blank line, an unpaired last line or a repeated localized name (through
            // Dictionary.Add) throws.
            while(r.Peek() >= 0) {
              string localizedLine = r.ReadLine();
              ++line;
              if(string.IsNullOrWhiteSpace(localizedLine))
                throw new System.InvalidOperationException("Empty localized name for material translation");
              if(r.Peek() >= 0) {
                string englishLine = r.ReadLine();
                ++line;
                if(string.IsNullOrWhiteSpace(englishLine))
                  throw new System.InvalidOperationException("Empty english name for material translation");
                DLSubstitution.sTranslations.Add(localizedLine, englishLine);
              }
              else 
                throw new System.InvalidOperationException("Missing english name for material translation");
            }
          }
        }
        catch(Exception) {
          RhinoApp.WriteLine("Error at line {0} when reading material translation file", line);
          DBTools.DebugF("Error at line {0} when reading material translation file", line);
          DLSubstitution.sSubstitutions = null;
          throw;
        }
        DBTools.TraceF("{0} materials translations readed", DLSubstitution.sTranslations.Count);
      }
    }

    public static DLSubstitution GetSubstitution(Rhino.DocObjects.Material inMaterial)
    {
      // The tables load on first use, and a load error reaches the caller.
      LoadTable();
      string matName = inMaterial.Name;
      if (!string.IsNullOrWhiteSpace(matName)) {
        string convertedMatName;
        // Names missing from the translation table are looked up unchanged.
        if (sTranslations.TryGetValue(matName, out convertedMatName)) {
          matName = convertedMatName;
        } 
        DLSubstitution substitution;
        // The lookup is case-sensitive, since both dictionaries use the default string comparer.
        if (sSubstitutions.TryGetValue(matName, out substitution)) {
          return substitution;
        }
      }
      return null;
    }
    #endregion // static methods
  }
}
