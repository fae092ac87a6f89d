/*
 * Stateless helpers shared across the plugin. They make deterministic GUIDs from strings, build a
 * look-at view matrix, give meters per Rhino unit, produce second-granularity timestamps from a
 * fixed UTC epoch, parse CSV lines with quoted fields and parse "r,g,b" colours. Two helpers also
 * show application-modal Rhino message boxes.
 */
using System;
using System.IO;
using System.Text;

namespace DL4Rhino
{
    public class DLTools {
        /// <summary>
        /// Fixed UTC reference instant that GetCurrentTimeStamp counts from.
        /// </summary>
        static DateTime CalritecBornDate = new DateTime(2015, 9/*6pm*/, 6, 9/*3am*/, 3, 0, DateTimeKind.Utc);
        /// <summary>
        /// Ticks per second, which is 10,000,000 because a tick is 100 ns.
        /// </summary>
        static long oneSecond = TimeSpan.FromSeconds(1).Ticks;

        // Helpers for GUIDs handling
        public static Guid GuidFromStringMD5(string inString)
        {
            // MD5 yields exactly the 16 bytes the Guid constructor requires. The same UTF-8 text
            // always gives the same Guid.
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] stringBytes = System.Text.Encoding.UTF8.GetBytes(inString);
                return new Guid(md5.ComputeHash(stringBytes));
            }
        }

        /// <summary>
        /// Builds a world-to-view matrix. The rows are the camera x, y and z axes, with z pointing
        /// from target to eye, and the last column is minus each axis dotted with the eye, so the
        /// eye maps to the origin. Returns false when eye equals target or up is parallel to the
        /// view direction, and t is then left unfilled.
        /// </summary>
        public static bool TryLookAt(out Rhino.Geometry.Transform t, Rhino.Geometry.Point3d eye, 
            Rhino.Geometry.Point3d target, Rhino.Geometry.Vector3d up)
        {
            Rhino.Geometry.Vector3d zdir = eye - target;
            bool rc = zdir.Unitize();
            Rhino.Geometry.Vector3d xdir = Rhino.Geometry.Vector3d.CrossProduct(up, zdir);
            Rhino.Geometry.Vector3d ydir = Rhino.Geometry.Vector3d.CrossProduct(zdir, xdir);
            // The non-short-circuit & makes every Unitize call run, so all three axes are
            // normalised even if an earlier one failed.
            rc = rc & xdir.Unitize() & ydir.Unitize();

            t = new Rhino.Geometry.Transform();
            if (rc)
            {
                Rhino.Geometry.Vector3d evec = new Rhino.Geometry.Vector3d(eye);

                t.M00 = xdir.X;
                t.M01 = xdir.Y;
                t.M02 = xdir.Z;
                // In RhinoCommon, Vector3d times Vector3d is the dot product, so this is the
                // translation along x.
                t.M03 = -xdir * evec;

                t.M10 = ydir.X;
                t.M11 = ydir.Y;
                t.M12 = ydir.Z;
                t.M13 = -ydir * evec;

                t.M20 = zdir.X;
                t.M21 = zdir.Y;
                t.M22 = zdir.Z;
                t.M23 = -zdir * evec;

                t.M30 = 0.0;
                t.M31 = 0.0;
                t.M32 = 0.0;
                t.M33 = 1.0;
            }

            return rc;
        }


        /// <summary>
        /// Returns meters per one document unit. For example, Feet gives 12 * 0.0254 = 0.3048.
        /// None, Custom, Unset and any value not listed fall back to 1.0, which treats coordinates
        /// as meters.
        /// </summary>
        public static double ScaleFromUnit(Rhino.UnitSystem us)
        {
            switch (us)
            {
                case Rhino.UnitSystem.Millimeters:
                    return 1e-3;
                case Rhino.UnitSystem.Centimeters:
                    return 1e-2;
                case Rhino.UnitSystem.Inches:
                    return 2.54e-2;
                case Rhino.UnitSystem.Feet:
                    return 12.0 * 2.54e-2;
                case Rhino.UnitSystem.Yards:
                    return 3 * 12.0 * 2.54e-2;
                case Rhino.UnitSystem.Miles:
                    return 5280 * 12.0 * 2.54e-2;

                case Rhino.UnitSystem.Angstroms:
                    return 1e-10;
                case Rhino.UnitSystem.Nanometers:
                    return 1e-9;

                case Rhino.UnitSystem.Microns:
                    return 1e-6;

                case Rhino.UnitSystem.Decimeters:
                    return 1e-1;
                case Rhino.UnitSystem.Dekameters:
                    return 10.0;
                case Rhino.UnitSystem.Hectometers:
                    return 100.0;
                case Rhino.UnitSystem.Kilometers:
                    return 1000.0;

                case Rhino.UnitSystem.Megameters:
                    return 1e6;
                case Rhino.UnitSystem.Gigameters:
                    return 1e9;

                // Not making any assumptions in those cases
                case Rhino.UnitSystem.None:
                case Rhino.UnitSystem.CustomUnitSystem:
                case Rhino.UnitSystem.Unset:
                    return 1.0;

                case Rhino.UnitSystem.Microinches:
                    return 2.54e-8;
                case Rhino.UnitSystem.Mils:
                    return 2.54e-5;
                case Rhino.UnitSystem.PrinterPoints:
                    return 2.54e-2 / 72.0;
                case Rhino.UnitSystem.PrinterPicas:
                    return 2.54e-2 / 6.0;
                case Rhino.UnitSystem.NauticalMiles:
                    return 1852.0;

                case Rhino.UnitSystem.AstronomicalUnits:
                    return 1.495979e+11;
                case Rhino.UnitSystem.LightYears:
                    return 9.46073e+15;

                case Rhino.UnitSystem.Parsecs:
                    return 30856775800000000;
            }
            return 1.0;
        }

        /// <summary>
        /// Whole seconds since the reference instant. Integer division drops the fraction, so two
        /// calls within the same second return the same value.
        /// </summary>
        public static ulong GetCurrentTimeStamp()
        {
            return (ulong)((DateTime.UtcNow - CalritecBornDate).Ticks / oneSecond);
        }

        public static bool IsIdentity(Rhino.Geometry.Transform inTransform)
        {
            return inTransform.IsIdentity;
        }

        /// <summary>
        /// Splits each line on sepChar. Text between quote characters is kept as literal text, and
        /// a doubled quote inside quotes becomes one quote. For example, a,"b""c", gives a / b"c /
        /// an empty string.
        /// </summary>
        public static System.Collections.Generic.List<String[]> ReadCSVFileMSStyle(string fileName, char sepChar = ',', char quoteChar = '"')
        {
            System.Collections.Generic.List<string[]> lines = new System.Collections.Generic.List<string[]>();
            foreach (string line in System.IO.File.ReadAllLines(fileName))
            {
                bool quote = false;
                System.Collections.Generic.List<string> fields = new System.Collections.Generic.List<string>();
                string temp = "";
                for (int i = 0; i < line.Length; i++)
                {
                    if (quote)
                    {
                        if (i < line.Length - 1 && line[i] == quoteChar && line[i + 1] == quoteChar)
                        { i++; temp += quoteChar; }
                        else if (line[i] == quoteChar)
                        { quote = false; }
                        else { temp += line[i]; }
                    }
                    else
                    {
                        // A quote outside quotes only toggles the mode, so x"y"z reads as xyz.
                        if (line[i] == quoteChar) { quote = true; }
                        else if (line[i] == sepChar)
                        {
                            fields.Add(temp);
                            temp = "";
                        }
                        else { temp += line[i]; }
                    }
                }
                // The last field is added only for non-empty lines, so an empty line yields an
                // empty array rather than one empty field.
                if (0 < line.Length)
                {
                    fields.Add(temp);
                    temp = "";
                }
                lines.Add(fields.ToArray());
            }
            return lines;
        }

        /// <summary>
        /// Expects "r,g,b" decimal components, for example "255,0,0" for red. Convert.ToInt32
        /// throws on non-numeric text, and FromArgb throws on values outside 0–255.
        /// </summary>
        public static System.Drawing.Color ColorFromString(string inString)
        {
            string[] sc = inString.Split(',');
            DBTools.Assert(sc.Length == 3);
            return System.Drawing.Color.FromArgb(Convert.ToInt32(sc[0]), Convert.ToInt32(sc[1]), Convert.ToInt32(sc[2]));
        }

        /// <summary>
        /// Shows a modal OK box titled with DLStrings.DLDirectLink. The icon is Error when inError
        /// is true, otherwise Warning.
        /// </summary>
        public static void ShowMessage(string inMsg, bool inError)
        {
            Rhino.UI.Dialogs.ShowMessage(
                Rhino.UI.RhinoEtoApp.MainWindow, inMsg, DLStrings.DLDirectLink
                , Rhino.UI.ShowMessageButton.OK
                , inError ? Rhino.UI.ShowMessageIcon.Error : Rhino.UI.ShowMessageIcon.Warning
                , Rhino.UI.ShowMessageDefaultButton.Button1
                , Rhino.UI.ShowMessageOptions.SetForeground
                , Rhino.UI.ShowMessageMode.ApplicationModal
            );
        }

        /// <summary>
        /// Returns true only when the user picks the affirmative button. For language identifier
        /// 2070 the box shows OK/Cancel instead, and OK counts as yes.
        /// </summary>
        public static bool ShowMessageYesNo(string inMsg)
        {
            Rhino.UI.ShowMessageButton mb = Rhino.UI.ShowMessageButton.YesNo;
            Rhino.UI.ShowMessageResult mr = Rhino.UI.ShowMessageResult.Yes;
            if (Rhino.ApplicationSettings.AppearanceSettings.LanguageIdentifier == 2070)
            {
                mb = Rhino.UI.ShowMessageButton.OKCancel;
                mr = Rhino.UI.ShowMessageResult.OK;
            }
            return (Rhino.UI.Dialogs.ShowMessage(
                Rhino.UI.RhinoEtoApp.MainWindow, inMsg, DLStrings.DLDirectLink
                , mb, Rhino.UI.ShowMessageIcon.Information
                , Rhino.UI.ShowMessageDefaultButton.Button1
                , Rhino.UI.ShowMessageOptions.SetForeground
                , Rhino.UI.ShowMessageMode.ApplicationModal
            ) == mr);
        }
    }
} // namespace DL4Rhino
