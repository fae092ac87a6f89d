// Stand-in for Eto.Forms, handing on to System.Windows.Forms (Mono's WinForms).
// Only what the Twinmotion Direct Link plug-in and the Rhino stand-in use.
// Common control base and the simple controls.
using System;
using Eto.Drawing;
using SD = System.Drawing;
using WF = System.Windows.Forms;

namespace Eto.Forms
{
    public enum TextAlignment { Left, Center, Right }

    /// <summary>Base of every control: ControlObject is the WinForms control it hands on to.</summary>
    public abstract class Control : IDisposable
    {
        protected Control(WF.Control control) { ControlObject = control; }

        public WF.Control ControlObject { get; }

        // A self-sizing control keeps the given size as a minimum, so its content is never cut off.
        public int Width
        {
            get => ControlObject.Width;
            set { if (ControlObject.AutoSize) ControlObject.MinimumSize = new SD.Size(value, ControlObject.MinimumSize.Height); ControlObject.Width = value; }
        }

        public int Height
        {
            get => ControlObject.Height;
            set { if (ControlObject.AutoSize) ControlObject.MinimumSize = new SD.Size(ControlObject.MinimumSize.Width, value); ControlObject.Height = value; }
        }

        public Size Size
        {
            get => new Size(Width, Height);
            set { Width = value.Width; Height = value.Height; }
        }

        public bool Enabled { get => ControlObject.Enabled; set => ControlObject.Enabled = value; }

        // WinForms reports Visible false while the parent is hidden; keep what was asked.
        bool visible = true;
        public bool Visible { get => visible; set => ControlObject.Visible = visible = value; }

        public void Dispose() => ControlObject.Dispose();
    }

    public class Label : Control
    {
        readonly WF.Label label;
        public Label() : base(new WF.Label { AutoSize = true, TextAlign = SD.ContentAlignment.MiddleLeft }) { label = (WF.Label)ControlObject; }

        public string Text { get => label.Text; set => label.Text = value; }

        public TextAlignment TextAlignment
        {
            get => label.TextAlign == SD.ContentAlignment.MiddleCenter ? TextAlignment.Center
                 : label.TextAlign == SD.ContentAlignment.MiddleRight ? TextAlignment.Right : TextAlignment.Left;
            set => label.TextAlign = value == TextAlignment.Center ? SD.ContentAlignment.MiddleCenter
                 : value == TextAlignment.Right ? SD.ContentAlignment.MiddleRight : SD.ContentAlignment.MiddleLeft;
        }
    }

    public class Button : Control
    {
        public Button() : base(new WF.Button { AutoSize = true, AutoSizeMode = WF.AutoSizeMode.GrowAndShrink, MinimumSize = new SD.Size(80, 0) })
        {
            ControlObject.Click += (s, e) => Click?.Invoke(this, EventArgs.Empty);
        }

        public string Text { get => ControlObject.Text; set => ControlObject.Text = value; }
        public event EventHandler<EventArgs> Click;
    }

    public class CheckBox : Control
    {
        readonly WF.CheckBox check;
        public CheckBox() : base(new WF.CheckBox { AutoSize = true })
        {
            check = (WF.CheckBox)ControlObject;
            check.CheckedChanged += (s, e) => CheckedChanged?.Invoke(this, EventArgs.Empty);
        }

        public string Text { get => check.Text; set => check.Text = value; }

        /// <summary>null is the indeterminate state.</summary>
        public bool? Checked
        {
            get => check.CheckState == WF.CheckState.Indeterminate ? (bool?)null : check.CheckState == WF.CheckState.Checked;
            set => check.CheckState = value == null ? WF.CheckState.Indeterminate : value.Value ? WF.CheckState.Checked : WF.CheckState.Unchecked;
        }

        /// <summary>Raised when the user or code changes Checked.</summary>
        public event EventHandler<EventArgs> CheckedChanged;
    }

    public class TextBox : Control
    {
        public TextBox() : base(new WF.TextBox()) { }
        public string Text { get => ControlObject.Text; set => ControlObject.Text = value; }
    }

    public class ProgressBar : Control
    {
        readonly WF.ProgressBar bar;
        public ProgressBar() : base(new WF.ProgressBar { Minimum = 0, Maximum = 100 }) { bar = (WF.ProgressBar)ControlObject; }

        public int MaxValue
        {
            get => bar.Maximum;
            set { bar.Minimum = Math.Min(bar.Minimum, value); bar.Value = Math.Min(bar.Value, value); bar.Maximum = value; }
        }

        /// <summary>Kept within MinValue..MaxValue.</summary>
        public int Value { get => bar.Value; set => bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum, value)); }

        public bool Indeterminate
        {
            get => bar.Style == WF.ProgressBarStyle.Marquee;
            set => bar.Style = value ? WF.ProgressBarStyle.Marquee : WF.ProgressBarStyle.Blocks;
        }
    }

    public class ImageView : Control
    {
        Image image;
        public ImageView() : base(new WF.PictureBox { SizeMode = WF.PictureBoxSizeMode.AutoSize }) { }

        public Image Image
        {
            get => image;
            set { image = value; ((WF.PictureBox)ControlObject).Image = value?.ControlObject; }
        }
    }

    /// <summary>A timer ticking on the UI thread (a WinForms Timer); Interval is in seconds.</summary>
    public class UITimer : IDisposable
    {
        readonly WF.Timer timer = new WF.Timer { Interval = 1000 };
        public UITimer() { timer.Tick += (s, e) => Elapsed?.Invoke(this, EventArgs.Empty); }

        public double Interval
        {
            get => timer.Interval / 1000.0;
            set => timer.Interval = (int)Math.Max(1, Math.Min(int.MaxValue, Math.Round(value * 1000)));
        }

        public bool Started => timer.Enabled;
        public event EventHandler<EventArgs> Elapsed;
        public void Start() => timer.Start();
        public void Stop() => timer.Stop();
        public void Dispose() => timer.Dispose();
    }
}
