/*
 * Base control for portfolio grids that run a DataGridView in virtual mode over a MyDataView. A
 * 200 ms GUI timer runs only while the control is active. Its Tick handler is empty and virtual,
 * and HandleGuiTimerTick is the shared routine that matches the grid's row count to the view and
 * repaints once m_UpdateNeeded is set. Cells are pulled from the view under a lock on its table.
 * Saved column settings are applied on first activation and read back from the grid before XML
 * save, and header clicks rebuild m_Sort, which the Sort property saves as one string.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Lanralin;
using Lanralin.Core;
using Lanralin.CoreClient;
using Solvelin.Ace.Messages;
using Solvelin.Ace.UI;
using Janus.Windows.GridEX;
using Solvelin.Ace;
using System.Drawing.Drawing2D;


namespace Solvelin.Ace.UI
{
	[TypeConverter(typeof(MziControlTypeConverter))]
	[MziControl("", "", "", MziControlUsage.NotUsed)]
	public class PortfolioDataGridViewBase : AceRTControlBase
	{
		#region Fields
		/// <summary>
		/// HandleGuiTimerTick does nothing while this is false and clears it after repainting;
		/// volatile makes reads see writes from other threads.
		/// </summary>
		protected volatile bool m_UpdateNeeded;
		protected System.Windows.Forms.Timer m_GuiTimer;
		/// <summary>
		/// Read through MyDataView's reversed indexer. Its Table is the lock shared by the tick,
		/// CellValueNeeded and the Sort setter.
		/// </summary>
		protected volatile MyDataView m_DataView;
		protected ItemInfoList m_ItemsInCluster = new ItemInfoList();
		protected List<AceHolding> m_AllDerivatives = new List<AceHolding>();
		protected DragSourceHelper m_DragSourceHelper;
		protected DataGridView m_DataGridView;
		protected Dictionary<string, DrawStyle> m_DataGridStyles = new Dictionary<string, DrawStyle>()
		{ {"GridColumnHeadersStyle", null}, {"RowCellStyle", null}
		,{"FilledOrderStyle", null},{"PartiallyFilledOrderStyle", null},{"BuyOrderStyle", null}
		,{"SellOrderStyle", null},{"OtherOrderStateStyle", null},{"PositiveValuesStyle", null}
		,{"NegativeValuesStyle", null},{"NormalTradeStyle", null}
		,{"OtherTradeStyle", null},{"UnfilledProgressBarColor", null}
		};
		protected ItemInfoList m_SelectedItems = new ItemInfoList();
		protected TorenAccount m_TorenAccount;
		/// <summary>
		/// Sort terms are stored as "Column ASC" or "Column DESC" in priority order, and the Sort
		/// property joins them into DataView.Sort syntax.
		/// </summary>
		private List<string> m_Sort = new List<string>();
		/// <summary>
		/// Column name that MatchColName compares against; it is set just before each FindIndex
		/// call.
		/// </summary>
		private string _colName;
		protected DataGridViewColumnSettings m_DataGridViewSettings = new DataGridViewColumnSettings();
		protected DataRowView m_RightClickedRow;
		private System.ComponentModel.IContainer components;
		#endregion

		#region Constructors
		public PortfolioDataGridViewBase()
		{
			InitializeComponent();
			// In the designer the control gets no timer and no drop support.
			if (InDesignMode)
			{
				return;
			}
			m_GuiTimer = new System.Windows.Forms.Timer();
			m_GuiTimer.Interval = 200;
			m_GuiTimer.Tick += new System.EventHandler(this.m_GuiTimer_Tick);
			this.AllowDrop = true;

		}
		#endregion

		#region Overrides 
		public override void OnClusterUpdate(ClusterUpdates updates)
		{
			base.OnClusterUpdate(updates);
		}

		protected void DataGridViewSetup(DataGridView dgv)
		{
			dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			dgv.MultiSelect = false;
			// In virtual mode the grid holds no values and each cell is fetched through
			// CellValueNeeded, so the grid only needs the right row count.
			dgv.VirtualMode = true;

			foreach (DataGridViewColumn col in dgv.Columns)
			{
				// Programmatic mode stops the grid from sorting itself; header clicks edit m_Sort
				// through dataGridView_ColumnHeaderMouseClick instead.
				col.SortMode = DataGridViewColumnSortMode.Programmatic;
			}

			dgv.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(dataGridView_ColumnHeaderMouseClick);
			dgv.CellValueNeeded += new DataGridViewCellValueEventHandler(dataGridView_CellValueNeeded);
			dgv.CellFormatting += new DataGridViewCellFormattingEventHandler(dataGridView_CellFormatting);
			dgv.SelectionChanged +=new EventHandler(dataGridView_SelectionChanged);
			// AdjustWidth, AdjustWidthWithoutHeaders and RightClickedRow skip their work while
			// this field is null.
			m_DataGridView = dgv;

		}

		public override void OnClusterItemsChanged()
		{
			if (Context == null) return;
			lock (m_ItemsInCluster)
			{
				m_ItemsInCluster = new ItemInfoList();

				// Distinct drops repeated items, and only items whose info is found and non-empty
				// are kept.
				foreach (Item item in Cluster.GetItems().Distinct())
				{
					ItemInfo info = CoreClient.GetItemInfo(item.Symbol);
					if (info != null && !info.IsEmpty)
					{
						m_ItemsInCluster.Add(info);
					}
				}
			}

			Logger.WriteVerbose("Class = {0}, Cluster length = {1} , Context = {2}", GetType().Name, m_ItemsInCluster.Count, Context == null ? "NULL" : Context.Symbol);

			m_AllDerivatives.Clear();
			// Only option and future series become holdings. Each par value is read for the
			// current context and falls back to 0 through GetDouble.
			foreach (ItemInfo info in m_ItemsInCluster.Where(x => x.ItemType == ItemType.OptionSeries || x.ItemType == ItemType.FutureSeries))
			{
				AceHolding holding = new AceHolding(info);
				holding.MorningParVal = GetDouble(info, "MorningParVal", Context);
				holding.CurrentParVal = GetDouble(info, "BuyAmount", Context);
				holding.SimParVal = GetDouble(info, "SimAmount", Context);
				m_AllDerivatives.Add(holding);
			}

			Logger.WriteVerbose("# of derivatives = {0}", m_AllDerivatives.Count());

			base.OnClusterItemsChanged();
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// DataGridViewBase
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Name = "DataGridViewBase";
			this.ResumeLayout(false);

		}

		protected void AdjustWidth()
		{
			if (m_DataGridView == null) return;
			m_DataGridView.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
		}

		protected void AdjustWidthWithoutHeaders()
		{
			if(m_DataGridView == null) return;
			m_DataGridView.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCellsExceptHeader);
		}

		protected virtual void dataGridView_SelectionChanged(object sender, EventArgs e)
		{
			foreach (DataGridViewCell cell in ((DataGridView)sender).SelectedCells)
			{
				// CommonDataGridStyles makes selection colours equal the normal ones, which hides
				// selection. In frozen columns, selected cells get swapped fore and back colours
				// instead.
				if (((DataGridView)sender).Columns[cell.ColumnIndex].Frozen)
				{
					((DataGridView)sender).Rows[cell.RowIndex].Cells[cell.ColumnIndex].Style = new DataGridViewCellStyle(((DataGridView)sender).RowsDefaultCellStyle)
					{
						SelectionForeColor = ((DataGridView)sender).RowsDefaultCellStyle.BackColor,
						SelectionBackColor = ((DataGridView)sender).RowsDefaultCellStyle.ForeColor
					};
				}
			}
		}

		protected virtual void dataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
		}

		protected void HandleGuiTimerTick(DataGridView dgv)
		{
			// Nothing happens until an update is flagged, a view exists and the grid has columns.
			if (!m_UpdateNeeded || m_DataView == null || dgv.Columns.Count == 0) return;

			//init screen buffer
			dgv.SuspendLayout();

			//update row count
			int rows;
			lock (m_DataView.Table)
			{
				
				// Example: a view of 12 rows and a grid of 10 give rows 2, so two rows are added.
				// A view of 8 and a grid of 10 give -2, so the grid is cleared and refilled with
				// 8. Virtual rows hold no data, so only the count matters, and the lock keeps
				// Count steady meanwhile.
				if ((rows = m_DataView.Count - dgv.Rows.Count) > 0)
				{
					dgv.Rows.Add(rows);

				}
				else if (rows < 0)
				{
					dgv.Rows.Clear();
					if (m_DataView.Count > 0)
					{
						dgv.Rows.Add(m_DataView.Count);

					}
				}
			}
			//draw screen
			m_DataGridView.Invalidate(m_DataGridView.DisplayRectangle);
			dgv.ResumeLayout(true);
			m_UpdateNeeded = false;

		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				m_GuiTimer.Tick -= new System.EventHandler(this.m_GuiTimer_Tick);
				m_UpdateNeeded = false;
			}
		}

		protected override void OnControlDeactivated()
		{
			base.OnControlDeactivated();
			// Inactive controls stop repainting; OnControlActivate turns the timer back on.
			m_GuiTimer.Enabled = false;
		}

		protected virtual void m_GuiTimer_Tick(object sender, EventArgs e)
		{
		}

		protected override void HandleDoubleClick(object sender, EventArgs e)
		{
		}

		public virtual ItemInfoList SelectedItems
		{
			get
			{
				return m_SelectedItems;
			}
			set
			{
				m_SelectedItems = value;
			}
		}

		[SaveAsElement()]
		[AceObject()]
		[DisplayName("עמודות")]
		[GlobalizedCategory()]
		[Saveable()]
		public virtual DataGridViewColumnSettings DataGridViewSettings
		{
			get
			{
				return m_DataGridViewSettings;
			}
		}

		//Saveable property to store order state between sessions
		[Saveable()]
		public string Sort
		{
			get
			{
				string result = string.Empty;
				// Joins terms with commas; for example, ["Qty DESC", "Price ASC"] gives "Qty
				// DESC,Price ASC".
				for (int i = 0; i < m_Sort.Count; i++)
				{
					if (i > 0) result += ","; 
					result += m_Sort[i];
				}
				return result;
			}
			set
			{
				// Splitting restores m_Sort, and an empty string yields one empty term that
				// MatchColName ignores. The view is sorted only if it already exists.
				string[] args = value.Split(',');
				m_Sort = new List<string>(args);
				if(m_Sort == null || m_DataView == null) return;
				lock (m_DataView.Table)
				{
					m_DataView.Sort = value;
				}
			}
		}


		protected override void OnContextChanged(Context newContext)
		{
			base.OnContextChanged(newContext);
		}

		protected override void OnControlActivate(bool firstTime)
		{
			base.OnControlActivate(firstTime);
			// Saved column layout is applied only on the first activation, after the base class
			// has run.
			if (firstTime)
			{
				SuspendLayout();

				if (m_DataGridView != null)
				{
					m_DataGridViewSettings.ApplyPropertiesToDataGridView(m_DataGridView);
				}

				ResumeLayout(true);
			}
			m_GuiTimer.Enabled = true;
		}

		public override void NotifyEvent(AceApplicationEventArgs args)
		{
			switch (args.EventType)
			{
				// A rebalance request ends here without reaching the base handler. The checks
				// below return early unless exactly one non-null item is found.
				case AceApplicationEventType.PortfolioRebalanceRequested:
					{
						ItemInfoList items = null;
						PortfolioDataGridViewBase pdgvb = args.EventData as PortfolioDataGridViewBase;
						AceRTControlBase  rtControl = args.EventData as AceRTControlBase;
						if (rtControl != null)
						{
							items = new ItemInfoList();
						}
						else
						{
							if (pdgvb != null)
							{
								items = pdgvb.SelectedItems;
							}
							else
							{
								return;
							}
						}

						if (items == null || items.Count != 1)
						{
							return;
						}

						Item theItem = items[0];
						if (theItem == null) return;

					}
					break;
				default:
					base.NotifyEvent(args);
					break;
			}
		}

		protected void CommonDataGridStyles(DataGridView dgv)
		{
			DrawStyle ds = GetDrawStyle();

			dgv.BackgroundColor = ds.BackColor;
			
			ds = GetDrawStyle("Grid", "ColumnHeadersStyle");
			dgv.ColumnHeadersDefaultCellStyle.BackColor = ds.BackColor;
			dgv.ColumnHeadersDefaultCellStyle.ForeColor = ds.ForeColor;
			dgv.ColumnHeadersDefaultCellStyle.Font = ds.Font;

			ds = GetDrawStyle("Grid", "RowCellStyle");
			DataGridViewCellStyle dgvCellStyle = MergeStyles(new DataGridViewCellStyle(dgv.RowsDefaultCellStyle), ds);
			// Selection colours equal the normal ones, so selected rows look unselected except in
			// frozen columns (see dataGridView_SelectionChanged).
			dgvCellStyle.SelectionBackColor = dgvCellStyle.BackColor;
			dgvCellStyle.SelectionForeColor = dgvCellStyle.ForeColor;
			dgv.RowsDefaultCellStyle = dgvCellStyle;
			dgv.Invalidate();
			
		}

		/// <summary>
		/// Rebuilds m_Sort from a header click. A plain click replaces all terms with this column's
		/// toggled term, Shift toggles or appends it, and Control removes it if present; other
		/// modifier mixes change nothing. Example: with m_Sort ["Price DESC"], a plain click on Qty
		/// gives ["Qty DESC"].
		/// </summary>
		protected void SetDataGridViewColumnSort(DataGridView dgv, DataGridViewCellMouseEventArgs e)
		{
			_colName = dgv.Columns[e.ColumnIndex].Name;
			int filterIndex = m_Sort.FindIndex(MatchColName);
			// An unsorted column starts from ASC, so its first toggle yields DESC.
			string sortStr = filterIndex != -1 ? m_Sort[filterIndex] : _colName + " ASC";

			if (Control.ModifierKeys == Keys.None)
			{
				m_Sort.Clear();
				m_Sort.Add(ToggleSortDirection(sortStr));
				return;
			}

			if (Control.ModifierKeys == Keys.Shift)
			{
				string filterToadd = ToggleSortDirection(sortStr);

				if (filterIndex != -1)
				{
					m_Sort[filterIndex] = filterToadd;
				}
				else
				{
					m_Sort.Add(filterToadd);
				}
			}

			if (Control.ModifierKeys == Keys.Control && filterIndex != -1)
			{
				m_Sort.RemoveAt(filterIndex);
			}
		}

		private void dataGridView_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			SetDataGridViewColumnSort((DataGridView)sender, e);
		    SetFilterAndSort();
			
		}
		/// <summary>
		/// The base version only repaints. It does not copy m_Sort into the view; overrides or the
		/// Sort setter do that.
		/// </summary>
		protected virtual void SetFilterAndSort()
		{
			m_DataGridView.Invalidate(m_DataGridView.DisplayRectangle);
		}

		/// <summary>
		/// Expects "name direction" with no space in the name, since args[1] must be the direction.
		/// Any direction that does not contain ASC toggles to ASC.
		/// </summary>
		private string ToggleSortDirection(string s)
		{
			string[] args = s.Split(' ');
			string sortDirection = args[1].Contains("ASC") ? " DESC" : " ASC";

			return args[0] + sortDirection;
		}
		private bool MatchColName(string s)
		{
			// Empty entries, such as the one Sort gets from an empty string, never match.
			if (string.IsNullOrEmpty(s)) return false;
			string[] args = s.Split(' ');
			if (args[0] == _colName)
				return true;
			else
				return false;
		}

		protected void SetDataGridViewSortGlyphs(DataGridView dgv)
		{
			foreach (DataGridViewColumn col in dgv.Columns)
			{
				col.HeaderCell.SortGlyphDirection = SortOrder.None;
			}

			foreach (string s in m_Sort)
			{
				string[] args = s.Split(' ');
				// ASC shows a descending glyph and DESC an ascending one, which matches
				// MyDataView's reversed rows. A malformed term stops the loop, leaving later
				// columns without glyphs.
				if (args.Length != 2) return;
				dgv.Columns[args[0]].HeaderCell.SortGlyphDirection = args[1].Contains("ASC") ? SortOrder.Descending : SortOrder.Ascending;
			}
		}

		protected virtual void dataGridView_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
		{
			// m_DataView must be set before the grid asks for cell values.
			lock (m_DataView.Table)
			{

				// Values are read only while the view has at least as many rows as the grid, so
				// every row index is in range; otherwise the cell stays unset until the next tick
				// fixes the count. DBNull shows as an empty string.
				if (m_DataView.Count >= ((DataGridView)sender).Rows.Count)
				{
					object res = GetDataViewValue((DataGridView)sender, e.RowIndex, e.ColumnIndex);
					if (res != DBNull.Value)
					{
						e.Value = res;
					}
					else
					{
						e.Value = string.Empty;
					}
				}
			}
		}

		protected object GetDataViewValue(DataGridView dgv, int row, int column)
		{
			// The grid row goes through MyDataView's reversed indexer, and grid column Names must
			// match table column names.
			return m_DataView[row][dgv.Columns[column].Name];
		}

		protected object GetDataViewValue(DataGridView dgv, int row, string column)
		{
			return m_DataView[row][column];
		}

		protected void SetBusyIndicator(bool busy)
		{
			try
			{
				MziArticle article = MziArticle.GetArticle(this);
				if (article == null) return;
				// Writes only on change; any failure is logged and swallowed.
				if (article.BusyIndicator != busy)
				{
					article.BusyIndicator = busy;
				}
			}
			catch (System.Exception ex)
			{
				Logger.AddToLogFile(ex.ToString());
				Logger.Flush();
			}
		}

		public override XmlElement GetXmlElement(XmlDocument doc, SaveableOption saveableOption)
		{
			if (m_DataGridView != null)
			{
				// Captures the current on-screen layout so the saved settings reflect the user's
				// changes.
				m_DataGridViewSettings = m_DataGridViewSettings.GetPropertiesFromDataGridView(m_DataGridView);
			}

			return base.GetXmlElement(doc, saveableOption);
		}

		protected void PortfolioControlDragSourceHelper_BeforeStartDrag(object sender, DragSourceHelperEventArgs e)
		{

			DataGridView sourceGrid = e.DragSource as DataGridView;
			if (sourceGrid == null) return;

			DataGridView.HitTestInfo hitTest = sourceGrid.HitTest(e.Location.X, e.Location.Y);
			// A drag starts only from a data cell; any other hit cancels it.
			if (hitTest.Type != DataGridViewHitTestType.Cell || hitTest.RowIndex < 0 || hitTest.RowIndex > sourceGrid.Rows.Count)
			{
				e.Cancel = true;
				return;
			}

			string sec = string.Empty;
			if (m_DataView.Table.Columns.Contains("SecCode"))
			{
				sec = (string)m_DataView[hitTest.RowIndex]["SecCode"];
			}
			// If both columns exist, SecCodeCol wins. The row index is mapped through the reversed
			// view.
			if (m_DataView.Table.Columns.Contains("SecCodeCol"))
			{
				sec = (string)m_DataView[hitTest.RowIndex]["SecCodeCol"];
			}

			string symbol = string.Format("solvelin:{0}", sec);
			ItemInfo info = CoreClient.GetItemInfo(symbol);

			// Without item info for the built symbol, the drag is cancelled.
			if (info == null)
			{
				e.Cancel = true;
				return;
			}
			e.Data = info;
			e.AllowedEffects = DragDropEffects.All;
		}

		protected decimal SecurityDisplayToNIS(ItemInfo item)
		{
			// Returns 1.0 for option and future series, and 0.01 for any other type or a null
			// item.
			if (item == null)
				return (decimal)0.01;
			if (item.ItemType == ItemType.OptionSeries || item.ItemType == ItemType.FutureSeries)
				return (decimal)1.0;
			else
				return (decimal)0.01;
		}

		public static DataGridViewCellStyle MergeStyles(DataGridViewCellStyle dgs, DrawStyle ds)
		{
			// A null style leaves the cell style unchanged; otherwise, selection colours follow
			// the normal colours.
			if (ds == null) return dgs;
			dgs.SelectionBackColor = dgs.BackColor = ds.BackColor;
			dgs.SelectionForeColor = dgs.ForeColor = ds.ForeColor;
			dgs.Font = ds.Font;
			return dgs;
		}

		public static void MergeStyles(GridEXFormatStyle gs, DrawStyle ds)
		{
			gs.BackColor = ds.BackColor;
			gs.ForeColor = ds.ForeColor;
			gs.Font = ds.Font;
		}

		public static void MergeStyles(Control target, DrawStyle ds)
		{
			target.BackColor = ds.BackColor;
			target.ForeColor = ds.ForeColor;
			target.Font = ds.Font;
		}

		public static void MergeStyles(TabPage target, DrawStyle ds)
		{
			target.BackColor = ds.BackColor;
			target.ForeColor = ds.ForeColor;
			target.Font = ds.Font;
		}
		#endregion
		#region Helpers

		public static double GetDouble(Item item, String field, Context context = null)
		{
			double retVal = 0;
			// The context symbol is passed when a context is given. A CoreError, or text that does
			// not parse, gives 0.
			object res = Lanralin.CoreClient.CoreClient.Instance.GetData(item.Symbol, field, context != null ? context.Symbol : null);
			if (res is CoreError)
				return 0;

			if (Double.TryParse((string)res, out retVal))
				return retVal;
			return 0;
		}
		#endregion
		#region Context Menu

		public bool DataGridViewHit
		{
			get
			{
				// True when the last menu opening hit a grid cell.
				if (m_RightClickedRow == null) return false;
				return true;
			}
		}
		#region context menu virtual overrides
		public override void ShowMenu(Control c, object obj, string component, Point at)
		{
			// Each ShowMenu overload records the row under the point first, so menu handlers can
			// read m_RightClickedRow.
			RightClickedRow(at);
			base.ShowMenu(c, obj, component, at);
		}
		public override void ShowMenu(string component, Point at)
		{
			RightClickedRow(at);
			base.ShowMenu(component, at);
		}
		protected override void ShowMenu(Point at)
		{
			RightClickedRow(at);
			base.ShowMenu(at);
		}
		public override void MenuClick(string component, string cmd, string parm)
		{
			// The two width commands run here, and every command still goes to the base handler.
			switch (cmd)
			{
				case "AdjustWidth":
					AdjustWidth();
					break;
				case "AdjustWidthWithoutHeaders":
					AdjustWidthWithoutHeaders();
					break;
			}
			base.MenuClick(component, cmd, parm);
		}
		#endregion
		private void RightClickedRow(Point at)
		{
			if (m_DataGridView == null)
			{
				m_RightClickedRow = null;
				return;
			}
			DataGridView.HitTestInfo hitTest = m_DataGridView.HitTest(at.X, at.Y);
			if (hitTest.Type == DataGridViewHitTestType.Cell)
			{
				// The grid row maps to the view through the reversed indexer, and the row is
				// selected so the menu target is visible. Points off a cell clear the row.
				m_RightClickedRow = m_DataView[hitTest.RowIndex];
				m_DataGridView.Rows[hitTest.RowIndex].Selected = true;
			}
			else m_RightClickedRow = null;
		}
		#endregion
	}
}
