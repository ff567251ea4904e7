/*
 * Hosts the WPF parameter tree in a floating control and connects it to the shared
 * ParamTreeHelper. WPF mouse and drag-feedback events are turned into WinForms events, drags carry
 * the parameter under the pointer, and value edits go back to the helper. Refresh requests only
 * set flags; the GUI timer performs the rebind later, when no edit box or combo is in use. A right
 * mouse-up records the user parameter under the cursor, and MenuClick then defines, edits or
 * deletes parameters before clearing that selection. The control registers with the helper and the
 * application event in its constructor and drops both in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using MouseButton = System.Windows.Input.MouseButton;

using Lanralin;
using Lanralin.Core;
using Lanralin.CoreClient;
using Solvelin.Ace;
using Solvelin.Ace.UI;
using Solvelin.Ace.Util;



namespace Solvelin.Ace.UI
{
	/// <summary>
	/// A control that allows to examine and modify parameters within a ACE layout.
	/// </summary>
	[DrawnPanelOrder(-5)]
	[MziControl("פרמטר", "הגדרת פרמטרים",
		"ParamChooser.png",
		MziControlUsage.Floating)]
	[System.ComponentModel.TypeConverter(typeof(MziControlTypeConverter))]
	[ObjectBrowserUsage(ObjectBrowserUsage.None)]
	[AceBridge(AceBridgeType.None)]
	public partial class ParamChooser : AceRTControlBase, IParamTreeListener
	{
		/// <summary>
		/// Font size limits: the FontSize setter ignores values outside them, and the font commands
		/// stop at them.
		/// </summary>
		private const float MinFontSize = 6.0f;
		private const float MaxFontSize = 40.0f;
		private AceSimpleCommand m_IncFontCommand;
		private AceSimpleCommand m_DecFontCommand;
		private ParamTreeHelper m_ParamTreeHelper;
		private DragSourceHelper m_ParamDragSourceHelper;
		/// <summary>
		/// Set by RefreshParamsTree and cleared by HandleGuiTimer once the rebind runs;
		/// m_TotalRefresh says whether that rebind also expands the main tree.
		/// </summary>
		private volatile bool m_NeedRefresh = false;
		private volatile bool m_TotalRefresh = false;
		private string m_SelectedParamName;
		private string m_SelectedParamId;

		public ParamChooser()
		{
			InitializeComponent();

			// In the designer the control stops after building its parts, so it neither registers
			// with the helper nor subscribes to events.
			if (InDesignMode)
				return;
			m_ParamTreeHelper = ParamTreeHelper.Instance;
			ParamTreeHelper.Instance.RegisterUser(this);

			AceBase.Application.AceApplicationEvent += HandleAceApplicationEvent;

			// Both commands name UpdateFontSize; the trailing true or false matches its increase
			// parameter.
			m_IncFontCommand = new AceSimpleCommand(Locale.GetString("הגדל גופן"), "Solvelin.Ace.UI.Resources.fontincrease.png;Mzi", this,
				"UpdateFontSize", true);
			m_DecFontCommand = new AceSimpleCommand(Locale.GetString("הקטן גופן"), "Solvelin.Ace.UI.Resources.fontdecrease.png;Mzi", this,
				"UpdateFontSize", false);

			ApplySkin();

			paramTree1.ParameterValueChanged += HandleParameterValueChanged;
			paramTree1.ParamLabelMouseDown += HandleParamTree1ParamLabelMouseDown;
			paramTree1.ParamLabelMouseUp += HandleParamTree1ParamLabelMouseUp;
			paramTree1.MouseMove += HandleParamTree1MouseMove;
			paramTree1.MouseLeave += HandleParamTree1MouseLeave;
			paramTree1.MouseUp += HandleParamTree1MouseUp;
			paramTree1.MouseDown += HandleParamTree1MouseDown;
			paramTree1.GiveFeedback += HandleParamTree1GiveFeedback;

			m_ParamDragSourceHelper = new DragSourceHelper(this);
			m_ParamDragSourceHelper.BeforeStartDrag += HandleParamDragSourceHelperBeforeStartDrag; 

		}

		public override string Caption
		{
			get { return string.Empty; }
		}

		private void HandleParamTree1MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Positions come from Cursor.Position, which is in screen coordinates, so each
			// forwarded event carries the pointer's screen location rather than a point relative
			// to the tree.
			this.OnMouseDown(new System.Windows.Forms.MouseEventArgs(
				GetMouseButtons(e.LeftButton, e.RightButton, e.MiddleButton),
				e.ClickCount, Cursor.Position.X, Cursor.Position.Y, 0));
		}

		private void HandleParamTree1GiveFeedback(object sender, System.Windows.GiveFeedbackEventArgs e)
		{
			// The WPF effects are not passed on; the WinForms event always reports all effects.
			this.OnGiveFeedback(new System.Windows.Forms.GiveFeedbackEventArgs(DragDropEffects.All, e.UseDefaultCursors));
		}

		private void HandleParamTree1MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			MouseButtons mb = MouseButtons.None;
			// On mouse up the released button is no longer pressed, so ChangedButton is used to
			// name it; the right-button check in OnMouseUp depends on this.
			switch (e.ChangedButton)
			{
				case MouseButton.Left:
					mb = MouseButtons.Left;
					break;
				case MouseButton.Right:
					mb = MouseButtons.Right;
					break;
				case MouseButton.Middle:
					mb = MouseButtons.Middle;
					break;
				case MouseButton.XButton1:
					mb = MouseButtons.XButton1;
					break;
				case MouseButton.XButton2:
					mb = MouseButtons.XButton2;
					break;
			}
			var mea = new MouseEventArgs(mb, e.ClickCount, Cursor.Position.X, Cursor.Position.Y, 0);
			this.OnMouseUp(mea);
		}

		private MouseButtons GetMouseButtons(System.Windows.Input.MouseButtonState leftButton,
											 System.Windows.Input.MouseButtonState rightButton,
											 System.Windows.Input.MouseButtonState middleButton)
		{
			MouseButtons buttons = MouseButtons.None;
			// Each pressed WPF button adds its flag, so left and right held together give Left |
			// Right; X buttons are not reported.
			if (rightButton == System.Windows.Input.MouseButtonState.Pressed)
				buttons |= MouseButtons.Right;
			if (leftButton == System.Windows.Input.MouseButtonState.Pressed)
				buttons |= MouseButtons.Left;
			if (middleButton == System.Windows.Input.MouseButtonState.Pressed)
				buttons |= MouseButtons.Middle;
			return buttons;
		}

		private void HandleParamTree1MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			this.OnMouseLeave(e);
		}

		private void HandleParamTree1MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			this.OnMouseMove(new MouseEventArgs(
				GetMouseButtons(e.LeftButton, e.RightButton, e.MiddleButton),
				1, System.Windows.Forms.Cursor.Position.X,
				System.Windows.Forms.Cursor.Position.Y, 0));
		}

		private void HandleParamTree1ParamLabelMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.OnMouseDown(new System.Windows.Forms.MouseEventArgs(
				GetMouseButtons(e.LeftButton, e.RightButton, e.MiddleButton),
			   e.ClickCount, Cursor.Position.X, Cursor.Position.Y, 0));
		}

		private void HandleParamTree1ParamLabelMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.OnMouseUp(new System.Windows.Forms.MouseEventArgs(
				GetMouseButtons(e.LeftButton, e.RightButton, e.MiddleButton),
				e.ClickCount, System.Windows.Forms.Cursor.Position.X,
				System.Windows.Forms.Cursor.Position.Y, 0));
		}

		void HandleParamDragSourceHelperBeforeStartDrag(object sender, DragSourceHelperEventArgs e)
		{
			string paramId;
			string category;
			string name;
			// With nothing under the drag start point the drag is cancelled; otherwise the data
			// object holds the parameter's category, id and name, keyed by the AceParamArguments
			// type.
			if (!paramTree1.GetParamIdUnder(e.Location, out category, out paramId, out name))
			{
				e.Cancel = true;
				return;
			}

			DataObject data = new DataObject();
			data.SetData(typeof(AceParamArguments), new AceParamArguments(category, paramId, name));
			e.Data = data;
		}

		private void HandleParameterValueChanged(object sender, ParameterChangedEventArgs e)
		{
			m_ParamTreeHelper.OnParameterValueChanged(e.ChangedParameterId, true);
		}

		#region Refresh
		/// <summary>
		/// Marks the parameters tree as needing a refresh on the next GUI timer tick.
		/// </summary>
		/// <param name="totalRefresh">
		/// <see langword="true"/> to also expand the main tree after the refresh.
		/// </param>
		public void RefreshParamsTree(bool totalRefresh)
		{
			// A pending total refresh is never downgraded: after RefreshParamsTree(true), a call
			// with false returns here, while a call with false followed by one with true ends as
			// total.
			if (m_NeedRefresh && m_TotalRefresh)
				return;
			m_NeedRefresh = true;
			m_TotalRefresh = totalRefresh;
		}

		private void RefreshTree(bool totalRefresh)
		{
			paramTree1.RefreshBinding();
			if (totalRefresh)
			{
				paramTree1.ExpandMainTree();
			}
		}

		protected override void HandleGuiTimer(object sender, EventArgs e)
		{
			base.HandleGuiTimer(sender, e);
			// Requests wait while the control is inactive or disposed; the flags stay set, so a
			// later tick performs them.
			if (!m_NeedRefresh || !ActiveStatus || this.IsDisposed)
				return;

			// The rebind is put off while the user is typing in a box or has a combo open, so the
			// refresh does not disturb that edit.
			if (paramTree1.IsTextBoxFocused || paramTree1.IsComboOpen)
				return;
			
			m_NeedRefresh = false;
			// The flags are cleared before the rebind, so a request made during it is kept for the
			// next tick.
			bool totalRefresh = m_TotalRefresh;
			m_TotalRefresh = false;
			RefreshTree(totalRefresh);
		}

		#endregion

		private void HandleAceApplicationEvent(object sender, AceApplicationEventArgs e)
		{
			if (e.EventType != AceApplicationEventType.BeforeShowContextMenu)
				return;

			var target = e.EventData as DrawnPanel;
			// Only a context menu on the panel holding this control focuses the tree.
			if (DrawnPanel.GetDrawnPanel(this) == target)
			{
				paramTree1.Focus();
			}
		}

		private void ParamChooser_Load(object sender, EventArgs e)
		{
			paramTree1.DataContext = this.m_ParamTreeHelper.ParametersTreeXml;
		}

		private void DefineParam()
		{
			ParameterEditor.Create(m_ParamTreeHelper);
		}

		private void DeleteParam(string paramId)
		{
			m_ParamTreeHelper.DeleteUserParam(paramId);
		}

		private void EditParam(string paramId)
		{
			ParameterEditor.Edit(m_ParamTreeHelper, paramId);
		}

		private void ApplySkin()
		{
			DrawStyle style = GetDrawStyle();
			this.paramTree1.BackColor = style.BackColor;
			this.paramTree1.ForeColor = style.ForeColor;
			this.paramTree1.ParamFont = style.Font;

			base.BackColor = style.BackColor;
			base.ForeColor = style.ForeColor;
			base.Font = style.Font;


			// Named styles then override the tree, list and value-kind colours; some of these
			// supply only a foreground colour.
			style = GetDrawStyle("ParamTree");
			this.paramTree1.ParamTreeBackColor = style.BackColor;
			this.paramTree1.ParamTreeForeColor = style.ForeColor;

			style = GetDrawStyle("ParamList");
			this.paramTree1.ParamListBackColor = style.BackColor;
			this.paramTree1.ParamListForeColor = style.ForeColor;

			style = GetDrawStyle("UserValue");
			this.paramTree1.UserColor = style.ForeColor;
			this.paramTree1.UserBrushBackground = style.BackColor;

			style = GetDrawStyle("BursaValue");
			this.paramTree1.BursaColor = style.ForeColor;
			this.paramTree1.BursaBackgroundColor = style.BackColor;

			style = GetDrawStyle("BrokerValue");
			this.paramTree1.BrokerColor = style.ForeColor;

			style = GetDrawStyle("DownValue");
			this.paramTree1.DownColor = style.ForeColor;

			style = GetDrawStyle("DefaultValue");
			this.paramTree1.DefaultColor = style.ForeColor;
		}

		[Saveable]
		public double FontSize
		{
			get
			{
				return paramTree1.FontSize;
			}
			set
			{
				// Values outside 6 to 40 are ignored without error, and the current size is kept.
				if (value < MinFontSize || value > MaxFontSize)
					return;
				SetFontSize(value);
			}
		}

		private void SetFontSize(double size)
		{
			// An unchanged size returns early, so OnPropertyChanged fires and the commands are
			// re-enabled or disabled only on a real change.
			if (paramTree1.FontSize == size)
				return;
			paramTree1.FontSize = size;
			// A command is disabled once its limit is reached.
			m_DecFontCommand.Enabled = size > MinFontSize;
			m_IncFontCommand.Enabled = size < MaxFontSize;
			OnPropertyChanged();
		}

		private void UpdateFontSize(bool increase)
		{
			double size = paramTree1.FontSize;
			// Steps by one: 12 becomes 13 or 11, while at 40 an increase leaves 40, and
			// SetFontSize then returns without a change.
			if (increase && size < MaxFontSize)
			{
				++size;
			}
			else if (!increase && size > MinFontSize)
			{
				--size;
			}
			SetFontSize(size);
		}

		[AceCommand("איפוס", "Solvelin.Ace.UI.Resources.reset.png;Mzi")]
		private void Reset()
		{
			m_ParamTreeHelper.Reset();
		}

		protected override void OnSkinChanged()
		{
			base.OnSkinChanged();
			ApplySkin();
		}

		public override List<ICommand> GetCurrentCommands(object caller)
		{
			return null;
		}

		protected override void HandleDoubleClick(object sender, EventArgs e)
		{
		   //do nothing
		}

		/// <summary>
		/// Name of the selected parameter
		/// </summary>
		private string SelectedParamName
		{
			get { return m_SelectedParamName; }
			set { m_SelectedParamName = value; }
		}

		/// <summary>
		/// Id of the selected parameter
		/// </summary>
		private string SelectedParamId
		{
			get { return m_SelectedParamId; }
			set { m_SelectedParamId = value; }
		}

		/// <summary>
		/// True when there is User Param selected
		/// </summary>
		private bool IsUserParamSelected { get; set; }

		/// <summary>
		/// Need to be call before context menu be shown, to set synamic menu item values
		/// </summary>
		private bool SetMenuSelectedPramValues()
		{
			// The selection is reset first, so only a user parameter under the cursor leaves an id
			// and name; a built-in parameter or an empty spot leaves both null and returns false.
			ResetMenuSelectedPramValues();
			if (paramTree1 != null)
			{
				if (paramTree1.GetParamIdUnder(Cursor.Position, out m_SelectedParamId, out m_SelectedParamName))
				{
					if (m_ParamTreeHelper.IsUserParam(m_SelectedParamId))
					{
                        this.IsUserParamSelected = true;
					}
					else
					{
						m_SelectedParamName = null;
						m_SelectedParamId = null;
						return false;
					}
					return true;
				}
			}
			m_SelectedParamName = null;
			m_SelectedParamId = null;
			return false;
		}

		/// <summary>
		/// Need to e call then context menu is about to b showned
		/// </summary>
		private void ResetMenuSelectedPramValues()
		{
			IsUserParamSelected = false;
			m_SelectedParamName = null;
			m_SelectedParamId = null;
		}


		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button != MouseButtons.Right)
				return;

			// The selection is recorded before the 10 ms timer starts, so Timer_Tick and later
			// menu clicks see the parameter that was under the cursor at release.
			SetMenuSelectedPramValues();
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
			t.Tick += Timer_Tick;
			t.Interval = 10;
			t.Start();
		}

		public override void MenuClick(string component, string cmd, string parm)
		{
			switch (cmd)
			{
				case "DefineParam":
					DefineParam();
					break;
				case "EditParam":
					// EditParam and DeleteParam receive the id recorded at the last right-click,
					// which is null unless that click was on a user parameter.
					EditParam(SelectedParamId);
					break;
				case "DeleteParam":
					DeleteParam(SelectedParamId);
					break;
				default:
					break;
			}

			// The selection is cleared after each menu command, so a later command cannot act on
			// an old parameter.
			ResetMenuSelectedPramValues();
			base.MenuClick(component, cmd, parm);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Unhooking from the application event and the shared helper stops them from
				// reaching this control after disposal.
				AceBase.Application.AceApplicationEvent -= HandleAceApplicationEvent;
				ParamTreeHelper.Instance.UnRegisterUser(this);
				if (components != null)
				{
					components.Dispose();
				}
				if (paramTree1 != null)
				{
					paramTree1.Dispose();
				}
				// After disposal paramTree1 is null, and SetMenuSelectedPramValues checks for null
				// before using it.
				paramTree1 = null;
			}
			base.Dispose(disposing);
		}
	}
}
