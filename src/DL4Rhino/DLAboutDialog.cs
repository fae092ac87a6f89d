/*
 * Builds a modal Eto about dialog that shows a splash image above a one-line status string and an
 * OK button that closes it. The status combines the native bridge's info code, the executing
 * assembly's version and the running Rhino version.
 */
using System;
using System.IO;
using System.Reflection;
using DL4Rhino;
using Eto.Drawing;
using Eto.Forms;

namespace DL4Rhino
{
    public class DLAboutDialog : Dialog
    {
        public DLAboutDialog()
        {
            int statusDL = DLNativeBridge.DLRhinoNative_GetInfo();
            string statusDLV = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Fallback shown if reading the Rhino version throws.
            string statusRV = "5";
            try
            {
                statusRV = Rhino.RhinoApp.Version.ToString();
            }
            catch (Exception e)
            {
                DBTools.DebugF("=== DLAboutDialog caught exception \"{0}\" when trying to get RhinoApp version", e.Message);
            }
            string statusOQ = "";

            // The native code is split into thousands and remainder; for example, 12034 gives
            // MT=12, SD=34. The empty statusOQ adds nothing after the version.
            string statusString = string.Format("DLV={0}{1}, RV={2}, MT={3}, SD={4}", statusDLV, statusOQ, statusRV, statusDL / 1000, statusDL % 1000);

            Title = DLStrings.DLRhinoOptionDialogTitle;
            string fullResourcePath = Path.Combine(DL4RhinoPlugin.sResourcePath, "DL4RhinoSplashScreen.png");
            var statusLabel = new Eto.Forms.Label { Text = statusString };
            var okButton = new Button { Text = DLStrings.DLRhinoOk };
            okButton.Click += (sender, e) => this.Close();

            var imageView = new ImageView();
            imageView.Image = new Bitmap(fullResourcePath);

            var layout = new DynamicLayout { DefaultSpacing = new Size(0, 0), Padding = new Padding(0) };
            // The trailing null is a flexible spacer, so the image keeps to the left.
            layout.AddSeparateRow(imageView,null);

            var bottom = new TableLayout
            {
                Padding = new Padding(10, 5),
                Spacing = new Size(10, 5),
                Rows = {

                    new TableRow (statusLabel, null, okButton)

                }
            };

			// Inside this row, the null cell between the label and the button pushes OK to the
			// right edge.
			layout.AddSeparateRow(bottom);
            Content = layout;
            // Pressing Enter triggers OK and closes the dialog.
            DefaultButton = okButton;
        }

    }
}
