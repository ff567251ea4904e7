namespace Solvelin.Ace.UI
{
  partial class StyleEdit
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.tree = new System.Windows.Forms.TreeView();
      this.styles = new System.Windows.Forms.ListBox();
      this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.MenuItemDelFont = new System.Windows.Forms.ToolStripMenuItem();
      this.MenuItemDelBack = new System.Windows.Forms.ToolStripMenuItem();
      this.MenuItemDelFore = new System.Windows.Forms.ToolStripMenuItem();
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.cbAdvanced = new System.Windows.Forms.CheckBox();
      this.button1 = new System.Windows.Forms.Button();
      this.FontSize = new System.Windows.Forms.NumericUpDown();
      this.applyGlobal = new System.Windows.Forms.CheckBox();
      this.ChangeFont = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.buttonOK = new System.Windows.Forms.Button();
      this.colorDialog1 = new System.Windows.Forms.ColorDialog();
      this.webColorPicker1 = new Lanralin.UI.WebColorPicker();
      this.fontDialog1 = new System.Windows.Forms.FontDialog();
      this.contextMenuStrip1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.FontSize)).BeginInit();
      this.SuspendLayout();
      // 
      // tree
      // 
      this.tree.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tree.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tree.Location = new System.Drawing.Point(0, 0);
      this.tree.Name = "tree";
      this.tree.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      this.tree.RightToLeftLayout = true;
      this.tree.Size = new System.Drawing.Size(267, 222);
      this.tree.TabIndex = 0;
      this.tree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
      this.tree.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tree_KeyDown);
      // 
      // styles
      // 
      this.styles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.styles.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.styles.ContextMenuStrip = this.contextMenuStrip1;
      this.styles.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      this.styles.FormattingEnabled = true;
      this.styles.ItemHeight = 15;
      this.styles.Location = new System.Drawing.Point(5, 36);
      this.styles.Name = "styles";
      this.styles.Size = new System.Drawing.Size(259, 167);
      this.styles.TabIndex = 1;
      this.styles.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.styles_DrawItem);
      this.styles.SelectedIndexChanged += new System.EventHandler(this.styles_SelectedIndexChanged);
      this.styles.DoubleClick += new System.EventHandler(this.styles_DoubleClick);
      this.styles.MouseDown += new System.Windows.Forms.MouseEventHandler(this.styles_MouseDown);
      // 
      // contextMenuStrip1
      // 
      this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuItemDelFont,
            this.MenuItemDelBack,
            this.MenuItemDelFore});
      this.contextMenuStrip1.Name = "contextMenuStrip1";
      this.contextMenuStrip1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      this.contextMenuStrip1.Size = new System.Drawing.Size(174, 70);
      this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
      // 
      // MenuItemDelFont
      // 
      this.MenuItemDelFont.Name = "MenuItemDelFont";
      this.MenuItemDelFont.Size = new System.Drawing.Size(173, 22);
      this.MenuItemDelFont.Text = "בטל שימוש בפונט";
      this.MenuItemDelFont.Click += new System.EventHandler(this.MenuItemDel_Click);
      // 
      // MenuItemDelBack
      // 
      this.MenuItemDelBack.Name = "MenuItemDelBack";
      this.MenuItemDelBack.Size = new System.Drawing.Size(173, 22);
      this.MenuItemDelBack.Text = "בטל צבע רקע";
      this.MenuItemDelBack.Click += new System.EventHandler(this.MenuItemDel_Click);
      // 
      // MenuItemDelFore
      // 
      this.MenuItemDelFore.Name = "MenuItemDelFore";
      this.MenuItemDelFore.Size = new System.Drawing.Size(173, 22);
      this.MenuItemDelFore.Text = "בטל צבע טקסט";
      this.MenuItemDelFore.Click += new System.EventHandler(this.MenuItemDel_Click);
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
      this.splitContainer1.Panel1.Controls.Add(this.tree);
      this.splitContainer1.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      // 
      // splitContainer1.Panel2
      // 
      this.splitContainer1.Panel2.Controls.Add(this.cbAdvanced);
      this.splitContainer1.Panel2.Controls.Add(this.button1);
      this.splitContainer1.Panel2.Controls.Add(this.FontSize);
      this.splitContainer1.Panel2.Controls.Add(this.applyGlobal);
      this.splitContainer1.Panel2.Controls.Add(this.ChangeFont);
      this.splitContainer1.Panel2.Controls.Add(this.label1);
      this.splitContainer1.Panel2.Controls.Add(this.buttonCancel);
      this.splitContainer1.Panel2.Controls.Add(this.buttonOK);
      this.splitContainer1.Panel2.Controls.Add(this.styles);
      this.splitContainer1.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      this.splitContainer1.Size = new System.Drawing.Size(267, 504);
      this.splitContainer1.SplitterDistance = 222;
      this.splitContainer1.TabIndex = 2;
      // 
      // cbAdvanced
      // 
      this.cbAdvanced.AutoSize = true;
      this.cbAdvanced.Location = new System.Drawing.Point(7, 6);
      this.cbAdvanced.Name = "cbAdvanced";
      this.cbAdvanced.Size = new System.Drawing.Size(61, 17);
      this.cbAdvanced.TabIndex = 10;
      this.cbAdvanced.Text = "מתקדם";
      this.cbAdvanced.UseVisualStyleBackColor = true;
      this.cbAdvanced.CheckedChanged += new System.EventHandler(this.cbAdvanced_CheckedChanged);
      // 
      // button1
      // 
      this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.button1.Location = new System.Drawing.Point(7, 244);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(75, 23);
      this.button1.TabIndex = 9;
      this.button1.Text = "אפס";
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new System.EventHandler(this.button1_Click);
      // 
      // FontSize
      // 
      this.FontSize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.FontSize.Location = new System.Drawing.Point(7, 213);
      this.FontSize.Name = "FontSize";
      this.FontSize.RightToLeft = System.Windows.Forms.RightToLeft.No;
      this.FontSize.Size = new System.Drawing.Size(36, 20);
      this.FontSize.TabIndex = 8;
      this.FontSize.Visible = false;
      this.FontSize.ValueChanged += new System.EventHandler(this.FontSize_ValueChanged);
      // 
      // applyGlobal
      // 
      this.applyGlobal.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.applyGlobal.AutoSize = true;
      this.applyGlobal.Location = new System.Drawing.Point(125, 214);
      this.applyGlobal.Name = "applyGlobal";
      this.applyGlobal.Size = new System.Drawing.Size(134, 17);
      this.applyGlobal.TabIndex = 7;
      this.applyGlobal.Text = "הפעל על כל החלונות";
      this.applyGlobal.UseVisualStyleBackColor = true;
      // 
      // ChangeFont
      // 
      this.ChangeFont.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.ChangeFont.Location = new System.Drawing.Point(49, 210);
      this.ChangeFont.Name = "ChangeFont";
      this.ChangeFont.Size = new System.Drawing.Size(52, 23);
      this.ChangeFont.TabIndex = 6;
      this.ChangeFont.Text = "גופן...";
      this.ChangeFont.UseVisualStyleBackColor = true;
      this.ChangeFont.Visible = false;
      this.ChangeFont.Click += new System.EventHandler(this.ChangeFont_Click);
      // 
      // label1
      // 
      this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(73, 7);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(189, 13);
      this.label1.TabIndex = 5;
      this.label1.Text = "דאבל קליק על הדוגמא/רקע לשינוי\r\n";
      // 
      // buttonCancel
      // 
      this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Location = new System.Drawing.Point(103, 244);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(75, 23);
      this.buttonCancel.TabIndex = 4;
      this.buttonCancel.Text = "בטל";
      this.buttonCancel.UseVisualStyleBackColor = true;
      // 
      // buttonOK
      // 
      this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buttonOK.Location = new System.Drawing.Point(184, 244);
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.Size = new System.Drawing.Size(75, 23);
      this.buttonOK.TabIndex = 3;
      this.buttonOK.Text = "אשר";
      this.buttonOK.UseVisualStyleBackColor = true;
      // 
      // colorDialog1
      // 
      this.colorDialog1.AnyColor = true;
      this.colorDialog1.ShowHelp = true;
      // 
      // webColorPicker1
      // 
      this.webColorPicker1.AutoColor = System.Drawing.Color.Empty;
      this.webColorPicker1.Color = System.Drawing.Color.Black;
      this.webColorPicker1.Location = new System.Drawing.Point(93, 23);
      this.webColorPicker1.Name = "webColorPicker1";
      this.webColorPicker1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      this.webColorPicker1.Size = new System.Drawing.Size(142, 151);
      this.webColorPicker1.TabIndex = 1;
      // 
      // fontDialog1
      // 
      this.fontDialog1.FontMustExist = true;
      this.fontDialog1.ShowApply = true;
      this.fontDialog1.ShowEffects = false;
      this.fontDialog1.Apply += new System.EventHandler(this.fontDialog1_Apply);
      // 
      // StyleEdit
      // 
      this.AcceptButton = this.buttonOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(267, 504);
      this.Controls.Add(this.splitContainer1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "StyleEdit";
      this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "שינוי סגנון";
      this.TopMost = true;
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.StyleEdit_FormClosed);
      this.Load += new System.EventHandler(this.StyleEdit_Load);
      this.contextMenuStrip1.ResumeLayout(false);
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      this.splitContainer1.Panel2.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
      this.splitContainer1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.FontSize)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.TreeView tree;
    private System.Windows.Forms.ListBox styles;
    private System.Windows.Forms.SplitContainer splitContainer1;
    private System.Windows.Forms.ColorDialog colorDialog1;
    private Lanralin.UI.WebColorPicker webColorPicker1;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button ChangeFont;
    private System.Windows.Forms.CheckBox applyGlobal;
    private System.Windows.Forms.NumericUpDown FontSize;
    private System.Windows.Forms.FontDialog fontDialog1;
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
    private System.Windows.Forms.ToolStripMenuItem MenuItemDelFont;
    private System.Windows.Forms.ToolStripMenuItem MenuItemDelBack;
    private System.Windows.Forms.ToolStripMenuItem MenuItemDelFore;
    private System.Windows.Forms.CheckBox cbAdvanced;
  }
}
