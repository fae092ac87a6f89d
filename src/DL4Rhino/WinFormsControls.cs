/*
 * Dropdown items show Text but carry a Key, and the combo box reads and selects by that Key; the
 * group box and flow panel adjust sizing and spacing for layouts.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DL4Rhino;

namespace DL4Rhino
{
	public class ListItem    // used for dropdown lists
	{
		public String Text;
		public String Key;
		public override String ToString()
		{
			return Text;
		}
	}

	public class DropDown : ComboBox
	{
		public String SelectedKey
		{
			get
			{
				var li = SelectedItem as ListItem;
				if (li == null) return null;
				return li.Key;
			}
			// Scans Items in order and selects the first ListItem whose Key equals the value;
			// other item types are skipped, and with no match the current selection is left
			// unchanged.
			set
			{
				foreach (var o in Items)
				{
					var li = o as ListItem;
					if (li == null) continue;
					if (li.Key == value)
					{
						SelectedItem = li;
						return;
					}
				}
			}
		}
	}

	public class DLGroupBox : GroupBox         // looks better with layouts
	{
		public override Size GetPreferredSize(Size proposedSize)
		{
			Size s = base.GetPreferredSize(proposedSize);
			// Width is always 400 whatever is proposed; height is the base preferred height minus
			// 15.
			return new Size(400, s.Height - 15);
		}
	}

	public class DLLayout : FlowLayoutPanel    // looks better with dialogs
	{
		public DLLayout()
		{
			Padding = new Padding(5);
			AutoSize = true;
			Size = new Size(0, 0);
		}

		protected override Padding DefaultMargin { get { return new Padding(0); } }      // to counterract margin added by userControl   
	}
}
