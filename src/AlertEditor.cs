/*
 * Edits the alerts of one item, each shown as a tab page. The user can change an alert's
 * parameters, repeat interval and immediate flag, and all changes are saved in one pass. Each
 * activation rebuilds the tabs from CoreClient alerts, adds an optional new alert made from a
 * template, and ends with a "+" page that opens a template dialog. Selecting a tab sets
 * m_CurrentAlert, and ShowAlert builds one control per parameter. Edits mark the alert Modified
 * and refresh it from the server through its XML, while a one-second timer keeps the message label
 * current. SaveChanges sends each alert in m_Alerts whose UpdStatus is not NotChange to
 * ModifyAlert.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web;
using System.Linq;
using System.Xml;
using Lanralin;
using Lanralin.Core;
using Lanralin.CoreClient;
using System.Windows.Forms;
using System.Drawing;
using Solvelin.Ace.UI.Properties;
using System.Collections.Generic;
using System.Text;

#endregion

namespace Solvelin.Ace.UI
{
    #region AlertEditor
    /// <summary>
    /// ToolboxItem(false) keeps the control out of the designer toolbox; the other attributes
    /// register it with the host framework.
    /// </summary>
    [MziControl(
        "עורך התראות"
        , "עורך התראות"
        , "__Alert.png"
        , MziControlUsage.None
       )]
    [ObjectBrowserUsage(ObjectBrowserUsage.AlertTab)]
    [ToolboxItem(false)]
    [NeededTool("Solvelin.Ace.UI.ItemChooser")]
    [TypeConverter(typeof(MziControlTypeConverter))]
    public class AlertEditor : AceControlBase
    {
        /// <summary>
        /// Item whose alerts are edited; when empty, no alerts are loaded and GetAlertCaption
        /// returns a fixed text.
        /// </summary>
        private string m_ItemId;
        /// <summary>
        /// Alert id whose tab BuildPages selects; zero never matches, so it means no preference.
        /// </summary>
        private int m_LoadAlertId;
        /// <summary>
        /// Template id from which BuildPages creates one extra new alert; empty means none.
        /// </summary>
        private string m_TemplateName;
        /// <summary>
        /// Only the three-argument constructor sets the interval and Tick handler; the
        /// parameterless constructor leaves the timer unhooked. It is stopped on deactivate,
        /// delete, save and cancel so no refresh runs during those steps.
        /// </summary>
        private System.Windows.Forms.Timer m_Timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Alert of the selected tab; it is null while the "+" page is selected, after
        /// ShowAlert(null), and after deleting a new alert.
        /// </summary>
        private Alert m_CurrentAlert;
        /// <summary>
        /// Alerts that SaveChanges walks: those loaded for the item plus those created from
        /// templates. Deleted alerts stay in the list unless they were new. It is recreated on
        /// every BuildPages, so pending edits are dropped on reactivation.
        /// </summary>
        private List<Alert> m_Alerts; 
        /// <summary>
        /// These three styles are cached by OnSkinChanged so ShowAlert can style parameter controls
        /// created later.
        /// </summary>
        private DrawStyle m_ParamLinkStyle;
        private Color m_BorderColor;
        private DrawStyle m_ParamStyle;

        #region Constructor

        /// <summary>
        /// Builds the child controls only; item, alert and template remain unset.
        /// </summary>
        public AlertEditor()   
        { 
            InitializeComponent();
        }

        public AlertEditor(String itemId,int selectedAlert,String templateName) 
        { 
            InitializeComponent();
            // The designer also hides these two buttons.
            m_ButtonAction.Enabled = m_ButtonAnd.Enabled = false;
            m_ItemId = itemId;
            m_LoadAlertId = selectedAlert;
            m_TemplateName = templateName;
            // 1000 ms makes m_Timer_Tick refresh the current alert's message about once per second
            // while the control is active.
            m_Timer.Interval = 1000;
            m_Timer.Tick += m_Timer_Tick;
        }

        /// <summary>
        /// Subscribed on first activation and removed in Dispose.
        /// </summary>
        private void Instance_CurrentSkinChanged(object sender, SkinEventArgs e)
        {
            OnSkinChanged();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The three Saveable properties expose the constructor arguments as plain get/set pairs.
        /// </summary>
        [Saveable]
        public String ItemId
        {
            get { return m_ItemId; }
            set { m_ItemId = value; }
        }

        [Saveable]
        public int LoadAlertId
        {
            get { return m_LoadAlertId; }
            set { m_LoadAlertId = value; }
        }

        [Saveable]    
        public String TemplateName
        {
            get { return m_TemplateName; }
            set { m_TemplateName = value; }
        }

       #endregion

        #region Overrides
        /// <summary>
        /// Recomputed on every read, so the OnCaptionChanged raised after a refresh picks up a new
        /// ItemCaption. For example, item name "ABC" gives "- ABC".
        /// </summary>
        public override string Caption
        { 
            get
            {
                string name = GetAlertCaption();
                return String.Format("- {0}", name);
            }            
        }

        /// <summary>
        /// Fallback order: the current alert's ItemCaption, a fixed text when there is no item id,
        /// the raw id for cluster alerts, the name from CoreClient, and finally the raw id.
        /// </summary>
        private string GetAlertCaption()
        {
            if (m_CurrentAlert != null && !string.IsNullOrEmpty(m_CurrentAlert.ItemCaption))
            {
                return m_CurrentAlert.ItemCaption;
            }

            if (string.IsNullOrEmpty(m_ItemId))
                return "ללא נייר";

            // Do not show Item-Caption for Cluster Alerts
            if (m_CurrentAlert != null && m_CurrentAlert.IsClusterAlert)
            {
                return m_ItemId;
            }

            string name = CoreClient.Instance.GetItemName(m_ItemId);
            if (!string.IsNullOrEmpty(name))
                return name;

            return m_ItemId;
        }

        /// <summary>
        /// The skin subscription and the frame's PlsCloseAll flag are set only on first activation.
        /// Every activation discards the tabs and reloads them from the server, then restarts the
        /// refresh timer.
        /// </summary>
        protected override void OnControlActivate(bool firstTime)
        {
            base.OnControlActivate(firstTime);
            if (firstTime)
            {
                AceSkinManager.Instance.CurrentSkinChanged += new SkinEventHandler(Instance_CurrentSkinChanged);
                MziFrameWin mzi = MziFrameWin.GetAceFrameWin(this);
                if (mzi != null)
                {
                    mzi.PlsCloseAll = true;
                }
            }
            // Also removes the designer's placeholder tabPage1 on the first run.
            m_TabControl.TabPages.Clear();
            BuildPages();
            m_Timer.Start();
        }

        /// <summary>
        /// Stopping first prevents server refreshes while the editor is inactive.
        /// </summary>
        protected override void OnControlDeactivated()
        {
            m_Timer.Stop();
            base.OnControlDeactivated();
        }

        /// <summary>
        /// Reads named styles from the current skin for the panel, the two button groups, the two
        /// labels and the parameter controls.
        /// </summary>
        protected override void OnSkinChanged()
        {
            DrawStyle style = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this);
            ApplyDrawStyle(this, style);
            ApplyDrawStyle(m_MainPanel, style);
            // Tells the panel how tall the tab strip is, likely so its border can be drawn beneath
            // it.
            m_MainPanel.TabHeight = m_TabControl.Height;
            m_MainPanel.BorderColor = style.ForeColor;
            // buttons
            style = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this, "Buttons");
            ApplyDrawStyle(m_ButtonSave, style);
            ApplyDrawStyle(m_ButtonCancel, style);

            // page buttons
            style = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this, "PageButtons");
            ApplyDrawStyle(m_ButtonAction, style);
            ApplyDrawStyle(m_ButtonAnd, style);
            ApplyDrawStyle(m_ButtonDel, style);
            ApplyDrawStyle(m_BtnReset, style);

            style = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this, "Description");
            m_labelDescp.ForeColor = style.ForeColor;
            m_labelDescp.Font = style.Font;

            style = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this, "Message");
            m_LabelCaption.ForeColor = style.ForeColor;
            m_LabelCaption.Font = style.Font;

            m_ParamStyle = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this, "Parameter");
            m_BorderColor = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this, "BorderColor").ForeColor;
            m_ParamLinkStyle = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this, "LinkParameter");

            // Restyles parameter controls that already exist; controls created later get the
            // cached styles in ShowAlert.
            if (m_CurrentAlert != null)
            {
                for (int i = 0; i < m_ParamPanel.Controls.Count; i++)
                {
                    AceParamCtrlBase ctrl = m_ParamPanel.Controls[i] as AceParamCtrlBase;
                    ctrl.SetDrawStyle(m_ParamStyle, m_BorderColor);
                    if(ctrl is AceParamLinkCtrl)
                    {
                        ((AceParamLinkCtrl)ctrl).SetLinkDrawStyle(m_ParamLinkStyle);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the back color, fore color and font from the style onto the control.
        /// </summary>
        private void ApplyDrawStyle(Control c, DrawStyle ds)
        {
            c.BackColor = ds.BackColor;
            c.ForeColor = ds.ForeColor;
            c.Font = ds.Font;
        }

        #endregion
 
        #region Private Methods

        /// <summary>
        /// Pages are added in this order: loaded alerts with indexes 0, 1 and so on, then the
        /// optional template alert, then the "+" page last. Other handlers rely on "+" being the
        /// last page.
        /// </summary>
        private void BuildPages()
        {
            Alert[] alerts = null;
            if(!string.IsNullOrEmpty(m_ItemId))
            {
                alerts = CoreClient.Instance.GetAlertsToEdit(m_ItemId);
            }
            int index = 0;
            TabPage page = null;
            TabPage loadPage = null;
            m_Alerts = new List<Alert>();
            if (alerts != null)
            {
                m_Alerts = alerts.ToList();
                foreach (Alert alert in m_Alerts)
                {
                    page = AddAlertTabPage(alert.TemplateInfo.Caption, alert, index++);
                    // A zero m_LoadAlertId is skipped, so a loaded alert can never be chosen by id
                    // 0.
                    if(m_LoadAlertId != 0 && m_LoadAlertId == alert.Id)
                    {
                        loadPage = page;
                    }
                }
            }
            if (!string.IsNullOrEmpty(m_TemplateName))
            {
                // A template page wins over the page matched by m_LoadAlertId. If the alert cannot
                // be created, the method returns null and the "+" page is selected.
                loadPage = AddPageForTemaplate(m_TemplateName, index++, null);
            }

            TabPage pageAdd = AddNewTabPage();

            // Clearing the index first makes the next assignment a real change even if the target
            // is already index 0. This makes tabControl1_SelectedIndexChanged run, set
            // m_CurrentAlert and show it. When the "+" page is selected, the handler opens the
            // template dialog.
            m_TabControl.SelectedIndex = -1;
            if(loadPage == null)
            {
                m_TabControl.SelectedTab = pageAdd;
            }
            else
            {
                m_TabControl.SelectedTab = loadPage;
            }
        }

        #endregion
     
        #region Events

        /// <summary>
        /// The timer stops itself during the server round trip so ticks cannot overlap. Exceptions
        /// are ignored, and finally restarts the timer even on the early return when no alert is
        /// selected.
        /// </summary>
        private void m_Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                m_Timer.Stop();
                if (m_CurrentAlert == null)
                {
                    return;
                }

                // Light refresh: the parameter list is not rebuilt, only the message and data.
                UpdCurrentAlertData(false);
                m_LabelCaption.Text = m_CurrentAlert.Message;
            }
            catch
            {

            }
            finally
            {
                m_Timer.Start();
            }
        }

        /// <summary>
        /// Serializes the current alert to XML and asks the server for its refreshed form. A null
        /// reply leaves the alert as it is. Otherwise the result is copied into the existing
        /// instance.
        /// </summary>
        private void UpdCurrentAlertData(bool refreshParams)
        {
            if (m_CurrentAlert == null)
            {
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            string alertXml = m_CurrentAlert.GetAsXmlElement(xmlDoc).OuterXml;
            Alert load= CoreClient.Instance.RefreshAlertToEdit(alertXml, refreshParams);
            if(load == null)
            {
                return;
            }

            // Copying into the same object, rather than replacing it, keeps the tab's Tag and the
            // m_Alerts entry pointing at one alert.
            load.CopyTo(m_CurrentAlert, true);
            m_CurrentAlert.ItemCaption = load.ItemCaption;
            OnCaptionChanged();
        }

        /// <summary>
        /// Creates a new alert for m_ItemId from the template. If creation fails, the passed
        /// tabPage is returned unchanged, which may be null. A null tabPage gets a new tab;
        /// otherwise the given page (the former "+" page) is relabelled and retagged in place.
        /// </summary>
        private TabPage AddPageForTemaplate(string templateId, int tabIndex, TabPage tabPage)
        {
            Alert alert = CoreClient.Instance.CreateAlert(templateId, m_ItemId);
            if(alert == null)// can not create new alert
            {
                return tabPage;
            }

            alert.UpdStatus = UpdStatus.IsNew;
            // The trailing "*" marks a tab whose alert has not been saved yet.
            string templateCaption = alert.TemplateInfo.Caption + "*";
            m_Alerts.Add(alert);
            if (tabPage == null)//new add
            {
               tabPage = AddAlertTabPage(templateCaption, alert, tabIndex);
            }
            else 
            {
                tabPage.Text = templateCaption;
                tabPage.Tag = alert;
            }
            return tabPage;
        }

        private TabPage AddNewTabPage()
        {
            // The "+" text is the marker that the selection handler and GetAlertByPageTag test
            // for.
            TabPage tabPage = new TabPage("+");
            tabPage.Size = new Size(100, 0);
            tabPage.Name = "TabPageAdd";
            m_TabControl.Controls.Add(tabPage);
           
             return tabPage;
        }
        /// <summary>
        /// index feeds both Name and TabIndex; Tag is set only for a non-null alert.
        /// </summary>
        private TabPage AddAlertTabPage(string caption,Alert alert,int index)
        {
            TabPage tabPage = new TabPage(caption);
            tabPage.Size = new Size(224, 0);
            tabPage.Name = "TabPage_"+index;
            tabPage.TabIndex = index;
            if (alert != null)
            {
                tabPage.Tag = alert;
            }
            m_TabControl.Controls.Add(tabPage);
            return tabPage;
        }

        /// <summary>
        /// Closes the article that hosts this control.
        /// </summary>
        private void Close()
        {
            MziArticle art = MziArticle.GetArticle(this);
            art.Close();
        }

        /// <summary>
        /// Selecting the "+" page opens the template dialog. If the dialog is cancelled and "+" is
        /// the only tab, the handler is unhooked and Close is posted through BeginInvoke so it runs
        /// after this event returns. Otherwise the selection steps back one tab. On OK, the "+"
        /// page becomes the new alert's page and a fresh "+" page is appended.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(m_TabControl.SelectedTab == null)
            {
                return;
            }

            TabPage page = m_TabControl.SelectedTab;
            string name = page.Text;
            if(name == "+")
            {
                AlertTemplatesDialog templateForm = new AlertTemplatesDialog(m_ItemId);
                DialogResult res = templateForm.ShowDialog(this);
                if(res != DialogResult.OK)
                {
                    if(m_TabControl.TabCount == 1)
                    {
                        // Unhooking prevents the dialog from reopening while the editor closes.
                        m_TabControl.SelectedIndexChanged -= tabControl1_SelectedIndexChanged;
                        BeginInvoke((MethodInvoker)Close);
                        return;
                    }
                    // Because "+" is last, index minus one is the previous alert tab; the change
                    // re-enters this handler for that tab.
                    m_TabControl.SelectedIndex = m_TabControl.SelectedIndex - 1;
                    return;
                }
                else
                {
                    page = AddPageForTemaplate(templateForm.Selected, m_TabControl.TabCount, page);
                    AddNewTabPage();
                }
            }
            // A page without an Alert tag yields null, and ShowAlert(null) clears the panel.
            Alert alert = page.Tag as Alert;
            m_CurrentAlert = alert;
            ShowAlert(m_CurrentAlert);
        }

        /// <summary>
        /// Layout is suspended on the nested containers while controls are rebuilt, then resumed.
        /// Controls are stacked from Y = 4 with a 4-pixel gap: heights 23 and 30 give Y = 4, 31 and
        /// 65. Each control is added after a Clear, so its child index equals its index in
        /// ParamsList; ParamValueChanged and buttonReset_Click rely on this.
        /// </summary>
        private void ShowAlert(Alert alert)
        {
            m_ParamPanel.SuspendLayout();
            m_MainPanel.SuspendLayout();
            m_TabControl.SuspendLayout();
            this.SuspendLayout();
            
            //set texts
            m_LabelCaption.Text = (alert == null) ? null : alert.Message;
            m_labelDescp.Text = (alert == null)? null : alert.TemplateInfo.Description;

            //pause check time - visible 
            SetPauseCheckPanel(alert);

            //clear controls
            m_ParamPanel.Controls.Clear();
            if (alert != null)
            {
                int width = m_ParamPanel.Width;
                Point pnt = new Point(0, 4);
                List<AlertParameter> parameters = alert.ParamsList;
                foreach (AlertParameter param in parameters)
                {
                    AceParamCtrlBase ctrl = GetControl(param);
                    m_ParamPanel.Controls.Add(ctrl);
                    ctrl.Width = width;
                    ctrl.Location = pnt;
                    pnt.Y += (ctrl.Size.Height + 4);
                    ctrl.ValueChanged += ParamValueChanged;
                    ctrl.SetDrawStyle(m_ParamStyle, m_BorderColor);
                    if(ctrl is AceParamLinkCtrl)
                    {
                        ((AceParamLinkCtrl)ctrl).SetLinkDrawStyle(m_ParamLinkStyle);
                    }
                    // Left and right anchoring lets the width follow the panel when it resizes.
                    ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Right;
                }
            }
            m_ParamPanel.ResumeLayout(true);
            m_MainPanel.ResumeLayout(true);
            m_TabControl.ResumeLayout(true);
            this.ResumeLayout(true);
        }

        /// <summary>
        /// The panel is hidden for a null alert and for templates in ChangeMode. Otherwise the
        /// combo is bound to the pause list, keyed by Minutes and showing Caption. A positive
        /// ChecksInterval selects the matching entry; zero or a negative value leaves no selection.
        /// </summary>
        private void SetPauseCheckPanel(Alert alert)
        {
            if (alert == null || alert.TemplateInfo.ChangeMode)
            {
                m_RepeatChecksPanel.Visible = false;
                return;
            }

            m_ComboBoxRepeatChecks.ValueMember = "Minutes";
            m_ComboBoxRepeatChecks.DisplayMember = "Caption";
            m_ComboBoxRepeatChecks.DataSource = AlertIntervals.PauseChecksList();

            if (alert.ChecksInterval> 0)
            {
                m_ComboBoxRepeatChecks.SelectedValue = alert.ChecksInterval;
            }
            else
            {
                m_ComboBoxRepeatChecks.SelectedIndex = -1;
            }

            m_ChkBoxImmidate.Visible = true;
            // This raises CheckedChanged, but the value now equals m_CurrentAlert.AlertImmediate,
            // so the handler does not mark the alert modified.
            m_ChkBoxImmidate.Checked = alert.AlertImmediate;
            m_RepeatChecksPanel.Visible = true;
        }

        /// <summary>
        /// Any edit turns NotChange into Modified; IsNew and Deleted are kept. For FieldChooser or
        /// Item parameters, the list is scanned from the changed control's index onward, for
        /// example indexes 2 to 4 of 5. If any parameter there has DependentProps, a full refresh
        /// runs; otherwise only the data and message are refreshed.
        /// </summary>
        private void ParamValueChanged(object sender,EventArgs e)
        {
            AceParamCtrlBase c = sender as AceParamCtrlBase;
            if(c == null)
            {
                return;
            }
            AlertParameter param = c.AlertParam;

            param.ValueReadOnly = true;
            if(m_CurrentAlert.UpdStatus == UpdStatus.NotChange)
            {
                m_CurrentAlert.UpdStatus = UpdStatus.Modified;
            }

            bool bRefresh = false;
            if (param.ParameterKind == AlertParamKind.FieldChooser || param.ParameterKind == AlertParamKind.Item)
            {
                int index = m_ParamPanel.Controls.GetChildIndex(c,true);
                for(int i= index;i< m_CurrentAlert.ParamsList.Count;i++)
                {
                    AlertParameter p = m_CurrentAlert.ParamsList[i];
                    if (p.DependentProps)
                    {
                        bRefresh = true;
                        break;
                    }
                }
            }

            if(bRefresh == false)
            {
                UpdCurrentAlertData(false);
                m_LabelCaption.Text = m_CurrentAlert.Message;
                return;
            }

            // Full refresh: MziString controls with DependentProps get their updated parameter. If
            // GetControl would now pick a different control type, for example because a formatter
            // gained a format string, the whole panel is rebuilt.
            UpdCurrentAlertData(true);
            m_LabelCaption.Text = m_CurrentAlert.Message;
            bool showNewParams = false;
            for (int i = 0; i < m_CurrentAlert.ParamsList.Count; i++)
            {
                AlertParameter p = m_CurrentAlert.ParamsList[i];
                if (p.ParameterKind == AlertParamKind.MziString)
                {
                    AceParamCtrlBase pCtrl = m_ParamPanel.Controls[i] as AceParamCtrlBase;
                    // Checks that panel order still matches ParamsList order by comparing
                    // parameter ids.
                    Trace.Assert(pCtrl != null && p!= null && pCtrl.AlertParam.Id == p.Id);
                    if(p.DependentProps)
                    {
                        pCtrl.SetAlertParam(p);
                    }

                    // This control is built only to compare types and is never added to the panel.
                    AceParamCtrlBase pCtrl2 = GetControl(p);
                    if(pCtrl2 != null &&  pCtrl2.GetType() != pCtrl.GetType() )
                    {
                        showNewParams = true;
                    }
                }
            }

            if(showNewParams)
            {
                ShowAlert(m_CurrentAlert);
            }
        }

        /// <summary>
        /// Asks the server for the alert's reset values. If the result equals the current alert,
        /// nothing happens. Otherwise the values are copied in, while the Id and UpdStatus are
        /// restored so the alert keeps its identity and save state. Each existing control, matched
        /// by index, then receives its reset parameter.
        /// </summary>
        private void buttonReset_Click(object sender, EventArgs e)
        {
            if(m_CurrentAlert == null)
            {
                return;
            }
            XmlDocument xmlDoc = new XmlDocument();
            string alertXml = m_CurrentAlert.GetAsXmlElement(xmlDoc).OuterXml;
            Alert load = CoreClient.Instance.ResetAlertData(alertXml);

            int id = m_CurrentAlert.Id;
            UpdStatus update = m_CurrentAlert.UpdStatus;
            if(m_CurrentAlert.Equals(load))
            {
                return;
            }

            load.CopyTo(m_CurrentAlert, false);
            m_CurrentAlert.Id = id;
            m_CurrentAlert.UpdStatus = update;
            m_LabelCaption.Text = m_CurrentAlert.Message;

            for (int i = 0; i < m_CurrentAlert.ParamsList.Count; i++)
            {
                AceParamCtrlBase pCtrl = m_ParamPanel.Controls[i] as AceParamCtrlBase;
                AlertParameter param = m_CurrentAlert.ParamsList[i];
                pCtrl.SetAlertParam(param);
            }
            if (m_CurrentAlert.UpdStatus == UpdStatus.NotChange)
            {
                m_CurrentAlert.UpdStatus = UpdStatus.Modified;
            }
        }

        /// <summary>
        /// After OK, replaces the list of alerts combined with this one and marks a NotChange alert
        /// as Modified.
        /// </summary>
        private void buttonAnd_Click(object sender, EventArgs e)
        {
            if(m_CurrentAlert == null)
            {
                return;
            }

            AlertAndAlert frm = new AlertAndAlert(m_CurrentAlert);            
            DialogResult res = frm.ShowDialog();
            if(res != DialogResult.OK)
            {
                return;
            }

            List<int> load = frm.GetSelectedAlerts();
            if(!m_CurrentAlert.AndAlertsIds.Equals(load))
            {
                m_CurrentAlert.AndAlertsIds = load;
                if(m_CurrentAlert.UpdStatus == UpdStatus.NotChange)
                {
                    m_CurrentAlert.UpdStatus = UpdStatus.Modified;
                }
            }
        }

        /// <summary>
        /// After OK, replaces the action list with the edited one and marks a NotChange alert as
        /// Modified.
        /// </summary>
        private void buttonAction_Click(object sender,EventArgs e)
        {
            if(m_CurrentAlert == null)
            {
                return;
            }

            AlertActionsPanel pan = new AlertActionsPanel(m_CurrentAlert.Message, m_CurrentAlert.ActionsList);
            DialogResult res = pan.ShowDialog();
            if(res != DialogResult.OK)
            {
                return;
            }

            List<AlertActionInfo> load =  pan.GetActionsList();
            if(!m_CurrentAlert.ActionsList.Equals(load))
            {
                m_CurrentAlert.ActionsList = load;
                if (m_CurrentAlert.UpdStatus == UpdStatus.NotChange)
                {
                    m_CurrentAlert.UpdStatus = UpdStatus.Modified;
                }

            }

        }

        /// <summary>
        /// Two tabs means the alert being deleted plus "+". The panel is cleared and the user is
        /// asked whether to leave; an Ignore result makes the editor save and close. A new alert
        /// never reached the server, so it is dropped from m_Alerts. An existing alert is marked
        /// Deleted so SaveChanges sends the deletion.
        /// </summary>
        private void buttonDel_Click(object sender, EventArgs e)
        {
            if(m_CurrentAlert == null)
            {
                return;
            }
            
            m_Timer.Stop();
            bool exitAfterSave = false;
            if(m_TabControl.TabCount == 2)
            {
                ShowAlert(null);
                AceMessageBoxResult ar = AceMessageBox.Show(this, AceMessageBoxButtons.AbortRetryIgnore,
                    new string[] {"צא","צור התראה"}, AceMessageBoxResult.Ignore,
                    "אין התראות", "כל ההתראות נמחקו.האם לצאת או ליצור התראה חדשה? ");
                            
                // exit editor
                if (ar == AceMessageBoxResult.Ignore)
                {
                    exitAfterSave = true;
                }
            }

            if (m_CurrentAlert.UpdStatus == UpdStatus.IsNew)
            {
                m_Alerts.Remove(m_CurrentAlert);
                m_CurrentAlert = null;
            }
            else
            {
                m_CurrentAlert.UpdStatus = UpdStatus.Deleted;
            }
            if (exitAfterSave)
            {
                SaveChanges();
                Close();
                return;
            }
            else
            {
                // The timer restarts before the tab is removed. Removing the selected tab moves
                // the selection, and the selection handler then shows whichever tab becomes
                // selected.
                m_Timer.Start();
            }
            m_TabControl.TabPages.Remove(m_TabControl.SelectedTab);
        }

        /// <summary>
        /// Returns null for the "+" page and throws when the Tag is not an Alert, including a null
        /// Tag.
        /// </summary>
        private Alert GetAlertByPageTag(TabPage page)
        {
            if(page.Text == "+")
            {
                return null;
            }

            object o = page.Tag;
            if(!(o is Alert))
            {
                throw new Exception("Unknown tag in page " + page.Name);
            }
            return  o as Alert;
        }

        /// <summary>
        /// MziString maps to TextBox when there is no format string, and to Double otherwise. For
        /// Double, a DateTime data type whose formatter prints "[hHms]" gets a time control, and
        /// any other DateTime gets a date control. Every other case, including no formatter, gets a
        /// decimal control. Unhandled kinds throw.
        /// </summary>
        private AceParamCtrlBase GetControl(AlertParameter param)
        {
            AceParamCtrlBase ret = null;
            AlertParamKind kind = param.ParameterKind;
            if(kind == AlertParamKind.MziString)
            {
                if(param.Formatter == null || string.IsNullOrEmpty(param.Formatter.FormatString))
                {
                    kind = AlertParamKind.TextBox;
                }
                else
                {
                    kind = AlertParamKind.Double;
                }
            }
            switch (kind)
            {
                case AlertParamKind.ComboBox:
                    ret = new AceParamCombokBox(param);
                    break;
                case AlertParamKind.Double:
                    Type dataType = null;
                    if(param.Formatter != null)
                    {
                        dataType = param.Formatter.GetDataType();
                    }

                    if(dataType == typeof(DateTime))
                    {
                        if(param.Formatter.ToString() == "[hHms]")
                        {
                            ret = new AceParamTimeCtrl(param); 
                        }
                        else
                        {
                            ret = new AceParamDateCtrl(param);
                        }
                    }
                    else
                    {
                        ret = new AceParamDecimalCtrl(param);
                    }                 
                    break;
                case AlertParamKind.TextBox:
                    ret = new AceParamTextBox(param);
                    break;
                case AlertParamKind.FieldChooser:
                    ret = new AceParamFieldCtrl(param);
                    break;
                case AlertParamKind.Item:
                    ret = new AceParamItemCtrl(param);
                    break;
                case AlertParamKind.Operator:
                    ret = new AceParamOperatorCtrl(param);
                    break;
                default:
                    throw new Exception("AceParamCtrl - un handel/known AlertParamKind : " + param.ParameterKind);
            }
            return ret;
        }

        /// <summary>
        /// Marks the alert modified only when the box really differs from the stored flag.
        /// </summary>
        private void m_ChkBoxImmidate_CheckedChanged(object sender, EventArgs e)
        {
            if(m_CurrentAlert == null)
            {
                return;
            }
            if (m_CurrentAlert.AlertImmediate!= m_ChkBoxImmidate.Checked)
            {
                m_CurrentAlert.AlertImmediate= m_ChkBoxImmidate.Checked;
                if (m_CurrentAlert.UpdStatus == UpdStatus.NotChange)
                {
                    m_CurrentAlert.UpdStatus = UpdStatus.Modified;
                }
            }
        }

        /// <summary>
        /// Ignores a null selection and a zero value. A different interval is stored, and a
        /// NotChange alert becomes Modified.
        /// </summary>
        private void m_ComboBoxRepeatChecks_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if(m_ComboBoxRepeatChecks.SelectedValue == null)
            {
                return;
            }
            
            if(m_CurrentAlert == null)
            {
                return;
            }
            int load = (int)m_ComboBoxRepeatChecks.SelectedValue;
            if( load != m_CurrentAlert.ChecksInterval  && load != 0)
            {
                m_CurrentAlert.ChecksInterval  = load;
                if (m_CurrentAlert.UpdStatus == UpdStatus.NotChange)
                {
                    m_CurrentAlert.UpdStatus = UpdStatus.Modified;
                }
            }
        }
        
        /// <summary>
        /// Closes without saving; pending changes in m_Alerts are dropped.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            m_Timer.Stop();
            Close();
        }

        /// <summary>
        /// The timer stops before saving so no refresh runs while alerts are sent.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            m_Timer.Stop();
            SaveChanges();
            Close();            
        }

        /// <summary>
        /// Actions are suspended for the whole save and resumed in finally, even after an
        /// exception. Each changed alert is sent as XML. The first non-empty failure message stops
        /// the loop, so later alerts are not sent. For example, two modified alerts followed by a
        /// failing third produce a two-line summary, then a separate failure box.
        /// </summary>
        private void SaveChanges()
        {            
            string failMsg = null;
            StringBuilder msg = new StringBuilder();
            AlertActionPerformer.Instance.SuspendActoins = true;
            try
            {
                
                foreach (Alert alert in m_Alerts)
                {
                    if(alert.UpdStatus == UpdStatus.NotChange)
                    {
                        continue;
                    }
                    XmlDocument xmlDoc = new XmlDocument();
                    string alertXml = alert.GetAsXmlElement(xmlDoc).OuterXml;                 
                    failMsg = CoreClient.Instance.ModifyAlert(alertXml);                    
                    if (!string.IsNullOrEmpty(failMsg))
                        break;

                   if (alert.UpdStatus == UpdStatus.Deleted)
                   {                       
                       msg.AppendFormat("התראה נמחקה: {0}\n", alert.Message);
                   }
                   else if (alert.UpdStatus == UpdStatus.IsNew)
                   {
                       msg.AppendFormat("התראה חדשה: {0}\n", alert.Message);
                   }
                   else if (alert.UpdStatus == UpdStatus.Modified)
                   {
                       msg.AppendFormat("התראה התעדכנה: {0}\n", alert.Message);
                   }
                }

                if (msg.Length > 0)
                {
                    // Drops the final "\n" left by the last summary line.
                    msg.Remove(msg.Length - 1, 1);
                    AceMessageBox.Show(this, "שמירת התראות", msg.ToString());
                }

                if (!string.IsNullOrEmpty(failMsg))
                {
                    AceMessageBox.Show(this, "שמירת התראות", failMsg + " : נכשל");
                }
            }
            catch (Exception ex)
            {
                AceMessageBox.Show(this, "שמירת התראות", ex.Message + " : נכשל");
            }
            finally
            {
                AlertActionPerformer.Instance.SuspendActoins = false;
            }
        }

        #endregion

        /// <summary>
        /// Stops and disposes the timer and the components, then removes the skin handler. A new
        /// delegate for the same method and target compares equal, so the unsubscription matches
        /// the original.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Dispose();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }            
            if (disposing)
            {
                AceSkinManager.Instance.CurrentSkinChanged -= new SkinEventHandler(Instance_CurrentSkinChanged);
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button m_ButtonSave;
        private System.Windows.Forms.Button m_ButtonCancel;
        private PanelForTabs m_MainPanel;
        /// <summary>
        /// The 22-pixel tab strip is docked at the top, and its pages have zero height; the shared
        /// panels below show the selected alert.
        /// </summary>
        private System.Windows.Forms.TabControl m_TabControl;
        /// <summary>
        /// Designer placeholder, removed by the Clear in OnControlActivate.
        /// </summary>
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Button m_BtnReset;
        private System.Windows.Forms.Panel m_RepeatChecksPanel;
        private System.Windows.Forms.CheckBox m_ChkBoxImmidate;
        private System.Windows.Forms.Label m_LabelRepeat;
        private System.Windows.Forms.ComboBox m_ComboBoxRepeatChecks;
        private System.Windows.Forms.Label m_LabelCaption;
        private System.Windows.Forms.Button m_ButtonAnd;
        private System.Windows.Forms.Button m_ButtonDel;
        private System.Windows.Forms.Label m_labelDescp;
        /// <summary>
        /// Holds the per-parameter controls; ShowAlert keeps their child order equal to the
        /// ParamsList order.
        /// </summary>
        private System.Windows.Forms.Panel m_ParamPanel;
        private System.Windows.Forms.Button m_ButtonAction;
        private System.Windows.Forms.SplitContainer splitContainer1;
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_ButtonSave = new System.Windows.Forms.Button();
            this.m_ButtonCancel = new System.Windows.Forms.Button();
            this.m_MainPanel = new Solvelin.Ace.UI.PanelForTabs();
            this.m_TabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.m_BtnReset = new System.Windows.Forms.Button();
            this.m_RepeatChecksPanel = new System.Windows.Forms.Panel();
            this.m_ChkBoxImmidate = new System.Windows.Forms.CheckBox();
            this.m_LabelRepeat = new System.Windows.Forms.Label();
            this.m_ComboBoxRepeatChecks = new System.Windows.Forms.ComboBox();
            this.m_LabelCaption = new System.Windows.Forms.Label();
            this.m_ButtonAnd = new System.Windows.Forms.Button();
            this.m_ButtonDel = new System.Windows.Forms.Button();
            this.m_labelDescp = new System.Windows.Forms.Label();
            this.m_ParamPanel = new System.Windows.Forms.Panel();
            this.m_ButtonAction = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.m_MainPanel.SuspendLayout();
            this.m_TabControl.SuspendLayout();
            this.m_RepeatChecksPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_ButtonSave
            // 
            this.m_ButtonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ButtonSave.Location = new System.Drawing.Point(291, 6);
            this.m_ButtonSave.Name = "m_ButtonSave";
            this.m_ButtonSave.Size = new System.Drawing.Size(105, 27);
            this.m_ButtonSave.TabIndex = 6;
            this.m_ButtonSave.Text = "החל שינויים";
            this.m_ButtonSave.UseVisualStyleBackColor = true;
            this.m_ButtonSave.Click += new EventHandler(this.buttonSave_Click);
            // 
            // m_ButtonCancel
            // 
            this.m_ButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_ButtonCancel.Location = new System.Drawing.Point(121, 6);
            this.m_ButtonCancel.Name = "m_ButtonCancel";
            this.m_ButtonCancel.Size = new System.Drawing.Size(164, 27);
            this.m_ButtonCancel.TabIndex = 7;
            this.m_ButtonCancel.Text = "צא בלי לשמור שינויים";
            this.m_ButtonCancel.UseVisualStyleBackColor = true;
            this.m_ButtonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // m_MainPanel
            // 
            this.m_MainPanel.BackColor = System.Drawing.SystemColors.Control;
            this.m_MainPanel.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.m_MainPanel.Controls.Add(this.m_TabControl);
            this.m_MainPanel.Controls.Add(this.m_BtnReset);
            this.m_MainPanel.Controls.Add(this.m_RepeatChecksPanel);
            this.m_MainPanel.Controls.Add(this.m_LabelCaption);
            this.m_MainPanel.Controls.Add(this.m_ButtonAnd);
            this.m_MainPanel.Controls.Add(this.m_ButtonDel);
            this.m_MainPanel.Controls.Add(this.m_labelDescp);
            this.m_MainPanel.Controls.Add(this.m_ParamPanel);
            this.m_MainPanel.Controls.Add(this.m_ButtonAction);
            this.m_MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_MainPanel.Location = new System.Drawing.Point(0, 0);
            this.m_MainPanel.Name = "m_MainPanel";
            this.m_MainPanel.Size = new System.Drawing.Size(410, 485);
            this.m_MainPanel.TabIndex = 11;
            // 
            // m_TabControl
            // 
            this.m_TabControl.Controls.Add(this.tabPage1);
            this.m_TabControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_TabControl.ItemSize = new System.Drawing.Size(25, 18);
            this.m_TabControl.Location = new System.Drawing.Point(0, 0);
            this.m_TabControl.Name = "m_TabControl";
            this.m_TabControl.RightToLeftLayout = true;
            this.m_TabControl.SelectedIndex = 0;
            this.m_TabControl.Size = new System.Drawing.Size(410, 22);
            this.m_TabControl.TabIndex = 32;
            this.m_TabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(402, 0);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // m_BtnReset
            // 
            this.m_BtnReset.Location = new System.Drawing.Point(15, 78);
            this.m_BtnReset.Name = "m_BtnReset";
            this.m_BtnReset.Size = new System.Drawing.Size(51, 27);
            this.m_BtnReset.TabIndex = 29;
            this.m_BtnReset.Text = "אפס";
            this.m_BtnReset.UseVisualStyleBackColor = true;
            this.m_BtnReset.Click += new System.EventHandler(this.buttonReset_Click);
            // 
            // m_RepeatChecksPanel
            // 
            this.m_RepeatChecksPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_RepeatChecksPanel.CausesValidation = false;
            this.m_RepeatChecksPanel.Controls.Add(this.m_ChkBoxImmidate);
            this.m_RepeatChecksPanel.Controls.Add(this.m_LabelRepeat);
            this.m_RepeatChecksPanel.Controls.Add(this.m_ComboBoxRepeatChecks);
            this.m_RepeatChecksPanel.Location = new System.Drawing.Point(90, 406);
            this.m_RepeatChecksPanel.Name = "m_RepeatChecksPanel";
            this.m_RepeatChecksPanel.Size = new System.Drawing.Size(305, 70);
            this.m_RepeatChecksPanel.TabIndex = 28;
            // 
            // m_ChkBoxImmidate
            // 
            this.m_ChkBoxImmidate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ChkBoxImmidate.AutoSize = true;
            this.m_ChkBoxImmidate.Location = new System.Drawing.Point(134, 44);
            this.m_ChkBoxImmidate.Name = "m_ChkBoxImmidate";
            this.m_ChkBoxImmidate.Size = new System.Drawing.Size(156, 19);
            this.m_ChkBoxImmidate.TabIndex = 22;
            this.m_ChkBoxImmidate.Text = "התראה מיידית במופע חזור";
            this.m_ChkBoxImmidate.UseVisualStyleBackColor = true;
            this.m_ChkBoxImmidate.CheckedChanged += new System.EventHandler(this.m_ChkBoxImmidate_CheckedChanged);
            // 
            // m_LabelRepeat
            // 
            this.m_LabelRepeat.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_LabelRepeat.Location = new System.Drawing.Point(194, 10);
            this.m_LabelRepeat.Name = "m_LabelRepeat";
            this.m_LabelRepeat.Size = new System.Drawing.Size(99, 23);
            this.m_LabelRepeat.TabIndex = 21;
            this.m_LabelRepeat.Text = "התראה חוזרת ";
            this.m_LabelRepeat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_ComboBoxRepeatChecks
            // 
            this.m_ComboBoxRepeatChecks.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ComboBoxRepeatChecks.FormattingEnabled = true;
            this.m_ComboBoxRepeatChecks.Location = new System.Drawing.Point(134, 10);
            this.m_ComboBoxRepeatChecks.Name = "m_ComboBoxRepeatChecks";
            this.m_ComboBoxRepeatChecks.Size = new System.Drawing.Size(54, 23);
            this.m_ComboBoxRepeatChecks.TabIndex = 20;
            this.m_ComboBoxRepeatChecks.SelectionChangeCommitted += new System.EventHandler(this.m_ComboBoxRepeatChecks_SelectionChangeCommitted);
            // 
            // m_LabelCaption
            // 
            this.m_LabelCaption.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_LabelCaption.ForeColor = System.Drawing.Color.Firebrick;
            this.m_LabelCaption.Location = new System.Drawing.Point(90, 74);
            this.m_LabelCaption.Name = "m_LabelCaption";
            this.m_LabelCaption.Size = new System.Drawing.Size(308, 32);
            this.m_LabelCaption.TabIndex = 27;
            this.m_LabelCaption.Text = "כותרת: \'מחזור\' לטבע גדול מ 12,340 ומחוץ לתחן השיפוט העירוני";
            // 
            // m_ButtonAnd
            // 
            this.m_ButtonAnd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_ButtonAnd.Location = new System.Drawing.Point(15, 441);
            this.m_ButtonAnd.Name = "m_ButtonAnd";
            this.m_ButtonAnd.Size = new System.Drawing.Size(69, 27);
            this.m_ButtonAnd.TabIndex = 26;
            this.m_ButtonAnd.Text = "תנאי וגם: ";
            this.m_ButtonAnd.UseVisualStyleBackColor = true;
            this.m_ButtonAnd.Visible = false;
            this.m_ButtonAnd.Click += new System.EventHandler(this.buttonAnd_Click);
            // 
            // m_ButtonDel
            // 
            this.m_ButtonDel.Location = new System.Drawing.Point(15, 42);
            this.m_ButtonDel.Name = "m_ButtonDel";
            this.m_ButtonDel.Size = new System.Drawing.Size(52, 27);
            this.m_ButtonDel.TabIndex = 24;
            this.m_ButtonDel.Text = "מחק";
            this.m_ButtonDel.UseVisualStyleBackColor = true;
            this.m_ButtonDel.Click += new System.EventHandler(this.buttonDel_Click);
            // 
            // m_labelDescp
            // 
            this.m_labelDescp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_labelDescp.Location = new System.Drawing.Point(90, 37);
            this.m_labelDescp.Name = "m_labelDescp";
            this.m_labelDescp.Size = new System.Drawing.Size(308, 30);
            this.m_labelDescp.TabIndex = 22;
            this.m_labelDescp.Text = "התראה זאת מתרחשת כאשר\r\nהמחזור גדול מערך שנתן המשתמש";
            // 
            // m_ParamPanel
            // 
            this.m_ParamPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ParamPanel.Location = new System.Drawing.Point(14, 111);
            this.m_ParamPanel.Name = "m_ParamPanel";
            this.m_ParamPanel.Size = new System.Drawing.Size(382, 288);
            this.m_ParamPanel.TabIndex = 25;
            // 
            // m_ButtonAction
            // 
            this.m_ButtonAction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_ButtonAction.Location = new System.Drawing.Point(15, 406);
            this.m_ButtonAction.Name = "m_ButtonAction";
            this.m_ButtonAction.Size = new System.Drawing.Size(51, 27);
            this.m_ButtonAction.TabIndex = 14;
            this.m_ButtonAction.Text = "אקשן";
            this.m_ButtonAction.UseVisualStyleBackColor = true;
            this.m_ButtonAction.Visible = false;
            this.m_ButtonAction.Click += new System.EventHandler(this.buttonAction_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.m_MainPanel);
            this.splitContainer1.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.m_ButtonCancel);
            this.splitContainer1.Panel2.Controls.Add(this.m_ButtonSave);
            this.splitContainer1.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.splitContainer1.Size = new System.Drawing.Size(410, 530);
            this.splitContainer1.SplitterDistance = 485;
            this.splitContainer1.TabIndex = 12;
            // 
            // AlertEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.Name = "AlertEditor";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Size = new System.Drawing.Size(410, 530);
            this.m_MainPanel.ResumeLayout(false);
            this.m_TabControl.ResumeLayout(false);
            this.m_RepeatChecksPanel.ResumeLayout(false);
            this.m_RepeatChecksPanel.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }

    #endregion
}
