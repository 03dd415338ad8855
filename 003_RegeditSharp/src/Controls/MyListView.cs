/*
 * Wraps the WinForms ListView so it follows a light or dark theme and lets a double click skip the
 * base control's own handling. WndProc sends WM_NOTIFY and its reflected form to WmNotify and
 * WmReflectNotify. Each handler returns whether the base procedure should be skipped and may
 * supply a replacement result, which is written after the base has run. SetTheme stores the theme
 * in _Theme, which the non-client header painting and the custom-draw handling read.
 * OnDrawColumnHeader reads ThemeUtils.CurrentTheme directly instead.
 */
using RegeditSharp.Shared;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using RegeditSharp.Utils;
using static RegeditSharp.Utils.ThemeUtils;

namespace RegeditSharp.Controls;

public class MyListView : ListView
{
	/// <summary>
	/// Field order and types follow the native header item layout, because a pointer to it arrives
	/// inside NMHEADER and is written in place.
	/// </summary>
	public struct HDITEM
	{
		public HDItemMask mask;

		public int cxy;

		public nint pszText;

		public nint hbm;

		public int cchTextMax;

		public int fmt;

		public nuint lParam;

		public int iImage;

		public int iOrder;

		public uint type;

		public nint pvFilter;

		public uint state;
	}

	[Flags]
	public enum HDItemFormat
	{
		SortDown = 0x200,
		SortUp = 0x400,
		HDF_BITMAP = 0x2000,
		HDF_IMAGE = 0x800,
		HDF_BITMAP_ON_RIGHT = 0x1000,
		HDF_STRING = 0x4000,
		HDF_CHECKBOX = 0x40,
		HDF_CHECKED = 0x80,
		HDF_FIXEDWIDTH = 0x100,
		HDF_SPLITBUTTON = 0x1000000,
	}

	[Flags]
	public enum HDItemMask : uint
	{
		Text = 0x2u,
		Format = 0x4u,
		Lparam = 0x8u,
		Bitmap = 0x10u,
		Image = 0x20u,
		Filter = 0x100u,
		State = 0x200u,
	}

	/// <summary>
	/// Header notification codes come in A/W pairs; WmNotify reacts only to ITEMCHANGINGW among the
	/// pairs.
	/// </summary>
	public enum HDN
	{
		FIRST = -300,
		ITEMCHANGINGA = -300,
		ITEMCHANGINGW = -320,
		ITEMCHANGEDA = -301,
		ITEMCHANGEDW = -321,
		ITEMCLICKA = -302,
		ITEMCLICKW = -322,
		ITEMDBLCLICKA = -303,
		ITEMDBLCLICKW = -323,
		DIVIDERDBLCLICKA = -305,
		DIVIDERDBLCLICKW = -325,
		BEGINTRACKA = -306,
		BEGINTRACKW = -326,
		ENDTRACKA = -307,
		ENDTRACKW = -327,
		TRACKA = -308,
		TRACKW = -328,
		GETDISPINFOA = -309,
		GETDISPINFOW = -329,
		BEGINDRAG = -310,
		ENDDRAG = -311,
		FILTERCHANGE = -312,
		FILTERBTNCLICK = -313,
		BEGINFILTEREDIT = -314,
		ENDFILTEREDIT = -315,
		ITEMSTATEICONCLICK = -316,
		ITEMKEYDOWN = -317,
		DROPDOWN = -318,
		OVERFLOWCLICK = -319
	}

	private struct ItemState
	{
		public LVS lvis;

		public LVIS mask;
	}

	public enum LVIS
	{
		LVIS_FOCUSED = 0x1,
		LVIS_SELECTED = 0x2,
		LVIS_CUT = 0x4,
		LVIS_DROPHILITED = 0x8,
		LVIS_GLOW = 0x10,
		LVIS_ACTIVATING = 0x20,
		LVIS_OVERLAYMASK = 0xF00,
		LVIS_STATEIMAGEMASK = 0xF000,
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct LVITEM
	{
		public int mask;

		public int iItem;

		public int iSubItem;

		public int state;

		public int stateMask;

		public string pszText;

		public int cchTextMax;

		public int iImage;

		public nint lParam;

		public int iIndent;

		public int iGroupId;

		public int cColumns;

		public nint puColumns;
	}

	/// <summary>
	/// Same bits as LVIS without the overlay and state-image masks; SetItemState sends these values
	/// as the item's state.
	/// </summary>
	public enum LVS
	{
		LVIS_FOCUSED = 0x1,
		LVIS_SELECTED = 0x2,
		LVIS_CUT = 0x4,
		LVIS_DROPHILITED = 0x8,
		LVIS_GLOW = 0x10,
		LVIS_ACTIVATING = 0x20,
	}

	public enum LVSIL
	{
		NORMAL,
		SMALL,
		STATE,
		GROUPHEADER
	}

	private enum LVS_EX : uint
	{
		GRIDLINES = 0x1u,
		SUBITEMIMAGES = 0x2u,
		CHECKBOXES = 0x4u,
		TRACKSELECT = 0x8u,
		HEADERDRAGDROP = 0x10u,
		FULLROWSELECT = 0x20u,
		ONECLICKACTIVATE = 0x40u,
		TWOCLICKACTIVATE = 0x80u,
		FLATSB = 0x100u,
		REGIONAL = 0x200u,
		INFOTIP = 0x400u,
		UNDERLINEHOT = 0x800u,
		UNDERLINECOLD = 0x1000u,
		MULTIWORKAREAS = 0x2000u,
		LABELTIP = 0x4000u,
		BORDERSELECT = 0x8000u,
		DOUBLEBUFFER = 0x10000u,
		HIDELABELS = 0x20000u,
		SINGLEROW = 0x40000u,
		SNAPTOGRID = 0x80000u,
		SIMPLESELECT = 0x100000u,
		JUSTIFYCOLUMNS = 0x200000u,
		TRANSPARENTBKGND = 0x400000u,
		TRANSPARENTSHADOWTEXT = 0x800000u,
		AUTOAUTOARRANGE = 0x1000000u,
		HEADERINALLVIEWS = 0x2000000u,
		AUTOCHECKSELECT = 0x8000000u,
		AUTOSIZECOLUMNS = 0x10000000u,
		COLUMNSNAPPOINTS = 0x40000000u,
		COLUMNOVERFLOW = 0x80000000u
	}

	private enum NM
	{
		FIRST = 0,
		CLICK = -2,
		RCLICK = -5,
		DBLCLK = -3,
		RDBLCLK = -6,
		CUSTOMDRAW = -12
	}

	/// <summary>
	/// Read by casting a WM_NOTIFY lParam, so the layout must stay a prefix-compatible extension of
	/// NMHDR.
	/// </summary>
	public struct NMHEADER
	{
		public MyVirtualTreeView.User32.NMHDR nmhdr;

		public int iItem;

		public int iButton;

		public unsafe HDITEM* pitem;
	}

	private const int WM_MEASUREITEM = 44;

	private const int WM_PAINT = 15;

	private const int WM_NCPAINT = 133;

	private const int LVM_FIRST = 4096;

	private const int LVM_SETEXTENDEDLISTVIEWSTYLE = 4150;

	private const int LVM_GETEXTENDEDLISTVIEWSTYLE = 4151;

	private const int LVM_SETICONSPACING = 4149;

	private const int WM_NOTIFY = 78;

	private const int WM_USER = 1024;

	private const int WM_REFLECT = 8192;

	private const int REFLECT_NOTIFY = 8270;

	private const int WM_CHANGEUISTATE = 295;

	private const int UIS_SET = 1;

	private const int UISF_HIDEFOCUS = 1;

	private const int LVM_GETBKCOLOR = 4096;

	private const int LVM_SETBKCOLOR = 4097;

	private const int LVM_GETIMAGELIST = 4098;

	private const int LVM_SETIMAGELIST = 4099;

	private const int LVM_SETITEMSTATE = 4139;

	public const int LVM_GETHEADER = 4127;

	public const int HDM_FIRST = 4608;

	public const int HDM_GETITEM = 4619;

	public const int HDM_SETITEM = 4620;

	public const int HDM_SETIMAGELIST = 4616;

	/// <summary>
	/// Read only in OnHandleCreated, so changing it after the handle exists has no effect until the
	/// handle is recreated.
	/// </summary>
	public bool IsShowFocusRectangle { get; set; } = true;

	/// <summary>
	/// Also read only in OnHandleCreated; SetTheme can still be called directly.
	/// </summary>
	public bool IsWindowsTheme { get; set; } = true;

	/// <summary>
	/// Used by the dark header painting and overwritten by every SetTheme call.
	/// </summary>
	public Color HeaderBackColor { get; set; } = SystemColors.Control;

	public Color HeaderForeColor { get; set; } = Color.Black;

	[Browsable(true)]
	public bool IsCheckWhenDoubleClick { get; set; } = true;

	private Theme _Theme = Theme.Light;

	private nint _HeaderHandle;

	private IContainer components;

	public MyListView()
	{
	}

	public MyListView(IContainer container) : this()
	{
		container.Add(this);
	}

	public event EventHandler<EventArgs> BeforeApplyTheme;

	public event EventHandler<EventArgs> AfterApplyTheme;

	[DllImport("user32.dll", CharSet = CharSet.Auto)]
	public static extern nint SendMessage(nint hWnd, uint Msg, nuint wParam, nuint lParam);

	[DllImport("user32.dll", CharSet = CharSet.Auto)]
	private static extern nint SendMessage(nint hWnd, uint Msg, nint wParam, ref LVITEM lParam);

	[DllImport("user32.dll", CharSet = CharSet.Auto)]
	public static extern nint SendMessage(nint hWnd, uint Msg, nint wParam, nint lParam);

	protected override void OnHandleCreated(EventArgs e)
	{
		base.OnHandleCreated(e);
		if (IsWindowsTheme)
		{
			SetTheme(ThemeUtils.CurrentTheme);
		}
		DoubleBuffered = true;
		if (!IsShowFocusRectangle)
		{
			// WM_CHANGEUISTATE with MakeLong(1, 1) = 1 | 65536 = 65537, that is UIS_SET in the low
			// word and UISF_HIDEFOCUS in the high word.
			SendMessage(base.Handle, 295u, new UIntPtr((uint)MakeLong(1, 1)), UIntPtr.Zero);
		}
	}

	/// <summary>
	/// BeforeApplyTheme fires before any value changes and AfterApplyTheme after all colours are
	/// set, so handlers can save or override them. Any theme other than Light takes the dark visual
	/// style and colours.
	/// </summary>
	internal void SetTheme(Theme pTheme)
	{
		_Theme = pTheme;
		BeforeApplyTheme?.Invoke(this, EventArgs.Empty);
		string text = ((pTheme == Theme.Light) ? "Explorer" : "DarkMode_Explorer");
		PInvoke.SetWindowTheme(base.Handle, text, null);
		BackColor = ThemeUtils.GetColor(pTheme, SystemColors.Window, Color.FromArgb(32, 32, 32));
		ForeColor = ThemeUtils.GetColor(pTheme, SystemColors.WindowText, Color.White);
		HeaderBackColor = ThemeUtils.GetColor(pTheme, SystemColors.Window, Color.FromArgb(32, 32, 32));
		HeaderForeColor = ThemeUtils.GetColor(pTheme, SystemColors.WindowText, Color.White);
		AfterApplyTheme?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Both halves go through IntLoWord, so each is limited to 0..32767; a bit 15 set in the input
	/// is dropped.
	/// </summary>
	private int MakeLong(int wLow, int wHigh)
	{
		short num = IntLoWord(wLow);
		short num2 = IntLoWord(wHigh);
		int num3 = 65536 * num2;
		return num | num3;
	}

	private short IntLoWord(int word)
	{
		return (short)(word & 0x7FFF);
	}

	private unsafe void HdnBeginDrag(NMHEADER* nmhd)
	{
	}

	private unsafe void HdnFilterBtnClick(NMHEADER* nmhd)
	{
	}

	/// <summary>
	/// Sets HDF_BITMAP_ON_RIGHT (4096) when AlignIconToRight is true. 16777408 always adds
	/// HDF_SPLITBUTTON | HDF_CHECKED | HDF_CHECKBOX (0x1000000 + 0x80 + 0x40) to the pending item
	/// format.
	/// </summary>
	private unsafe void HdnItemChanging(NMHEADER* nmhd)
	{
		if (AlignIconToRight)
		{
			nmhd->pitem->fmt |= 4096;
		}
		nmhd->pitem->fmt |= 16777408;
	}

	public bool AlignIconToRight { get; set; }

	private unsafe bool WmReflectNotify(ref Message m)
	{
		bool result = false;
		MyVirtualTreeView.User32.NMHDR* ptr = (MyVirtualTreeView.User32.NMHDR*)(void*)m.LParam;
		NMHEADER* ptr2 = (NMHEADER*)(void*)m.LParam;
		// -3 is NM.DBLCLK. Returning true keeps the base ListView from seeing the notification,
		// and the double-click event is raised here instead, with the cursor position in client
		// coordinates.
		if (ptr->code == -3 && !IsCheckWhenDoubleClick)
		{
			result = true;
			OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, PointToClient(Cursor.Position).X, PointToClient(Cursor.Position).Y, 0));
		}
		return result;
	}

	/// <summary>
	/// Only paints in the dark theme. It fills the header strip to the right of the last column
	/// directly on the header window, starting at the sum of the column widths. For example,
	/// columns 100 and 150 wide give x = 250, or 0 with no columns. The width and height are padded
	/// well past the control so the whole leftover strip is covered.
	/// </summary>
	private void DrawNonClientHeader()
	{
		if (_Theme != Theme.Dark)
		{
			return;
		}
		using Graphics graphics = Graphics.FromHwnd(HeaderHandle);
		Rectangle rect = new Rectangle(new Point((base.Columns?.Cast<ColumnHeader>().Sum((ColumnHeader a) => a.Width)) ?? 0, 0), new Size(base.Width + 3200, Font.Height + 50));
		using SolidBrush brush = new SolidBrush(HeaderBackColor);
		graphics.FillRectangle(brush, rect);
	}

	private unsafe bool WmNotify(ref Message m, out int? overrideResult)
	{
		overrideResult = null;
		bool result = false;
		MyVirtualTreeView.User32.NMHDR* ptr = (MyVirtualTreeView.User32.NMHDR*)(void*)m.LParam;
		NMHEADER* ptr2 = (NMHEADER*)(void*)m.LParam;
		switch ((HDN)ptr->code)
		{
			case HDN.ITEMCHANGINGW:
				HdnItemChanging(ptr2);
				break;
			case HDN.FILTERBTNCLICK:
				HdnFilterBtnClick(ptr2);
				break;
			case HDN.BEGINDRAG:
				HdnBeginDrag(ptr2);
				break;
			// NM.CUSTOMDRAW (-12) shares the code space with HDN, so it is matched through a cast.
			case (HDN)NM.CUSTOMDRAW:
				{
					MyVirtualTreeView.ComCtl32.NMCUSTOMDRAW* ptr3 = (MyVirtualTreeView.ComCtl32.NMCUSTOMDRAW*)(void*)m.LParam;
					if (ptr3->dwDrawStage == MyVirtualTreeView.ComCtl32.CDDS.PREPAINT)
					{
						// Result stays false here, so the base still runs, and WndProc then
						// replaces its answer with 48.
						if (_Theme == Theme.Dark)
						{
							overrideResult = 48;
						}
					}
					else if (ptr3->dwDrawStage == MyVirtualTreeView.ComCtl32.CDDS.POSTPAINT)
					{
						// The leftover header area is repainted after the header finishes drawing.
						// True skips the base procedure for this stage.
						DrawNonClientHeader();
						result = true;
					}
					break;
				}
		}
		return result;
	}

	/// <summary>
	/// Sends LVM_SETIMAGELIST with the list type as wParam and the image list handle as lParam.
	/// </summary>
	public void SetImageList(LVSIL pLVSIL, nint himl)
	{
		SendMessage(base.Handle, 4099u, new IntPtr((int)pLVSIL), himl);
	}

	public void SetItemState(int itemIndex, LVS pLVIS, LVIS pMask)
	{
		// Only state and stateMask are filled; the item index travels as wParam of
		// LVM_SETITEMSTATE.
		LVITEM lParam = new LVITEM
		{
			state = (int)pLVIS,
			stateMask = (int)pMask
		};
		SendMessage(base.Handle, 4139u, new IntPtr(itemIndex), ref lParam);
	}

	protected override void WndProc(ref Message m)
	{
		bool flag = false;
		int? overrideResult = null;
		switch (m.Msg)
		{
			// LVM_SETIMAGELIST and WM_MEASUREITEM (44) only break, so they reach the base
			// procedure unchanged.
			case 4099:
				break;
			case 8270:
				flag = WmReflectNotify(ref m);
				break;
			case 78:
				flag = WmNotify(ref m, out overrideResult);
				break;
			// 515 is WM_LBUTTONDBLCLK. When double clicks should not toggle checks, the double click
			// event is raised here with the cursor position in client coordinates, and the base
			// ListView never sees the message; otherwise the base handles it.
			case 515:
				if (IsCheckWhenDoubleClick) break;
				OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, PointToClient(Cursor.Position).X, PointToClient(Cursor.Position).Y, 0));
				flag = true;
				break;
			case 44:
				break;
			case 15:
			case 133:
				// The strip is painted both before and after the base paint, so it stays covered
				// whatever the base draws. flag is set because base.WndProc has already run once.
				DrawNonClientHeader();
				base.WndProc(ref m);
				flag = true;
				DrawNonClientHeader();
				break;
		}
		if (!flag)
		{
			base.WndProc(ref m);
		}
		// Applied after base.WndProc so the base's own result cannot overwrite it.
		if (overrideResult.HasValue)
		{
			m.Result = (IntPtr)overrideResult.Value;
		}
	}

	public nint HeaderHandle
	{
		get
		{
			// Cached after the first non-zero answer to LVM_GETHEADER; a zero answer is asked
			// again on the next read.
			if (_HeaderHandle == IntPtr.Zero)
			{
				_HeaderHandle = SendMessage(base.Handle, 4127u, (nint)0, (nint)0);
			}
			return _HeaderHandle;
		}
	}

	protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
	{
		base.OnDrawColumnHeader(e);
		// Follows the global ThemeUtils.CurrentTheme, not _Theme, so a control themed through
		// SetTheme alone can disagree here.
		bool drawDefault = ThemeUtils.CurrentTheme == Theme.Light;
		e.DrawDefault = drawDefault;
		if (e.DrawDefault)
		{
			return;
		}
		Rectangle subItemRect = e.Bounds;
		using (SolidBrush brush = new SolidBrush(HeaderBackColor))
		{
			e.Graphics.FillRectangle(brush, subItemRect);
		}
		// Text is inset by 2 logical units, scaled to device pixels, from the left edge of the
		// header cell.
		int num = RegistryEditorForm.LogicalToDeviceUnits(2);
		subItemRect.X += num;
		subItemRect.Width -= num;
		TextRenderer.DrawText(e.Graphics, e.Header.Text, e.Font, subItemRect, HeaderForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis);
		using Pen pen = new Pen(Constants.ActiveBorderDarkHeader);
		// Draws a separator on the cell's last pixel column; for X = 0 and Width = 100 it is drawn
		// at x = 99.
		int num2 = e.Bounds.X + e.Bounds.Width - 1;
		e.Graphics.DrawLine(pen, (float)num2, (float)e.Bounds.Y, (float)num2, (float)(e.Bounds.Y + e.Bounds.Height));
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	public bool IsCurrentlyEditing { get; set; }

	protected override void OnBeforeLabelEdit(LabelEditEventArgs e)
	{
		// Set before base raises BeforeLabelEdit, so handlers already see the flag as true.
		IsCurrentlyEditing = true;
		base.OnBeforeLabelEdit(e);
		// A cancelled edit never reaches AfterLabelEdit, so the flag is cleared here.
		if (e.CancelEdit) IsCurrentlyEditing = false;
	}

	protected override void OnAfterLabelEdit(LabelEditEventArgs e)
	{
		base.OnAfterLabelEdit(e);
		// Cleared after the base so AfterLabelEdit handlers still see the edit as in progress.
		IsCurrentlyEditing = false;
	}

	private void InitializeComponent()
	{
		components = new System.ComponentModel.Container();
	}
}
