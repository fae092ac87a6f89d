// Stand-in for Eto.Forms, handing on to System.Windows.Forms (Mono's WinForms).
// Only what the Twinmotion Direct Link plug-in and the Rhino stand-in use.
// Windows: Window, Form and the modal Dialog / Dialog<T>.
using System;
using Eto.Drawing;
using SD = System.Drawing;
using WF = System.Windows.Forms;

namespace Eto.Forms
{
    public enum DialogResult { None, Ok, Cancel, Yes, No, Abort, Ignore, Retry }

    public enum DialogDisplayMode { Default, Attached, Separate }

    /// <summary>The WinForms form behind a Window. With AutoFit it keeps its client area
    /// the size the content asks for; otherwise the content fills the client area.</summary>
    class FormHost : WF.Form, IHost
    {
        public bool AutoFit;
        public WF.Padding Inner { get; set; }

        public void Fit()
        {
            if (!AutoFit) return;
            var need = Host.Needed(this, Inner) + (ClientSize - DisplayRectangle.Size);
            if (need != ClientSize) ClientSize = need;
        }

        public override SD.Size GetPreferredSize(SD.Size proposedSize) => Host.Preferred(this, Inner);
        protected override void OnLayout(WF.LayoutEventArgs e) { base.OnLayout(e); Fit(); Host.Arrange(this, Inner); }
    }

    /// <summary>Base of Form and Dialog; ControlObject is its WinForms Form.</summary>
    public abstract class Window : Panel
    {
        protected Window() : base(new FormHost { AutoFit = true }) { }

        public new WF.Form ControlObject => (WF.Form)base.ControlObject;
        private protected FormHost Frame => (FormHost)base.ControlObject;

        public string Title { get => Frame.Text; set => Frame.Text = value; }

        /// <summary>Setting it fixes the client area (the content then fills it).</summary>
        public Size ClientSize
        {
            get => new Size(Frame.ClientSize.Width, Frame.ClientSize.Height);
            set { Frame.AutoFit = false; Frame.ClientSize = value.ToSD(); }
        }

        public virtual void Close() => Frame.Close();
    }

    /// <summary>A top-level, resizable window.</summary>
    public class Form : Window
    {
        public void Show() { Frame.Fit(); Frame.Show(); }
    }

    /// <summary>A modal dialog, shown with ShowModal(owner) as a WinForms dialog.</summary>
    public class Dialog : Window
    {
        Button defaultButton, abortButton;
        bool closedByCode;

        public Dialog()
        {
            var form = Frame;
            form.FormBorderStyle = WF.FormBorderStyle.FixedDialog;
            form.MinimizeBox = form.MaximizeBox = false;
            form.ShowInTaskbar = false;
            form.MinimumSize = new SD.Size(200, 100);
        }

        /// <summary>Attached centres the dialog on its owner.</summary>
        public DialogDisplayMode DisplayMode { get; set; }

        /// <summary>Clicked by the Enter key.</summary>
        public Button DefaultButton
        {
            get => defaultButton;
            set { defaultButton = value; Frame.AcceptButton = (WF.IButtonControl)value?.ControlObject; Plain(value); }
        }

        /// <summary>Clicked by the Escape key.</summary>
        public Button AbortButton
        {
            get => abortButton;
            set { abortButton = value; Frame.CancelButton = (WF.IButtonControl)value?.ControlObject; Plain(value); }
        }

        // The button only raises Click; closing is left to its handler.
        static void Plain(Button button) { if (button != null) ((WF.Button)button.ControlObject).DialogResult = WF.DialogResult.None; }

        public void ShowModal(Window owner = null) => Run(owner);

        /// <summary>Shows the dialog and returns true when it was closed by Close() rather than by its close box.</summary>
        protected bool Run(Window owner)
        {
            var form = Frame;
            // Hand WinForms only an owner that is shown, alive and not this dialog.
            var ownerForm = owner?.ControlObject;
            if (ownerForm == form || ownerForm?.IsDisposed == true || ownerForm?.Visible == false) ownerForm = null;
            // Centred on the owner when Attached; a Manual position set on ControlObject is kept.
            if (form.StartPosition == WF.FormStartPosition.CenterParent || (DisplayMode == DialogDisplayMode.Attached && form.StartPosition != WF.FormStartPosition.Manual))
                form.StartPosition = ownerForm != null ? WF.FormStartPosition.CenterParent : WF.FormStartPosition.CenterScreen;
            closedByCode = false;
            form.PerformLayout();
            form.ShowDialog(ownerForm);
            return closedByCode;
        }

        /// <summary>Closes the dialog if shown (also from a UITimer tick while modal); does nothing otherwise.</summary>
        public override void Close()
        {
            if (!Frame.Visible) return;
            closedByCode = true;
            Frame.Close();
        }
    }

    /// <summary>A modal dialog whose ShowModal returns Result, set by Close(result).</summary>
    public class Dialog<T> : Dialog
    {
        public T Result { get; set; }

        /// <summary>Returns Result; closing by the close box gives default(T) (DialogResult.Cancel for DialogResult).</summary>
        public new T ShowModal(Window owner = null)
        {
            if (!Run(owner))
                Result = typeof(T) == typeof(DialogResult) ? (T)(object)DialogResult.Cancel : default;
            return Result;
        }

        public void Close(T result)
        {
            Result = result;
            Close();
        }
    }
}
