// Stand-in for Eto.Forms, handing on to System.Windows.Forms (Mono's WinForms).
// Only what the Twinmotion Direct Link plug-in and the Rhino stand-in use.
// Containers and layouts: Panel, GroupBox, TableLayout, DynamicLayout.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Eto.Drawing;
using SD = System.Drawing;
using WF = System.Windows.Forms;

namespace Eto.Forms
{
    /// <summary>A WinForms container holding one child: it asks for the child's preferred size
    /// plus its padding and frame, and lays the child over its whole display area.</summary>
    interface IHost { WF.Padding Inner { get; set; } }

    static class Host
    {
        static WF.Control Child(WF.Control host) => host.Controls.Count > 0 ? host.Controls[0] : null;

        /// <summary>Room the child needs inside the display area, padding included.</summary>
        public static SD.Size Needed(WF.Control host, WF.Padding pad)
        {
            var child = Child(host);
            var size = child == null ? SD.Size.Empty : child.GetPreferredSize(SD.Size.Empty);
            return new SD.Size(size.Width + pad.Horizontal, size.Height + pad.Vertical);
        }

        public static SD.Size Preferred(WF.Control host, WF.Padding pad)
        {
            var need = Needed(host, pad);
            var frame = host.Size - host.DisplayRectangle.Size;
            return new SD.Size(Math.Max(host.MinimumSize.Width, need.Width + frame.Width), Math.Max(host.MinimumSize.Height, need.Height + frame.Height));
        }

        public static void Arrange(WF.Control host, WF.Padding pad)
        {
            var child = Child(host);
            if (child == null) return;
            var r = host.DisplayRectangle;
            child.Bounds = new SD.Rectangle(r.X + pad.Left, r.Y + pad.Top, Math.Max(0, r.Width - pad.Horizontal), Math.Max(0, r.Height - pad.Vertical));
            // Grown content: let the parent make room for it.
            var pref = Preferred(host, pad);
            if (host.Parent != null && (pref.Width > host.Width || pref.Height > host.Height)) host.Parent.PerformLayout();
        }
    }

    class PanelHost : WF.Panel, IHost
    {
        public PanelHost() { AutoSize = true; Margin = WF.Padding.Empty; }
        public WF.Padding Inner { get; set; }
        public override SD.Size GetPreferredSize(SD.Size proposedSize) => Host.Preferred(this, Inner);
        protected override void OnLayout(WF.LayoutEventArgs e) { base.OnLayout(e); Host.Arrange(this, Inner); }
    }

    class GroupHost : WF.GroupBox, IHost
    {
        public GroupHost() { AutoSize = true; Margin = WF.Padding.Empty; }
        public WF.Padding Inner { get; set; }
        public override SD.Size GetPreferredSize(SD.Size proposedSize) => Host.Preferred(this, Inner);
        protected override void OnLayout(WF.LayoutEventArgs e) { base.OnLayout(e); Host.Arrange(this, Inner); }
    }

    /// <summary>A control holding one Content control, with Padding around it.</summary>
    public class Panel : Control
    {
        Control content;
        Padding padding;

        public Panel() : this(new PanelHost()) { }
        protected Panel(WF.Control host) : base(host) { }

        public Control Content
        {
            get => content;
            set
            {
                var host = ControlObject;
                host.SuspendLayout();
                if (content != null) host.Controls.Remove(content.ControlObject);
                content = value;
                if (content != null) host.Controls.Add(content.ControlObject);
                host.ResumeLayout(true);
            }
        }

        public Padding Padding
        {
            get => padding;
            set { padding = value; ((IHost)ControlObject).Inner = value.ToWF(); ControlObject.PerformLayout(); }
        }
    }

    public class GroupBox : Panel
    {
        public GroupBox() : base(new GroupHost()) { }
        public string Text { get => ControlObject.Text; set => ControlObject.Text = value; }
    }

    /// <summary>One cell of a TableRow: an Eto control, a WinForms control, or null (stretching empty space).</summary>
    public class TableCell
    {
        internal readonly WF.Control Native;
        public TableCell(Control control) { Native = control?.ControlObject; }
        TableCell(WF.Control control) { Native = control; }

        public static implicit operator TableCell(Control control) => control == null ? null : new TableCell(control);
        public static implicit operator TableCell(WF.Control control) => control == null ? null : new TableCell(control);
    }

    public class TableRow
    {
        internal readonly TableCell[] Cells;
        public TableRow(params TableCell[] cells) { Cells = cells ?? new TableCell[0]; }
    }

    /// <summary>A grid (WinForms TableLayoutPanel) sized to its cells. Columns holding a null cell,
    /// and rows of null cells only, take up the room left over.</summary>
    public class TableLayout : Control
    {
        sealed class RowCollection : Collection<TableRow>
        {
            readonly Action changed;
            public RowCollection(Action changed) { this.changed = changed; }
            protected override void InsertItem(int index, TableRow item) { base.InsertItem(index, item); changed(); }
            protected override void SetItem(int index, TableRow item) { base.SetItem(index, item); changed(); }
            protected override void RemoveItem(int index) { base.RemoveItem(index); changed(); }
            protected override void ClearItems() { base.ClearItems(); changed(); }
        }

        readonly WF.TableLayoutPanel table;
        Size spacing;
        Padding padding;

        public TableLayout() : base(new WF.TableLayoutPanel { AutoSize = true, AutoSizeMode = WF.AutoSizeMode.GrowAndShrink, Margin = WF.Padding.Empty })
        {
            table = (WF.TableLayoutPanel)ControlObject;
            Rows = new RowCollection(Rebuild);
        }

        public Collection<TableRow> Rows { get; }

        /// <summary>Gap between columns (Width) and between rows (Height).</summary>
        public Size Spacing { get => spacing; set { spacing = value; Rebuild(); } }

        public Padding Padding { get => padding; set { padding = value; table.Padding = value.ToWF(); } }

        void Rebuild()
        {
            table.SuspendLayout();
            table.Controls.Clear();
            table.ColumnStyles.Clear();
            table.RowStyles.Clear();
            int columns = Math.Max(1, Rows.Select(r => r.Cells.Length).DefaultIfEmpty(0).Max());
            var stretch = new bool[columns];
            table.ColumnCount = columns;
            table.RowCount = Math.Max(1, Rows.Count);
            for (int r = 0; r < Rows.Count; r++)
            {
                var cells = Rows[r].Cells;
                bool empty = cells.All(c => c?.Native == null);
                table.RowStyles.Add(empty ? new WF.RowStyle(WF.SizeType.Percent, 100) : new WF.RowStyle(WF.SizeType.AutoSize));
                for (int c = 0; c < cells.Length; c++)
                {
                    var native = cells[c]?.Native;
                    if (native == null) { stretch[c] |= !empty; continue; }
                    native.Margin = new WF.Padding(c > 0 ? spacing.Width : 0, r > 0 ? spacing.Height : 0, 0, 0);
                    native.Anchor = WF.AnchorStyles.Left | WF.AnchorStyles.Right;
                    if (native is WF.ComboBox combo) FitComboBox(combo);
                    table.Controls.Add(native, c, r);
                }
            }
            foreach (var s in stretch)
                table.ColumnStyles.Add(s ? new WF.ColumnStyle(WF.SizeType.Percent, 100) : new WF.ColumnStyle(WF.SizeType.AutoSize));
            table.ResumeLayout(true);
        }

        /// <summary>A WinForms ComboBox does not size itself: make it wide enough for its longest item.</summary>
        static void FitComboBox(WF.ComboBox combo)
        {
            int text = 0;
            foreach (var item in combo.Items) text = Math.Max(text, WF.TextRenderer.MeasureText(combo.GetItemText(item), combo.Font).Width);
            combo.Width = Math.Max(combo.Width, text + WF.SystemInformation.VerticalScrollBarWidth + 10);
        }
    }

    /// <summary>A TableLayout of one column filled row by row.</summary>
    public class DynamicLayout : TableLayout
    {
        public Size DefaultSpacing { get => Spacing; set => Spacing = value; }

        /// <summary>Adds a row holding the control; null adds a stretching empty row.</summary>
        public void Add(Control control) => Rows.Add(new TableRow(control));

        /// <summary>Adds a row laid out on its own (a nested table); null cells stretch.</summary>
        public void AddSeparateRow(params Control[] controls)
        {
            var row = new TableLayout { Spacing = DefaultSpacing };
            row.Rows.Add(new TableRow((controls ?? new Control[1]).Select(c => (TableCell)c).ToArray()));
            Add(row);
        }
    }
}
