// Stand-in for the third-party Microsoft.Data.ConnectionUI.Dialog library: the data connection
// dialog, where a data source and provider are chosen, the provider's properties are edited in its
// own control, and the connection is tested.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Data.ConnectionUI.Dialog
{
    public class DataConnectionDialog : Form
    {
        /// <summary>
        /// The data source and provider are picked from drop-downs in this dialog itself, whereas
        /// the library's Connection Properties dialog shows the data source as fixed text with a
        /// Change button that opens a separate data source dialog.
        /// </summary>
        private readonly ComboBox m_Sources = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox m_Providers = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Label m_Description = new Label { AutoSize = true, ForeColor = SystemColors.GrayText };
        private readonly Panel m_Host = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8) };
        /// <summary>
        /// This stub has no Advanced button, which in the library opens a property grid listing
        /// every connection property of the chosen provider.
        /// </summary>
        private readonly Button m_Test = new Button { Text = "Test Connection", AutoSize = true };
        private readonly Button m_Ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
        private readonly Button m_Cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        private IDataConnectionProperties m_Properties;
        private string m_PendingConnectionString;

        public DataConnectionDialog()
        {
            Text = "Connection Properties";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 240);
            DataSources = new List<DataSource>();

            var top = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(8) };
            top.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            top.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            top.Controls.Add(new Label { Text = "Data source:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            top.Controls.Add(m_Sources, 1, 0);
            top.Controls.Add(new Label { Text = "Data provider:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            top.Controls.Add(m_Providers, 1, 1);
            top.Controls.Add(m_Description, 1, 2);
            m_Sources.Dock = m_Providers.Dock = DockStyle.Fill;

            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(4) };
            bottom.Controls.AddRange(new Control[] { m_Cancel, m_Ok, m_Test });

            Controls.Add(m_Host);
            Controls.Add(top);
            Controls.Add(bottom);
            AcceptButton = m_Ok;
            CancelButton = m_Cancel;

            m_Sources.SelectedIndexChanged += (s, e) => FillProviders();
            m_Providers.SelectedIndexChanged += (s, e) => ShowProvider();
            m_Test.Click += (s, e) => TestConnection();
        }

        public IList<DataSource> DataSources { get; private set; }

        public DataSource SelectedDataSource
        {
            get { return m_Sources.SelectedItem as DataSource; }
            set { EnsureFilled(); m_Sources.SelectedItem = value; }
        }

        public DataProvider SelectedDataProvider
        {
            get { return m_Providers.SelectedItem as DataProvider; }
            set { m_Providers.SelectedItem = value; }
        }

        /// <summary>The properties of the chosen provider, as edited in its control.</summary>
        public IDataConnectionProperties ConnectionProperties { get { return m_Properties; } }

        public string ConnectionString
        {
            get { return m_Properties == null ? m_PendingConnectionString : m_Properties.ToFullString(); }
            set
            {
                m_PendingConnectionString = value;
                ShowProvider();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            EnsureFilled();
            base.OnLoad(e);
        }

        private void EnsureFilled()
        {
            if (m_Sources.Items.Count == DataSources.Count) return;
            m_Sources.Items.Clear();
            m_Sources.Items.AddRange(DataSources.Cast<object>().ToArray());
            if (m_Sources.Items.Count > 0)
                m_Sources.SelectedIndex = 0;
        }

        private void FillProviders()
        {
            m_Providers.Items.Clear();
            var src = SelectedDataSource;
            if (src != null)
                m_Providers.Items.AddRange(src.Providers.Cast<object>().ToArray());
            if (m_Providers.Items.Count > 0)
                m_Providers.SelectedIndex = 0;
            else
                ShowProvider();
        }

        private void ShowProvider()
        {
            m_Host.Controls.Clear();
            if (m_Properties != null)
                m_Properties.PropertyChanged -= HandlePropertyChanged;
            var prov = SelectedDataProvider;
            m_Description.Text = prov == null ? string.Empty : prov.GetDescription(SelectedDataSource);
            m_Properties = prov == null ? null : prov.CreateConnectionProperties();
            if (m_Properties != null)
            {
                if (!string.IsNullOrEmpty(m_PendingConnectionString))
                    m_Properties.Parse(m_PendingConnectionString);
                m_Properties.PropertyChanged += HandlePropertyChanged;
                var ui = prov.CreateConnectionUIControl(SelectedDataSource);
                if (ui != null)
                {
                    ui.Initialize(m_Properties);
                    ui.LoadProperties();
                    var c = ui as Control;
                    if (c != null)
                    {
                        c.Dock = DockStyle.Fill;
                        m_Host.Controls.Add(c);
                    }
                }
            }
            UpdateButtons();
        }

        private void HandlePropertyChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            m_Ok.Enabled = m_Test.Enabled = m_Properties != null && m_Properties.IsComplete;
        }

        /// <summary>Tests the connection and says whether it succeeded; returns the failure or null.</summary>
        public Exception TestConnection()
        {
            if (m_Properties == null) return null;
            Exception err = null;
            try
            {
                m_Properties.Test();
            }
            catch (Exception ex)
            {
                err = ex;
            }
            if (Visible)
                MessageBox.Show(this, err == null ? "Test connection succeeded." : err.Message, Text, MessageBoxButtons.OK,
                    err == null ? MessageBoxIcon.Information : MessageBoxIcon.Error);
            return err;
        }
    }
}
