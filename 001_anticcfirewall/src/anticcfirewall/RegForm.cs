/*
 * A small dialog that reports registration from the static IsReg flag and closes on its one
 * button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace anticcfirewall
{
	/// <summary>
	/// Shows whether this copy is registered. IsReg is the licence flag that anticc_Load checks
	/// before the trial nag; nothing here sets it.
	/// </summary>
	public class RegForm : System.Windows.Forms.Form
	{
		public static bool IsReg;

		private System.Windows.Forms.Label label_注册信息_注册状态;
		private System.Windows.Forms.Button button_注册信息_关闭;

		public RegForm()
		{
			InitializeComponent();
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// The label text is picked from IsReg once, here, so changing IsReg later does not update
		/// a form that is already built.
		/// </summary>
		private void InitializeComponent()
		{
			this.label_注册信息_注册状态 = new System.Windows.Forms.Label();
			this.button_注册信息_关闭 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label_注册信息_注册状态
			// 
			this.label_注册信息_注册状态.AutoSize = true;
			this.label_注册信息_注册状态.Location = new System.Drawing.Point(25, 25);
			this.label_注册信息_注册状态.Name = "label_注册信息_注册状态";
			this.label_注册信息_注册状态.Size = new System.Drawing.Size(77, 12);
			this.label_注册信息_注册状态.TabIndex = 0;
			this.label_注册信息_注册状态.Text = IsReg ? "本软件已注册" : "本软件未注册";
			// 
			// button_注册信息_关闭
			// 
			this.button_注册信息_关闭.Location = new System.Drawing.Point(97, 60);
			this.button_注册信息_关闭.Name = "button_注册信息_关闭";
			this.button_注册信息_关闭.Size = new System.Drawing.Size(93, 23);
			this.button_注册信息_关闭.TabIndex = 1;
			this.button_注册信息_关闭.Text = "关闭";
			this.button_注册信息_关闭.UseVisualStyleBackColor = true;
			this.button_注册信息_关闭.Click += new System.EventHandler(this.button_注册信息_关闭_Click);
			// 
			// RegForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(287, 100);
			this.Controls.Add(this.label_注册信息_注册状态);
			this.Controls.Add(this.button_注册信息_关闭);
			this.MaximizeBox = false;
			this.Name = "RegForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "注册信息";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void button_注册信息_关闭_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
