/*
 * Yes/No dialog whose answer the caller reads from Proceed after it has closed. Yes sets Proceed
 * to true. No, or closing the window any other way, leaves it false.
 */
namespace Animation
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Asks, when the window is closed during a run, whether to stop the animation and exit.
	/// </summary>
	public class frmExit: System.Windows.Forms.Form
	{
		/// <summary>
		/// Stays false unless Yes is clicked.
		/// </summary>
		public bool Proceed = false;
		private System.Windows.Forms.Label lblQuestion;
		private System.Windows.Forms.Button btnYes;
		private System.Windows.Forms.Button btnNo;

		public frmExit()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.lblQuestion = new System.Windows.Forms.Label();
			this.btnYes = new System.Windows.Forms.Button();
			this.btnNo = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblQuestion
			// 
			this.lblQuestion.Location = new System.Drawing.Point(16, 16);
			this.lblQuestion.Name = "lblQuestion";
			this.lblQuestion.Size = new System.Drawing.Size(232, 32);
			this.lblQuestion.TabIndex = 0;
			this.lblQuestion.Text = "The animation is running. Stop it and exit?";
			// 
			// btnYes
			// 
			this.btnYes.Location = new System.Drawing.Point(48, 56);
			this.btnYes.Name = "btnYes";
			this.btnYes.Size = new System.Drawing.Size(75, 23);
			this.btnYes.TabIndex = 1;
			this.btnYes.Text = "Yes";
			this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
			// 
			// btnNo
			// 
			this.btnNo.Location = new System.Drawing.Point(144, 56);
			this.btnNo.Name = "btnNo";
			this.btnNo.Size = new System.Drawing.Size(75, 23);
			this.btnNo.TabIndex = 2;
			this.btnNo.Text = "No";
			this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
			// 
			// frmExit
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(264, 94);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnNo,
																		  this.btnYes,
																		  this.lblQuestion});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmExit";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Exit";
			this.ResumeLayout(false);

		}

		private void btnYes_Click(object sender, System.EventArgs e)
		{
			Proceed = true;
			this.Close();
		}

		private void btnNo_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
