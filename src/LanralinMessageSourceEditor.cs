/*
 * Provides a small control for entering or showing a message source URL, with Add and Edit buttons
 * placed at the same spot. New prepares the text box for a new entry and shows Add, while Edit
 * fills the box from an existing source and hides both buttons. Button clicks are forwarded as
 * AddButtonClick and EditButtonClick with this control as sender, and the host reads the entered
 * text through Url. Colors, fonts and button images come from the current skin, except in design
 * mode.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Solvelin.Ace.Util;
using Lanralin.Message;

namespace Solvelin.Ace.UI
{
    public class LanralinMessageSourceEditor : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Prefilled text for a new entry. If the user types nothing, Url returns this prefix, not
        /// an empty string.
        /// </summary>
        private const string m_DefaulLanralinMessageSourceText = "http://";
        private System.Windows.Forms.Label m_LanralinMessageSourcelbl;
        private System.Windows.Forms.TextBox m_LanralinMessageSourceTxt;
        private System.Windows.Forms.Button m_AddBtn;
        private System.Windows.Forms.Button m_EditBtn;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public event EventHandler AddButtonClick;
        public event EventHandler EditButtonClick;

        /// <summary>
        /// The skin is applied after InitializeComponent so it replaces the designer's colors and
        /// images. The Edit button starts hidden, and no member of this control makes it visible
        /// again.
        /// </summary>
        public LanralinMessageSourceEditor()
        {
            InitializeComponent();
            OnSkinChanged();
            m_AddBtn.Click += new EventHandler(HandleAddBtnClick);
            m_EditBtn.Click += new EventHandler(HandleEditBtnClick);
            m_EditBtn.Visible = false;
        }

        /// <summary>
        /// Null does nothing. Shows the source's URL, or empty text if it has none, and disables
        /// the box for default sources. It hides both buttons, so no click event can come from the
        /// control until New is called.
        /// </summary>
        public void Edit(LanralinMessageSource feed)
        {
            if (feed == null)
            {
                return;
            }
            if (feed.Url != null)
            {
                m_LanralinMessageSourceTxt.Text = feed.Url;
            }
            else
            {
                m_LanralinMessageSourceTxt.Text = string.Empty;
            }
            m_LanralinMessageSourceTxt.Enabled = !feed.IsDefault;
            m_AddBtn.Visible = m_EditBtn.Visible = false;
        }

        /// <summary>
        /// Resets the box to the default prefix and shows Add. BringToFront lifts it above the Edit
        /// button, which sits at the same location.
        /// </summary>
        public void New()
        {
            m_LanralinMessageSourceTxt.Enabled = true;
            m_LanralinMessageSourceTxt.Text = m_DefaulLanralinMessageSourceText;
            m_AddBtn.Visible = true;
            m_AddBtn.BringToFront();
        }

        /// <summary>
        /// The sender is this control, not the button, so handlers can read Url from it.
        /// </summary>
        private void HandleEditBtnClick(object sender, EventArgs e)
        {
            if (EditButtonClick != null)
            {
                EditButtonClick(this, EventArgs.Empty);
            }
        }

        private void HandleAddBtnClick(object sender, EventArgs e)
        {
            if (AddButtonClick != null)
            {
                AddButtonClick(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Public so the host can reapply the skin after it changes. In design mode it returns
        /// before touching AceSkinManager or ImageLoader. The style used is the one looked up for
        /// MessagesSourceChooser.
        /// </summary>
        public void OnSkinChanged()
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                return;
            }

            DrawStyle dw = AceSkinManager.Instance.CurrentSkin.TypeGetDrawStyle(typeof(MessagesSourceChooser), String.Empty);

            this.BackColor = dw.BackColor;
            this.Font = dw.Font;
            this.ForeColor = dw.ForeColor;

            m_AddBtn.BackColor = dw.BackColor;
            m_AddBtn.Font = dw.Font;
            m_AddBtn.ForeColor = dw.ForeColor;

            m_LanralinMessageSourcelbl.BackColor = dw.BackColor;
            m_LanralinMessageSourcelbl.Font = dw.Font;
            m_LanralinMessageSourcelbl.ForeColor = dw.ForeColor;

            m_LanralinMessageSourceTxt.BackColor = dw.BackColor;
            m_LanralinMessageSourceTxt.Font = dw.Font;
            m_LanralinMessageSourceTxt.ForeColor = dw.ForeColor;

            m_EditBtn.BackColor = dw.BackColor;
            m_EditBtn.Font = dw.Font;
            m_EditBtn.ForeColor = dw.ForeColor;

            m_AddBtn.Image = ImageLoader.Load("AddGraph.png");
            m_EditBtn.Image = ImageLoader.Load("Edit.png");
        }

        /// <summary>
        /// Offers a link effect only when the drag carries the UniformResourceLocator format, with
        /// conversion allowed; anything else is refused.
        /// </summary>
        private void HandleLanralinMessageSourceTxtDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetData("UniformResourceLocator", true) != null)
            {
                e.Effect = DragDropEffects.Link;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Reads plain string data, not the URL format checked on DragEnter. If no string is
        /// available, Text is set to null, which a TextBox shows as empty.
        /// </summary>
        private void HandleLanralinMessageSourceTxtDragDrop(object sender, DragEventArgs e)
        {
            m_LanralinMessageSourceTxt.Text = e.Data.GetData(typeof(System.String)) as System.String;
        }

        /// <summary>
        /// Trimmed text. It may be the default prefix or empty, and nothing here checks that it is
        /// a URL.
        /// </summary>
        public string Url
        {
            get
            {
                return m_LanralinMessageSourceTxt.Text.Trim();
            }
        }

        #region Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both buttons are placed at (5, 42), so their visibility and BringToFront decide which
        /// one is seen.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LanralinMessageSourceEditor));
            this.m_LanralinMessageSourcelbl = new System.Windows.Forms.Label();
            this.m_LanralinMessageSourceTxt = new System.Windows.Forms.TextBox();
            this.m_AddBtn = new System.Windows.Forms.Button();
            this.m_EditBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_LanralinMessageSourcelbl
            // 
            this.m_LanralinMessageSourcelbl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_LanralinMessageSourcelbl.AutoSize = true;
            this.m_LanralinMessageSourcelbl.Location = new System.Drawing.Point(180, 4);
            this.m_LanralinMessageSourcelbl.Name = "m_LanralinMessageSourcelbl";
            this.m_LanralinMessageSourcelbl.Size = new System.Drawing.Size(79, 13);
            this.m_LanralinMessageSourcelbl.TabIndex = 5;
            this.m_LanralinMessageSourcelbl.Text = "הזן RSS Feed:";
            // 
            // m_LanralinMessageSourceTxt
            // 
            this.m_LanralinMessageSourceTxt.AllowDrop = true;
            this.m_LanralinMessageSourceTxt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_LanralinMessageSourceTxt.Location = new System.Drawing.Point(4, 20);
            this.m_LanralinMessageSourceTxt.Name = "m_LanralinMessageSourceTxt";
            this.m_LanralinMessageSourceTxt.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_LanralinMessageSourceTxt.Size = new System.Drawing.Size(255, 20);
            this.m_LanralinMessageSourceTxt.TabIndex = 4;
            this.m_LanralinMessageSourceTxt.Text = LanralinMessageSourceEditor.m_DefaulLanralinMessageSourceText;
            this.m_LanralinMessageSourceTxt.DragDrop += new System.Windows.Forms.DragEventHandler(this.HandleLanralinMessageSourceTxtDragDrop);
            this.m_LanralinMessageSourceTxt.DragEnter += new System.Windows.Forms.DragEventHandler(this.HandleLanralinMessageSourceTxtDragEnter);
            // 
            // m_AddBtn
            // 
            this.m_AddBtn.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.m_AddBtn.Image = ((System.Drawing.Image)(resources.GetObject("m_AddBtn.Image")));
            this.m_AddBtn.Location = new System.Drawing.Point(5, 42);
            this.m_AddBtn.Name = "m_AddBtn";
            this.m_AddBtn.Size = new System.Drawing.Size(25, 25);
            this.m_AddBtn.TabIndex = 6;
            this.m_AddBtn.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.m_AddBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.m_AddBtn.UseVisualStyleBackColor = true;
            // 
            // m_EditBtn
            // 
            this.m_EditBtn.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.m_EditBtn.Image = ((System.Drawing.Image)(resources.GetObject("m_EditBtn.Image")));
            this.m_EditBtn.Location = new System.Drawing.Point(5, 42);
            this.m_EditBtn.Name = "m_EditBtn";
            this.m_EditBtn.Size = new System.Drawing.Size(25, 25);
            this.m_EditBtn.TabIndex = 11;
            this.m_EditBtn.Text = "שנה";
            this.m_EditBtn.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.m_EditBtn.UseVisualStyleBackColor = true;
            // 
            // LanralinMessageSourceEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_LanralinMessageSourcelbl);
            this.Controls.Add(this.m_LanralinMessageSourceTxt);
            this.Controls.Add(this.m_AddBtn);
            this.Controls.Add(this.m_EditBtn);
            this.Name = "LanralinMessageSourceEditor";
            this.Size = new System.Drawing.Size(262, 70);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
        #endregion
    }

}
