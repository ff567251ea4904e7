/*
 * Shows a borderless, topmost notification window in the lower-right corner of the working area.
 * It fades in, waits, and then either fades out or closes, raising events so a manager can react
 * to clicks, timeouts and approvals. Three WinForms timers run in turn: the fade-in timer raises
 * opacity in 1% steps, the hold timer counts m_Temps down, and the fade-out timer (or an immediate
 * close) ends the alert. Hovering over the content stops all three and sets m_OnHold, which makes
 * FormClosing cancel any close until a button clears it. A third constructor turns the same window
 * into a settings editor whose Start button stores a DesktopAlertBehaviour on the manager.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;

using Solvelin.Ace.Util;

using Lanralin;
using Lanralin.Message;
using Mzi;

namespace Solvelin.Ace.UI {
  [System.ComponentModel.DisplayName("בלון הודעות")]
  public class DesktopAlert : Form {
    /// <summary>
    /// Called only from ShowWithoutActivate, to put the window in the topmost band and show it
    /// without taking focus from the active application.
    /// </summary>
    [DllImport("USER32.dll")]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

    /// <summary>
    /// Win32 flag values combined for SetWindowPos. CS_DROPSHADOW is a window class style that
    /// CreateParams adds instead.
    /// </summary>
    private const int HWND_TOPMOST = -1;
    private const int SWP_NOSIZE = 1;
    private const int SWP_NOMOVE = 2;
    private const int SWP_NOZORDER = 4;
    private const int SWP_NOACTIVATE = 16;
    private const int SWP_SHOWWINDOW = 64;
    private const int SWP_HIDEWINDOW = 128;
    private const int SWP_DRAWFRAME = 32;
    private const int CS_DROPSHADOW = 0x20000;

    /// <summary>
    /// This one constant serves three roles. It is the open-all threshold, the hold timer's tick
    /// interval in milliseconds, and the multiplier that turns m_Timeout into a tick count.
    /// </summary>
    private const int m_MaxMessagesToOpen = 10;

    /// <summary>
    /// Static, so every alert shares it. The constructor copies it into ClientSize, so a change
    /// affects only alerts created afterwards.
    /// </summary>
    private static Size m_Size = new Size(420, 110);
    /// <summary>
    /// Each value is an index into colors. The painting code reads exactly these slots, and
    /// HandleCurrentSkinChanged overwrites them from the skin.
    /// </summary>
    private enum TableColor {
      SystemTaskHeaderStart = 2,
      TaskPaneEnd = 1,
      ToolbarButtonBorder = 25,
      ToolbarGradientEnd = 21,
      ToolbarGradientStart = 20,
      TextForeColor = 44,
      LinkForeColor = 45,
      VisitedLinkColor = 46,
    }
    private Timer m_FadeInTimer = new Timer();
    private Timer m_HoldTimer = new Timer();
    private Timer m_FadeOutTimer = new Timer();
    private Button m_NextColor;
    private Panel m_EditPanel;
    private Label m_DragMeLbl;
    private CheckBox m_FadeAway;
    private CheckBox m_WaitForOk;
    private CheckBox m_PlaySound;
    private Button m_Stop;
    private Button m_Start;
    private LinkLabel m_OpenAllMessagesLink;
    private Button m_OkBtn;
    private CheckBox m_AllChk;
    /// <summary>
    /// Starts at -1 so that the first assignment of 0 gets past the equality guard in Waiting and
    /// sets up the link, the checkbox and the forward button text.
    /// </summary>
    private int m_Waiting = -1;
    /// <summary>
    /// Counted in hold-timer ticks rather than seconds: it is multiplied by m_MaxMessagesToOpen
    /// into m_Temps.
    /// </summary>
    private int m_Timeout = 30;
    private ToolTip m_ToolTip = new ToolTip();
    private bool m_FadeOut = true;
    private bool m_AutoClose = true;

    /// <summary>
    /// Instance field, so a skin change rewrites the palette of this alert only. The skinned slots
    /// listed in TableColor start from these defaults and keep them when there is no owner.
    /// </summary>
    private Color[] colors = {
                               /* 0 */Color.FromArgb(140, 170, 230),
                               /* 1 */Color.FromArgb(100, 135, 220),
                               /* 2 */Color.FromArgb(  1,  72, 178),
                               /* 3 */Color.FromArgb( 42,  94, 210),
                               /* 4 */Color.FromArgb(255, 255, 255),
                               /* 5 */Color.FromArgb( 66, 142, 255),
                               /* 6 */Color.FromArgb(239, 243, 255),
                               /* 7 */Color.FromArgb(255, 255, 255),
                               /* 8 */Color.FromArgb(172, 205, 255),
                               /* 9 */Color.FromArgb(255, 255, 255),
                               /* 10 */Color.FromArgb(197, 210, 240),
                               /* 11 */Color.FromArgb( 33,  93, 198),
                               /* 12 */Color.FromArgb( 66, 142, 255),
                               /* 13 */Color.FromArgb(215, 222, 248),
                               /* 14 */Color.FromArgb(255, 255, 255),
                               /* 15 */Color.FromArgb(170, 180, 210),
                               /* 16 */Color.FromArgb( 33,  93, 198),
                               /* 17 */Color.FromArgb( 66, 142, 255),
                               /* 18 */Color.FromArgb(158, 190, 245),
                               /* 19 */Color.FromArgb(195, 218, 249),
                               /* 20 */Color.FromArgb(221, 236, 254),
                               /* 21 */Color.FromArgb(129, 169, 226),
                               /* 22 */Color.FromArgb( 59,  97, 156),
                               /* 23 */Color.FromArgb( 39,  65, 118),
                               /* 24 */Color.FromArgb(255, 255, 255),
                               /* 25 */Color.FromArgb(  0,   0, 128),
                               /* 26 */Color.FromArgb(255, 213, 140),
                               /* 27 */Color.FromArgb(255, 173,  85),
                               /* 28 */Color.FromArgb(254, 145,  78),
                               /* 29 */Color.FromArgb(255, 211, 142),
                               /* 30 */Color.FromArgb(255, 244, 204),
                               /* 31 */Color.FromArgb(255, 208, 145),
                               /* 32 */Color.FromArgb(246, 246, 246),
                               /* 33 */Color.FromArgb(  0,  45, 150),
                               /* 34 */Color.FromArgb(227, 239, 255),
                               /* 35 */Color.FromArgb(147, 181, 231),
                               /* 36 */Color.FromArgb(203, 221, 246),
                               /* 37 */Color.FromArgb(121, 161, 220),
                               /* 38 */Color.FromArgb(227, 239, 255),
                               /* 39 */Color.FromArgb(135, 173, 228),
                               /* 40 */Color.FromArgb(255, 238, 194),
                               /* 41 */Color.FromArgb(255, 192, 111),
                               /* 42 */Color.FromArgb(254, 128,  62),
                               /* 43 */Color.FromArgb(106, 140, 203),
                               /* 44 */Color.Black,
                               /* 45 */Color.Blue,
                               /* 46 */Color.Blue,
                               /* 47 */Color.FromArgb(140, 170, 230),
                             };

    private Panel panel2;
    private LinkLabel m_SourceLink;
    private LinkLabel m_SubjectLink;
    private Label lbText;
    /// <summary>
    /// Whole-percent copy of Opacity (0 to 99) that the fade timers step. Counting in integers
    /// gives an exact number of ticks for each fade.
    /// </summary>
    private int m_Opacity;
    private Panel plHaut;
    private Panel panel1;
    private DesktopAlertInfo m_AlertInfo;
    private Lanralin.Message.LanralinMessageType m_AlertType;
    /// <summary>
    /// While true, DesktopAlert_FormClosing cancels every close, including Close() calls from the
    /// timers. ForceClose, the X button and the Stop and Start buttons clear it first.
    /// </summary>
    private bool m_OnHold;
    /// <summary>
    /// Remaining hold-timer ticks. It is reset to m_Timeout * m_MaxMessagesToOpen whenever the hold
    /// phase starts or restarts.
    /// </summary>
    private int m_Temps;
    private AceControlBase m_Owner;
    private System.ComponentModel.IContainer components;
    private Button plCroix;
    private Label pctGrip;
    private PictureBox pictureBox1;
    private Button m_ForwardPanel;
    private DesktopAlertManager m_Manager;

    #region Events

    /// <summary>
    /// Raised by the X button just before the form closes.
    /// </summary>
    public event EventHandler CloseClicked;
    public event EventHandler SubjectLinkClicked;
    public event EventHandler SourceLinkClicked;
    /// <summary>
    /// Raised by the forward button unless the All checkbox is ticked. In that case the button
    /// approves everything instead.
    /// </summary>
    public event EventHandler ForwardClicked;
    /// <summary>
    /// Raised when the hold countdown expires on an auto-closing alert: after the fade-out reaches
    /// zero, or at once when fading is off.
    /// </summary>
    public event EventHandler TimedOut;
    /// <summary>
    /// Raised by the OK button or the Enter key, unless the All checkbox turns the action into
    /// approve-all.
    /// </summary>
    public event EventHandler OkClicked;

    #endregion

    /// <summary>
    /// With autoClose false the alert never closes by itself. The OK button is shown, HoldFadeAway
    /// puts the form on hold, and a right-click menu offers approve-all.
    /// </summary>
    public DesktopAlert(AceControlBase owner, DesktopAlertManager manager, bool fadeOut, bool autoClose) {
      this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
      InitializeComponent();
      this.ShowInTaskbar = false;
      this.FormClosing += new FormClosingEventHandler(this.DesktopAlert_FormClosing);
      this.Visible = false;
      this.Opacity = 0D;
      this.Enabled = true;

      // Fade-in runs 20 ms ticks of one percent each. Starting from StartOpacity 0, that is about
      // 99 ticks, nominally two seconds.
      m_FadeInTimer.Interval = 20;
      m_FadeInTimer.Tick += new EventHandler(this.FadeInTimerElapsed);
      // The hold interval reuses the constant: 10 ms per tick. With the default m_Timeout of 30,
      // the countdown is 300 ticks.
      m_HoldTimer.Interval = m_MaxMessagesToOpen;
      m_HoldTimer.Tick += new EventHandler(this.HoldTimerElapsed);
      m_FadeOutTimer.Interval = 20;
      m_FadeOutTimer.Tick += new EventHandler(this.FadeOutTimerElapsed);

      this.ClientSize = AlertSize;

      // Places the alert 3 pixels in from the bottom-right of the working area. For example, a
      // 1920×1040 area and a 420×110 borderless form give Left 1497 and Top 927.
      if(!DesignMode) {
        this.Left = SystemInformation.WorkingArea.Width - this.Width - 3;
        this.Top = SystemInformation.WorkingArea.Height - this.Height - 3;
      }
      m_ToolTip.ShowAlways = true;
      m_ToolTip.SetToolTip(m_SubjectLink, m_SubjectLink.Text);
      m_ToolTip.SetToolTip(m_ForwardPanel, "הודעה הבאה");
      m_Owner = owner;
      m_Manager = manager;

      // Applies the current skin once, before subscribing to later changes. m_Owner must already
      // be set, because the handler does nothing without it.
      HandleCurrentSkinChanged(null, SkinEventArgs.All);
      // This subscription on the singleton skin manager is removed in Dispose. Otherwise the
      // manager would keep the form reachable and call into it after disposal.
      AceSkinManager.Instance.CurrentSkinChanged += new SkinEventHandler(this.HandleCurrentSkinChanged);

      m_FadeOut = fadeOut;
      m_AutoClose = autoClose;
      if(!m_AutoClose) {
        m_OkBtn.Visible = true;
        HoldFadeAway();

        this.ContextMenuStrip = new ContextMenuStrip();
        this.ContextMenuStrip.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
        var allOk = new ToolStripMenuItem("אשר הכל", Solvelin.Ace.Util.ImageLoader.Load("Solvelin.Ace.UI.Resources.delete.png;Mzi"));
        this.ContextMenuStrip.Items.Add(allOk);
        allOk.Click += new EventHandler(HandleOkAllClick);
      }
    }

    /// <summary>
    /// Marks the shown message as read before asking the manager to delete with its flag set to
    /// true. The forward and OK buttons also route here when All is ticked.
    /// </summary>
    private void HandleOkAllClick(object sender, EventArgs e) {
      MarkAsRead();
      m_Manager.Delete(true);
    }

    /// <summary>
    /// Plain alert with no manager, fading out and closing on its own.
    /// </summary>
    public DesktopAlert(AceControlBase owner)
      : this(owner, null, true, true) {
    }

    /// <summary>
    /// Settings editor mode. StartOpacity 99 makes the fade-in finish on its first tick. Waiting 0
    /// hides the counter link and the All checkbox and sets the forward button to its close label.
    /// The checkboxes start from the current behaviour.
    /// </summary>
    public DesktopAlert(AceControlBase owner, DesktopAlertManager manager, DesktopAlertBehaviour behaviour)
      : this(owner, manager, false, false) {
      this.StartOpacity = 99;
      this.Waiting = 0;
      m_EditPanel.Visible = true;
      pictureBox1.Visible = false;
      panel2.Visible = false;
      m_WaitForOk.Checked = behaviour.WaitForOk;
      m_FadeAway.Checked = behaviour.FadeOut;
      m_PlaySound.Checked = behaviour.PlaySound;
    }

    /// <summary>
    /// Reads eight draw styles for this alert's element name into the TableColor slots. It then
    /// colours the buttons from the Text style. The link labels pick up the new slots only on the
    /// next paint of the panels.
    /// </summary>
    private void HandleCurrentSkinChanged(object sender, SkinEventArgs e) {
      if(m_Owner == null) {
        return;
      }

      var mesControl = m_Owner as AceMessagesControl;

      var taskPaneStyle = m_Owner.GetDrawStyle(GetElementName(mesControl), "SystemTaskHeaderStart");
      colors[(int)TableColor.SystemTaskHeaderStart] = taskPaneStyle.BackColor;
      var taskPaneEndStyle = m_Owner.GetDrawStyle(GetElementName(mesControl), "TaskPaneEnd");
      colors[(int)TableColor.TaskPaneEnd] = taskPaneEndStyle.BackColor;
      DrawStyle toolbarButtonBorder = m_Owner.GetDrawStyle(GetElementName(mesControl), "ToolbarButtonBorder");
      colors[(int)TableColor.ToolbarButtonBorder] = toolbarButtonBorder.BackColor;
      DrawStyle toolbarEnd = m_Owner.GetDrawStyle(GetElementName(mesControl), "ToolbarGradientEnd");
      colors[(int)TableColor.ToolbarGradientEnd] = toolbarEnd.BackColor;
      DrawStyle toolbarStart = m_Owner.GetDrawStyle(GetElementName(mesControl), "ToolbarGradientStart");
      colors[(int)TableColor.ToolbarGradientStart] = toolbarStart.BackColor;
      var text = m_Owner.GetDrawStyle(GetElementName(mesControl), "Text");
      colors[(int)TableColor.TextForeColor] = text.ForeColor;
      var link = m_Owner.GetDrawStyle(GetElementName(mesControl), "Link");
      colors[(int)TableColor.LinkForeColor] = link.ForeColor;
      var visitedLink = m_Owner.GetDrawStyle(GetElementName(mesControl), "VisitedLink");
      colors[(int)TableColor.VisitedLinkColor] = visitedLink.ForeColor;

      SetControlskin(m_OkBtn, text);
      SetControlskin(m_NextColor, text);
      SetControlskin(m_Stop, text);
      SetControlskin(m_Start, text);
      SetControlskin(plCroix, text);
      SetControlskin(m_ForwardPanel, text);
    }

    /// <summary>
    /// Copies both foreground and background from one draw style, so all six buttons share the Text
    /// style's colours.
    /// </summary>
    private void SetControlskin(Control c, DrawStyle ds) {
      c.ForeColor = ds.ForeColor;
      c.BackColor = ds.BackColor;
    }

    /// <summary>
    /// The element name carries the owner's style index when the owner is a messages control. For
    /// example, DAStyleIndex 2 gives "DesktopAlert2"; any other owner uses plain "DesktopAlert".
    /// </summary>
    private string GetElementName(AceMessagesControl mesControl) {
      if(mesControl == null) {
        return "DesktopAlert";
      } else {
        return String.Format("DesktopAlert{0}", mesControl.DAStyleIndex);
      }
    }

    /// <summary>
    /// Raises the window to the topmost band and shows it without activation, keeping its size and
    /// position. Visible is then set so WinForms' own state agrees with the native window.
    /// </summary>
    public void ShowWithoutActivate() {
      SetWindowPos(this.Handle, (IntPtr)HWND_TOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE | SWP_SHOWWINDOW);
      this.Visible = true;
    }

    /// <summary>
    /// Clears the hold before closing, because DesktopAlert_FormClosing would otherwise cancel the
    /// close on a held alert.
    /// </summary>
    public void ForceClose() {
      m_OnHold = false;
      this.Close();
    }

    private string TrimNewLinesFromStart(string value) {
      string result = value + ((rx)"^(\r\n)*" / String.Empty);
      return result + ((rx)"^(\n)" / String.Empty);
    }

    private void SetCounterText() {
      // Rebuilt on each change of Waiting. The link is forced to right-to-left every time so the
      // Hebrew text with its number reads correctly.
      m_OpenAllMessagesLink.Text = String.Format("עוד {0} ממתינות, פתח הכל", Waiting);
      m_OpenAllMessagesLink.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
    }

    /// <summary>
    /// Cancelling here is what makes the hold effective. Timer-driven and external Close() calls do
    /// nothing until m_OnHold is cleared.
    /// </summary>
    private void DesktopAlert_FormClosing(object sender, FormClosingEventArgs e) {
      e.Cancel = m_OnHold;
    }

    /// <summary>
    /// Load always restarts the fade-in from StartOpacity, even when the constructor already called
    /// HoldFadeAway. A held alert therefore still fades in, but stays on hold.
    /// </summary>
    private void DesktopAlert_Load(object sender, EventArgs e) {
      this.m_Opacity = this.StartOpacity;
      m_FadeInTimer.Start();
    }

    /// <summary>
    /// Besides painting, this handler pushes the current palette into the form's ForeColor and the
    /// three link labels. Skin changes reach those controls through repainting.
    /// </summary>
    private void panel1_Paint_1(object sender, PaintEventArgs e) {
      Pen blackPen = new Pen(CurrentColors[(int)TableColor.ToolbarButtonBorder], 1F);
      Rectangle r;

      ///////// Painting panel 
      r = new Rectangle(0, 0, this.panel1.Width, this.panel1.Height);
      // A vertical gradient from ToolbarGradientStart at the top to ToolbarGradientEnd at the
      // bottom, filling the whole body panel.
      LinearGradientBrush b = new LinearGradientBrush(r, this.CurrentColors[(int)TableColor.ToolbarGradientStart], CurrentColors[(int)TableColor.ToolbarGradientEnd], LinearGradientMode.Vertical);
      e.Graphics.FillRectangle(b, r);

      // Left Line
      e.Graphics.DrawLine(blackPen, 0, 0, 0, this.panel1.Height);

      // Top Line
      e.Graphics.DrawLine(blackPen, 0, 0, this.panel1.Width, 0);

      // Bottom Line
      e.Graphics.DrawLine(blackPen, 0, this.panel1.Height - 1, this.panel1.Width - 1, this.panel1.Height - 1);

      // Right Line
      e.Graphics.DrawLine(blackPen, this.panel1.Width - 1, 0, this.panel1.Width - 1, this.panel1.Height);

      // The bottom and right borders are drawn at Height-1 and Width-1, because a pixel at Width
      // lies outside the panel. For a 420-wide panel the right line sits at x=419.
      b.Dispose();
      this.ForeColor = CurrentColors[(int)TableColor.TextForeColor];
      this.m_SubjectLink.LinkColor = CurrentColors[(int)TableColor.LinkForeColor];
      this.m_SubjectLink.DisabledLinkColor = CurrentColors[(int)TableColor.LinkForeColor];
      this.m_SubjectLink.VisitedLinkColor = CurrentColors[(int)TableColor.VisitedLinkColor];

      this.m_SourceLink.LinkColor = CurrentColors[(int)TableColor.LinkForeColor];
      this.m_SourceLink.DisabledLinkColor = CurrentColors[(int)TableColor.LinkForeColor];
      this.m_SourceLink.VisitedLinkColor = CurrentColors[(int)TableColor.VisitedLinkColor];

      this.m_OpenAllMessagesLink.LinkColor = CurrentColors[(int)TableColor.LinkForeColor];
      this.m_OpenAllMessagesLink.DisabledLinkColor = CurrentColors[(int)TableColor.LinkForeColor];
      this.m_OpenAllMessagesLink.VisitedLinkColor = CurrentColors[(int)TableColor.VisitedLinkColor];
    }

    /// <summary>
    /// Paints the thin header strip that holds the drag grip. It also recolours the subject link,
    /// the edit panel, the OK button and the drag hint from the palette.
    /// </summary>
    private void plHaut_Paint(object sender, PaintEventArgs e) {
      Pen blackPen = new Pen(CurrentColors[(int)TableColor.ToolbarButtonBorder], 1F);

      // painting the header panel.
      // Gradient
      Rectangle r = new Rectangle(0, 0, this.plHaut.Width, this.plHaut.Height);
      // This gradient runs from the TaskPaneEnd slot at the top to SystemTaskHeaderStart at the
      // bottom.
      LinearGradientBrush b = new LinearGradientBrush(r, this.CurrentColors[(int)TableColor.TaskPaneEnd], CurrentColors[(int)TableColor.SystemTaskHeaderStart], LinearGradientMode.Vertical);
      e.Graphics.FillRectangle(b, r);

      // Left Line
      e.Graphics.DrawLine(blackPen, 0, 0, 0, this.plHaut.Height);

      // Top Line
      e.Graphics.DrawLine(blackPen, 0, 0, this.plHaut.Width, 0);

      // Bottom Line
      e.Graphics.DrawLine(blackPen, 0, this.plHaut.Height - 1, this.plHaut.Width - 1, this.plHaut.Height - 1);

      // Right Line
      e.Graphics.DrawLine(blackPen, this.plHaut.Width - 1, 0, this.plHaut.Width - 1, this.plHaut.Height);
      b.Dispose();
      this.ForeColor = CurrentColors[(int)TableColor.TextForeColor];
      this.m_SubjectLink.LinkColor = CurrentColors[(int)TableColor.LinkForeColor];
      this.m_SubjectLink.VisitedLinkColor = CurrentColors[(int)TableColor.VisitedLinkColor];
      this.m_EditPanel.ForeColor = CurrentColors[(int)TableColor.TextForeColor];
      this.m_OkBtn.ForeColor = CurrentColors[(int)TableColor.TextForeColor];
      this.m_DragMeLbl.ForeColor = CurrentColors[(int)TableColor.LinkForeColor];
    }

    /// <summary>
    /// Post-increment shows the old value and then steps. From 0, the first tick shows 0.00 and the
    /// tick that reaches 99 shows 0.98. That tick then clamps to 0.99 and starts the hold
    /// countdown.
    /// </summary>
    private void FadeInTimerElapsed(object sender, System.EventArgs e) {
      this.Opacity = this.m_Opacity++ / 100.0;
      if(this.m_Opacity >= 99) {
        this.Opacity = 0.99;
        this.m_Opacity = 99;
        m_FadeInTimer.Stop();
        // For example, the default timeout of 30 gives 300 hold ticks of 10 ms each.
        m_Temps = m_Timeout * m_MaxMessagesToOpen;
        m_HoldTimer.Start();
      }
    }

    /// <summary>
    /// Capture stays true while a mouse button is held on the grip. Each move converts the pointer
    /// position, offset by the grip's left edge, to screen coordinates and uses it as the form's
    /// location.
    /// </summary>
    private void pctGrip_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
      if(pctGrip.Capture) {
        this.Location = pctGrip.PointToScreen(new Point(e.X - pctGrip.Left, e.Y));
      }
    }

    /// <summary>
    /// Clears the hold and sets Cancel as the dialog result, then notifies listeners before
    /// closing. Without clearing the hold, FormClosing would cancel the close.
    /// </summary>
    private void plCroix_Click(object sender, EventArgs e) {
      this.m_OnHold = false;
      this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      if(CloseClicked != null)
        CloseClicked(this, EventArgs.Empty);
      this.Close();
    }

    /// <summary>
    /// Called when the pointer enters the content. It stops every phase and pins opacity at 0.99,
    /// so the alert neither fades nor times out while hovered.
    /// </summary>
    private void HoldFadeAway() {
      m_FadeInTimer.Stop();
      m_HoldTimer.Stop();
      m_FadeOutTimer.Stop();
      this.Opacity = 0.99;
      this.m_Opacity = 99;
      m_OnHold = true;
    }

    /// <summary>
    /// Restarts the full hold countdown, not the remainder. Alerts that are not auto-closing stay
    /// on hold, so they keep waiting for a button.
    /// </summary>
    private void RestartFadeAway() {
      if(m_AutoClose) {
        this.m_OnHold = false;
        this.Opacity = 0.99;
        this.m_Opacity = 99;
        m_Temps = m_Timeout * m_MaxMessagesToOpen;
        m_HoldTimer.Start();
      }
    }

    private void m_ForwardPanel_Click(object sender, EventArgs e) {
      if(m_AllChk.Checked) {
        HandleOkAllClick(sender, e);
        return;
      }
      if(ForwardClicked != null)
        ForwardClicked(this, EventArgs.Empty);
    }

    /// <summary>
    /// All content controls share these two handlers. The Visible check keeps hover events from
    /// changing timers while the form is hidden.
    /// </summary>
    private void panel2_MouseEnter(object sender, EventArgs e) {
      if(!this.Visible) {
        return;
      }
      HoldFadeAway();
    }

    private void panel2_MouseLeave(object sender, EventArgs e) {
      if(!this.Visible) {
        return;
      }
      RestartFadeAway();
    }

    /// <summary>
    /// Counts down once per tick. At zero it either fades out or closes directly; an alert that is
    /// not auto-closing just stops counting and stays open.
    /// </summary>
    private void HoldTimerElapsed(object sender, EventArgs e) {
      m_Temps--;

      if(Opacity > 0.99)
        Opacity -= 0.01;

      if(m_Temps <= 0) {
        m_HoldTimer.Stop();
        if(this.m_AutoClose) {
          if(this.m_FadeOut) {
            m_FadeOutTimer.Start();
          }
          else {
            if(TimedOut != null)
              TimedOut(this, EventArgs.Empty);
            Close();
          }
        }
      }
    }

    /// <summary>
    /// Steps down from 99 one percent per 20 ms tick, about 99 ticks in all. At zero it raises
    /// TimedOut and then closes.
    /// </summary>
    private void FadeOutTimerElapsed(object sender, EventArgs e) {
      this.Opacity = (double)this.m_Opacity / 100;
      this.m_Opacity -= 1;
      if(this.m_Opacity <= 0) {
        m_FadeOutTimer.Stop();
        if(TimedOut != null)
          TimedOut(this, EventArgs.Empty);
        this.Close();
      }
    }

    private void HandleSubjectLinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      // Only left clicks count, and only when the alert carries a LanralinMessage with a link or a
      // description.
      if(e.Button != MouseButtons.Left || !ContainsLinkOrDescription(AlertInfo)) {
        return;
      }
      if(SubjectLinkClicked != null)
        SubjectLinkClicked(this, EventArgs.Empty);
    }

    private void HandleSourceLinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      if(e.Button != MouseButtons.Left) {
        return;
      }
      if(SourceLinkClicked != null)
        SourceLinkClicked(this, EventArgs.Empty);
    }

    /// <summary>
    /// Moves the owner to its next alert style and re-reads the skin colours. Refresh then forces
    /// an immediate repaint, so the paint handlers apply the new colours to the links.
    /// </summary>
    private void HandleNextColorClick(object sender, EventArgs e) {
      AceMessagesControl mesControl = m_Owner as AceMessagesControl;
      if(mesControl == null) {
        return;
      }
      mesControl.NextDAStyle();
      HandleCurrentSkinChanged(null, SkinEventArgs.All);
      this.Invalidate();
      this.Refresh();
    }

    private void HandleNextColorMouseEnter(object sender, EventArgs e) {
      HoldFadeAway();
    }

    private void HandleNextColorMouseLeave(object sender, EventArgs e) {
      RestartFadeAway();
    }

    /// <summary>
    /// Clearing the hold lets the close go through: setting DialogResult on a form shown as a
    /// dialog closes it, and FormClosing would otherwise cancel that close.
    /// </summary>
    private void HandleStopClick(object sender, EventArgs e) {
      m_OnHold = false;
      DialogResult = System.Windows.Forms.DialogResult.No;
    }

    private void HandleStartClick(object sender, EventArgs e) {
      m_OnHold = false;
      if(m_Manager != null) {
        // Stores the checkbox states in the manager's behaviour. The argument order here is play
        // sound, wait for OK, fade out.
        m_Manager.Behaviour = new DesktopAlertBehaviour(m_PlaySound.Checked, m_WaitForOk.Checked, m_FadeAway.Checked);
      }
      DialogResult = System.Windows.Forms.DialogResult.Yes;
    }

    /// <summary>
    /// The fade-away and wait-for-OK options are made mutually exclusive, though both may be off.
    /// Unchecking the other box re-enters its handler with Checked false, which does nothing, so
    /// there is no loop.
    /// </summary>
    private void HandleFadeAwayCheckedChanged(object sender, EventArgs e) {
      if(m_FadeAway.Checked) {
        m_WaitForOk.Checked = false;
      }
    }

    private void HandleWaitForOkCheckedChanged(object sender, EventArgs e) {
      if(m_WaitForOk.Checked) {
        m_FadeAway.Checked = false;
      }
    }

    private void HandleOpenAllMessagesLinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
      // The +1 counts the message on screen. With Waiting 10, 11 > 10, so the owner control is
      // maximized and the manager deletes instead of opening each message; with Waiting 9, all ten
      // are opened.
      if(Waiting + 1 > m_MaxMessagesToOpen) {
        MziGui.MaximizeMziControl(m_Owner);
        m_Manager.Delete();
        return;
      }
      m_Manager.OpenAllMessages();
    }

    private void HandleOkBtnClick(object sender, EventArgs e) {
      if(m_AllChk.Checked) {
        HandleOkAllClick(sender, e);
        return;
      }
      if(OkClicked != null) {
        OkClicked(this, e);
      }
    }

    private void HandleAllOkCheckedChanged(object sender, EventArgs e) {
      // Same rule as in Waiting. The button reads "next" only while more messages wait and All is
      // not ticked; otherwise it reads "close".
      m_ForwardPanel.Text = m_Waiting > 0 && !m_AllChk.Checked ? "הבא" : "סגור";
    }

    /// <summary>
    /// The new font goes to the description label and the subject link. The source link keeps its
    /// own bold font set in InitializeComponent.
    /// </summary>
    public override System.Drawing.Font Font {
      get { return base.Font; }
      set {
        base.Font = value;
        this.lbText.Font = value;
        this.m_SubjectLink.Font = value;
      }
    }

    public DesktopAlertInfo AlertInfo {
      get { return this.m_AlertInfo; }
      set {
        // A reference comparison, so assigning the same object again skips all the UI updates.
        if(m_AlertInfo == value) {
          return;
        }
        this.m_AlertInfo = value;

        this.m_SubjectLink.Text = value.Subject;
        m_ToolTip.SetToolTip(m_SubjectLink, m_SubjectLink.Text);

        this.m_SourceLink.Text = value.Sender;
        m_ToolTip.SetToolTip(m_SourceLink, m_SourceLink.Text);

        if(ContainsLinkOrDescription(value)) {
          m_SubjectLink.LinkBehavior = LinkBehavior.AlwaysUnderline;
        }
        else {
          m_SubjectLink.LinkBehavior = LinkBehavior.NeverUnderline;
        }

        // When the subject link is disabled, a fixed no-content text is shown instead of the
        // description.
        this.lbText.Text = (!m_SubjectLink.Enabled ? "ללא תוכן" : value.Description);

        this.pictureBox1.Image = value.Image;
        m_AlertType = value.Type;

        RightToLeft newRtl = value.GetRightToLeft();
        // Right-to-left is changed only when it differs, and the form is hidden while the
        // direction switches and then shown again.
        if(this.RightToLeft != newRtl) {
          this.Visible = false;
          this.RightToLeft = newRtl;
          this.Visible = true;
        }

        this.Refresh();
      }
    }

    /// <summary>
    /// True only for a LanralinMessage user object that has a link or a non-empty description;
    /// subject clicks are ignored otherwise.
    /// </summary>
    private static bool ContainsLinkOrDescription(DesktopAlertInfo dai) {
      LanralinMessage msg = dai.UserObject as LanralinMessage;
      return msg != null && (msg.Link != null || !string.IsNullOrEmpty(dai.Description));
    }

    public int Waiting {
      get { return this.m_Waiting; }
      set {
        // Negative values are ignored, so once the count is set it cannot go back to the -1 start
        // value.
        if(this.m_Waiting == value || value < 0) {
          return;
        }
        this.m_Waiting = value;
        SetCounterText();
        m_ForwardPanel.Text = m_Waiting > 0 && !m_AllChk.Checked ? "הבא" : "סגור";
        m_OpenAllMessagesLink.Visible = m_Waiting > 0;
        m_AllChk.Visible = m_Waiting > 0;
      }
    }

    private Color[] CurrentColors {
      get { return colors; }
    }

    public int TimeOut {
      get {
        return m_Timeout;
      }
      set {
        m_Timeout = value;
      }
    }

    /// <summary>
    /// Getter and setter act on the static m_Size, so the value applies to all instances.
    /// </summary>
    public static Size AlertSize {
      get { return m_Size; }
      set { m_Size = value; }
    }

    /// <summary>
    /// Defaults to 0, so a normal alert fades in from fully transparent. The settings constructor
    /// sets 99.
    /// </summary>
    public int StartOpacity { get; set; }

    protected override void Dispose(bool disposing) {
      if(disposing) {
        AceSkinManager.Instance.CurrentSkinChanged -= new SkinEventHandler(HandleCurrentSkinChanged);
        m_Owner = null;
        m_Manager = null;
        m_FadeInTimer.Stop();
        m_HoldTimer.Stop();
        m_FadeOutTimer.Stop();
        m_FadeInTimer.Dispose();
        m_HoldTimer.Dispose();
        m_FadeOutTimer.Dispose();

        if(components != null) {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Adds a drop shadow to the window class only when the environment reports XP or higher.
    /// </summary>
    protected override CreateParams CreateParams {
      get {
        CreateParams cp = base.CreateParams;

        if(AceEnvironment.Instance.XpOrHigher) {
          cp.ClassStyle |= CS_DROPSHADOW;
        }
        return cp;
      }
    }

    /// <summary>
    /// Stops all timers so no tick runs against a closed form.
    /// </summary>
    protected override void OnClosed(EventArgs e) {
      m_FadeInTimer.Stop();
      m_HoldTimer.Stop();
      m_FadeOutTimer.Stop();
      base.OnClosed(e);
    }

    /// <summary>
    /// Does nothing when no alert info has been assigned yet.
    /// </summary>
    internal void MarkAsRead() {
      if(AlertInfo == null) {
        return;
      }
      AlertInfo.MarkAsRead();
    }

    /// <summary>
    /// Lets Show() display the alert without taking focus, matching what ShowWithoutActivate does
    /// natively.
    /// </summary>
    protected override bool ShowWithoutActivation { get { return true; } }

    public override string ToString() {
      return Locale.GetString("בלון הודעות");
    }

    /// <summary>
    /// Return always acts as OK, even when the OK button is hidden. Any other key is reported as
    /// unhandled without calling the base class.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
      if(keyData != Keys.Return) {
        return false;
      }
      HandleOkBtnClick(this, EventArgs.Empty);
      return true;
    }

    #region VS Code

    /// <summary>
    /// Builds the header strip with its drag grip, the body panel with the message and settings
    /// panels, and the buttons. Every hover-sensitive part shares the pause and resume handlers.
    /// The constructor later replaces the 420×125 client size set here with AlertSize.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DesktopAlert));
      this.plHaut = new System.Windows.Forms.Panel();
      this.pctGrip = new System.Windows.Forms.Label();
      this.panel1 = new System.Windows.Forms.Panel();
      this.m_OpenAllMessagesLink = new System.Windows.Forms.LinkLabel();
      this.m_ForwardPanel = new System.Windows.Forms.Button();
      this.panel2 = new System.Windows.Forms.Panel();
      this.m_SourceLink = new System.Windows.Forms.LinkLabel();
      this.m_SubjectLink = new System.Windows.Forms.LinkLabel();
      this.lbText = new System.Windows.Forms.Label();
      this.m_EditPanel = new System.Windows.Forms.Panel();
      this.m_NextColor = new System.Windows.Forms.Button();
      this.m_Stop = new System.Windows.Forms.Button();
      this.m_Start = new System.Windows.Forms.Button();
      this.m_PlaySound = new System.Windows.Forms.CheckBox();
      this.m_FadeAway = new System.Windows.Forms.CheckBox();
      this.m_WaitForOk = new System.Windows.Forms.CheckBox();
      this.m_DragMeLbl = new System.Windows.Forms.Label();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.m_OkBtn = new System.Windows.Forms.Button();
      this.m_AllChk = new System.Windows.Forms.CheckBox();
      this.plCroix = new System.Windows.Forms.Button();
      this.plHaut.SuspendLayout();
      this.panel1.SuspendLayout();
      this.panel2.SuspendLayout();
      this.m_EditPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.SuspendLayout();
      // 
      // plHaut
      // 
      this.plHaut.Controls.Add(this.pctGrip);
      this.plHaut.Dock = System.Windows.Forms.DockStyle.Top;
      this.plHaut.Location = new System.Drawing.Point(0, 0);
      this.plHaut.Name = "plHaut";
      this.plHaut.Size = new System.Drawing.Size(420, 12);
      this.plHaut.TabIndex = 1;
      this.plHaut.Paint += new System.Windows.Forms.PaintEventHandler(this.plHaut_Paint);
      this.plHaut.MouseEnter += new System.EventHandler(this.panel2_MouseEnter);
      this.plHaut.MouseLeave += new System.EventHandler(this.panel2_MouseLeave);
      // 
      // pctGrip
      // 
      this.pctGrip.Anchor = System.Windows.Forms.AnchorStyles.Top;
      this.pctGrip.AutoSize = true;
      this.pctGrip.BackColor = System.Drawing.Color.Transparent;
      this.pctGrip.Cursor = System.Windows.Forms.Cursors.SizeAll;
      this.pctGrip.Location = new System.Drawing.Point(180, -1);
      this.pctGrip.Name = "pctGrip";
      this.pctGrip.Size = new System.Drawing.Size(37, 13);
      this.pctGrip.TabIndex = 10;
      this.pctGrip.Text = "=====";
      this.pctGrip.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      this.pctGrip.MouseEnter += new System.EventHandler(this.panel2_MouseEnter);
      this.pctGrip.MouseLeave += new System.EventHandler(this.panel2_MouseLeave);
      this.pctGrip.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pctGrip_MouseMove);
      // 
      // panel1
      // 
      this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.panel1.BackColor = System.Drawing.Color.Transparent;
      this.panel1.Controls.Add(this.m_OpenAllMessagesLink);
      this.panel1.Controls.Add(this.m_ForwardPanel);
      this.panel1.Controls.Add(this.panel2);
      this.panel1.Controls.Add(this.m_EditPanel);
      this.panel1.Controls.Add(this.pictureBox1);
      this.panel1.Controls.Add(this.m_OkBtn);
      this.panel1.Controls.Add(this.m_AllChk);
      this.panel1.Controls.Add(this.plCroix);
      this.panel1.Location = new System.Drawing.Point(0, 11);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(420, 115);
      this.panel1.TabIndex = 2;
      this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint_1);
      this.panel1.MouseEnter += new System.EventHandler(this.panel2_MouseEnter);
      this.panel1.MouseLeave += new System.EventHandler(this.panel2_MouseLeave);
      // 
      // m_OpenAllMessagesLink
      // 
      this.m_OpenAllMessagesLink.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.m_OpenAllMessagesLink.Location = new System.Drawing.Point(55, 4);
      this.m_OpenAllMessagesLink.Name = "m_OpenAllMessagesLink";
      this.m_OpenAllMessagesLink.Size = new System.Drawing.Size(332, 16);
      this.m_OpenAllMessagesLink.TabIndex = 6;
      this.m_OpenAllMessagesLink.TabStop = true;
      this.m_OpenAllMessagesLink.Text = "עוד 6 ממתינות, פתח הכל";
      this.m_OpenAllMessagesLink.TextAlign = System.Drawing.ContentAlignment.TopLeft;
      this.m_OpenAllMessagesLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.HandleOpenAllMessagesLinkClicked);
      // 
      // m_ForwardPanel
      // 
      this.m_ForwardPanel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.m_ForwardPanel.Location = new System.Drawing.Point(5, 3);
      this.m_ForwardPanel.Name = "m_ForwardPanel";
      this.m_ForwardPanel.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      this.m_ForwardPanel.Size = new System.Drawing.Size(46, 20);
      this.m_ForwardPanel.TabIndex = 5;
      this.m_ForwardPanel.Text = "הבא";
      this.m_ForwardPanel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      this.m_ForwardPanel.Click += new System.EventHandler(this.m_ForwardPanel_Click);
      // 
      // panel2
      // 
      this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.panel2.BackColor = System.Drawing.Color.Transparent;
      this.panel2.Controls.Add(this.m_SourceLink);
      this.panel2.Controls.Add(this.m_SubjectLink);
      this.panel2.Controls.Add(this.lbText);
      this.panel2.Location = new System.Drawing.Point(56, 29);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(362, 83);
      this.panel2.TabIndex = 2;
      this.panel2.MouseEnter += new System.EventHandler(this.panel2_MouseEnter);
      this.panel2.MouseLeave += new System.EventHandler(this.panel2_MouseLeave);
      // 
      // m_SourceLink
      // 
      this.m_SourceLink.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.m_SourceLink.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
      this.m_SourceLink.Location = new System.Drawing.Point(8, 1);
      this.m_SourceLink.Name = "m_SourceLink";
      this.m_SourceLink.Size = new System.Drawing.Size(349, 18);
      this.m_SourceLink.TabIndex = 3;
      this.m_SourceLink.TabStop = true;
      this.m_SourceLink.Text = "מקור";
      this.m_SourceLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.HandleSourceLinkClicked);
      this.m_SourceLink.MouseEnter += new System.EventHandler(this.panel2_MouseEnter);
      this.m_SourceLink.MouseLeave += new System.EventHandler(this.panel2_MouseLeave);
      // 
      // m_SubjectLink
      // 
      this.m_SubjectLink.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.m_SubjectLink.Location = new System.Drawing.Point(8, 18);
      this.m_SubjectLink.Name = "m_SubjectLink";
      this.m_SubjectLink.Size = new System.Drawing.Size(349, 27);
      this.m_SubjectLink.TabIndex = 1;
      this.m_SubjectLink.TabStop = true;
      this.m_SubjectLink.Text = "כותרת";
      this.m_SubjectLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.HandleSubjectLinkClicked);
      this.m_SubjectLink.MouseEnter += new System.EventHandler(this.panel2_MouseEnter);
      this.m_SubjectLink.MouseLeave += new System.EventHandler(this.panel2_MouseLeave);
      // 
      // lbText
      // 
      this.lbText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.lbText.Location = new System.Drawing.Point(8, 47);
      this.lbText.Name = "lbText";
      this.lbText.Size = new System.Drawing.Size(349, 28);
      this.lbText.TabIndex = 0;
      this.lbText.Text = "תיאור קצר";
      this.lbText.MouseEnter += new System.EventHandler(this.panel2_MouseEnter);
      this.lbText.MouseLeave += new System.EventHandler(this.panel2_MouseLeave);
      // 
      // m_EditPanel
      // 
      this.m_EditPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.m_EditPanel.Controls.Add(this.m_NextColor);
      this.m_EditPanel.Controls.Add(this.m_Stop);
      this.m_EditPanel.Controls.Add(this.m_Start);
      this.m_EditPanel.Controls.Add(this.m_PlaySound);
      this.m_EditPanel.Controls.Add(this.m_FadeAway);
      this.m_EditPanel.Controls.Add(this.m_WaitForOk);
      this.m_EditPanel.Controls.Add(this.m_DragMeLbl);
      this.m_EditPanel.Location = new System.Drawing.Point(0, 26);
      this.m_EditPanel.Name = "m_EditPanel";
      this.m_EditPanel.Size = new System.Drawing.Size(419, 88);
      this.m_EditPanel.TabIndex = 4;
      this.m_EditPanel.Visible = false;
      // 
      // m_NextColor
      // 
      this.m_NextColor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.m_NextColor.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.m_NextColor.Location = new System.Drawing.Point(5, 19);
      this.m_NextColor.Name = "m_NextColor";
      this.m_NextColor.Size = new System.Drawing.Size(47, 37);
      this.m_NextColor.TabIndex = 6;
      this.m_NextColor.Text = "צבע הבא";
      this.m_NextColor.UseVisualStyleBackColor = true;
      this.m_NextColor.Click += new System.EventHandler(this.HandleNextColorClick);
      this.m_NextColor.MouseEnter += new System.EventHandler(this.HandleNextColorMouseEnter);
      this.m_NextColor.MouseLeave += new System.EventHandler(this.HandleNextColorMouseLeave);
      // 
      // m_Stop
      // 
      this.m_Stop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.m_Stop.DialogResult = System.Windows.Forms.DialogResult.No;
      this.m_Stop.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.m_Stop.Location = new System.Drawing.Point(5, 60);
      this.m_Stop.Name = "m_Stop";
      this.m_Stop.Size = new System.Drawing.Size(46, 23);
      this.m_Stop.TabIndex = 6;
      this.m_Stop.Text = "הפסק";
      this.m_Stop.UseVisualStyleBackColor = true;
      this.m_Stop.Click += new System.EventHandler(this.HandleStopClick);
      // 
      // m_Start
      // 
      this.m_Start.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.m_Start.DialogResult = System.Windows.Forms.DialogResult.Yes;
      this.m_Start.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.m_Start.Location = new System.Drawing.Point(55, 60);
      this.m_Start.Name = "m_Start";
      this.m_Start.Size = new System.Drawing.Size(46, 23);
      this.m_Start.TabIndex = 5;
      this.m_Start.Text = "הפעל";
      this.m_Start.UseVisualStyleBackColor = true;
      this.m_Start.Click += new System.EventHandler(this.HandleStartClick);
      // 
      // m_PlaySound
      // 
      this.m_PlaySound.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.m_PlaySound.Location = new System.Drawing.Point(275, 41);
      this.m_PlaySound.Name = "m_PlaySound";
      this.m_PlaySound.Size = new System.Drawing.Size(133, 20);
      this.m_PlaySound.TabIndex = 4;
      this.m_PlaySound.Text = "מנגנן צליל";
      this.m_PlaySound.UseVisualStyleBackColor = true;
      // 
      // m_FadeAway
      // 
      this.m_FadeAway.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.m_FadeAway.Location = new System.Drawing.Point(305, 22);
      this.m_FadeAway.Name = "m_FadeAway";
      this.m_FadeAway.Size = new System.Drawing.Size(103, 15);
      this.m_FadeAway.TabIndex = 3;
      this.m_FadeAway.Text = "נעלם בדעיכה";
      this.m_FadeAway.UseVisualStyleBackColor = true;
      this.m_FadeAway.CheckedChanged += new System.EventHandler(this.HandleFadeAwayCheckedChanged);
      // 
      // m_WaitForOk
      // 
      this.m_WaitForOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.m_WaitForOk.Location = new System.Drawing.Point(170, 22);
      this.m_WaitForOk.Name = "m_WaitForOk";
      this.m_WaitForOk.Size = new System.Drawing.Size(133, 15);
      this.m_WaitForOk.TabIndex = 1;
      this.m_WaitForOk.Text = "דורש אישור משתמש";
      this.m_WaitForOk.UseVisualStyleBackColor = true;
      this.m_WaitForOk.CheckedChanged += new System.EventHandler(this.HandleWaitForOkCheckedChanged);
      // 
      // m_DragMeLbl
      // 
      this.m_DragMeLbl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.m_DragMeLbl.Location = new System.Drawing.Point(215, 5);
      this.m_DragMeLbl.Name = "m_DragMeLbl";
      this.m_DragMeLbl.Size = new System.Drawing.Size(196, 15);
      this.m_DragMeLbl.TabIndex = 0;
      this.m_DragMeLbl.Text = "גרור את הבלון לקביעת המקום הרצוי";
      // 
      // pictureBox1
      // 
      this.pictureBox1.Anchor = (((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)));
      this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
      this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
      this.pictureBox1.Location = new System.Drawing.Point(5, 31);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(47, 32);
      this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      this.pictureBox1.TabIndex = 1;
      this.pictureBox1.TabStop = false;
      this.pictureBox1.MouseEnter += new System.EventHandler(this.panel2_MouseEnter);
      this.pictureBox1.MouseLeave += new System.EventHandler(this.panel2_MouseLeave);
      // 
      // m_OkBtn
      // 
      this.m_OkBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.m_OkBtn.DialogResult = System.Windows.Forms.DialogResult.No;
      this.m_OkBtn.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.m_OkBtn.Location = new System.Drawing.Point(5, 86);
      this.m_OkBtn.Name = "m_OkBtn";
      this.m_OkBtn.Size = new System.Drawing.Size(46, 23);
      this.m_OkBtn.TabIndex = 7;
      this.m_OkBtn.Text = "אשר";
      this.m_OkBtn.UseVisualStyleBackColor = true;
      this.m_OkBtn.Visible = false;
      this.m_OkBtn.Click += new System.EventHandler(this.HandleOkBtnClick);
      // 
      // m_AllChk
      // 
      this.m_AllChk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.m_AllChk.CheckedChanged += new System.EventHandler(this.HandleAllOkCheckedChanged);
      this.m_AllChk.Location = new System.Drawing.Point(5, 69);
      this.m_AllChk.Name = "m_AllChk";
      this.m_AllChk.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      this.m_AllChk.Size = new System.Drawing.Size(47, 16);
      this.m_AllChk.TabIndex = 8;
      this.m_AllChk.Text = "הכל";
      this.m_AllChk.UseVisualStyleBackColor = true;
      this.m_AllChk.Visible = false;
      // 
      // plCroix
      // 
      this.plCroix.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.plCroix.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
      this.plCroix.Location = new System.Drawing.Point(395, 3);
      this.plCroix.Name = "plCroix";
      this.plCroix.Size = new System.Drawing.Size(20, 20);
      this.plCroix.TabIndex = 20;
      this.plCroix.Text = "X";
      this.plCroix.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      this.plCroix.Click += new System.EventHandler(this.plCroix_Click);
      // 
      // DesktopAlert
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(420, 125);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.plHaut);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.MinimumSize = new System.Drawing.Size(259, 61);
      this.Name = "DesktopAlert";
      this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "DesktopAlert";
      this.Load += new System.EventHandler(this.DesktopAlert_Load);
      this.plHaut.ResumeLayout(false);
      this.plHaut.PerformLayout();
      this.panel1.ResumeLayout(false);
      this.panel2.ResumeLayout(false);
      this.m_EditPanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);
    }

    #endregion
  }
}
