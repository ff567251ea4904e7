namespace Solvelin.Ace.UI
{
	partial class ParamChooser
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
			this.paramTree1 = new global::Solvelin.Ace.UI.ParamTree();
			this.SuspendLayout();
			// 
			// elementHost1
			// 
			this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.elementHost1.Location = new System.Drawing.Point(0, 0);
			this.elementHost1.Name = "elementHost1";
			this.elementHost1.Size = new System.Drawing.Size(218, 367);
			this.elementHost1.TabIndex = 3;
			this.elementHost1.Text = "elementHost1";
			this.elementHost1.Child = this.paramTree1;
			// 
			// ParamChooser
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.elementHost1);
			this.Name = "ParamChooser";
			this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.Size = new System.Drawing.Size(218, 367);
			this.Load += new System.EventHandler(this.ParamChooser_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private System.Windows.Forms.Integration.ElementHost elementHost1;
		private ParamTree paramTree1;

	}
}
