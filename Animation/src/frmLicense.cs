/*
 * Collects a licence number in three boxes of up to four typed digits and passes them to
 * License.License.CheckCode when OK is clicked. The dialog closes only when that check passes;
 * otherwise it stays open. Cancel, or Escape through CancelButton, closes it.
 */
namespace Animation
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Takes the three 4-digit parts of the licence number and checks them.
	/// </summary>
	public class frmLicense: System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblNumber;
		private System.Windows.Forms.TextBox txtPart1;
		private System.Windows.Forms.TextBox txtPart2;
		private System.Windows.Forms.TextBox txtPart3;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public frmLicense()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.lblNumber = new System.Windows.Forms.Label();
			this.txtPart1 = new System.Windows.Forms.TextBox();
			this.txtPart2 = new System.Windows.Forms.TextBox();
			this.txtPart3 = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblNumber
			// 
			this.lblNumber.Location = new System.Drawing.Point(16, 16);
			this.lblNumber.Name = "lblNumber";
			this.lblNumber.Size = new System.Drawing.Size(200, 16);
			this.lblNumber.TabIndex = 0;
			this.lblNumber.Text = "License number";
			// 
			// txtPart1
			// 
			this.txtPart1.Location = new System.Drawing.Point(16, 40);
			this.txtPart1.MaxLength = 4;
			this.txtPart1.Name = "txtPart1";
			this.txtPart1.Size = new System.Drawing.Size(48, 20);
			this.txtPart1.TabIndex = 1;
			this.txtPart1.Text = "";
			this.txtPart1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtPart_KeyPress);
			// 
			// txtPart2
			// 
			this.txtPart2.Location = new System.Drawing.Point(80, 40);
			this.txtPart2.MaxLength = 4;
			this.txtPart2.Name = "txtPart2";
			this.txtPart2.Size = new System.Drawing.Size(48, 20);
			this.txtPart2.TabIndex = 2;
			this.txtPart2.Text = "";
			this.txtPart2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtPart_KeyPress);
			// 
			// txtPart3
			// 
			this.txtPart3.Location = new System.Drawing.Point(144, 40);
			this.txtPart3.MaxLength = 4;
			this.txtPart3.Name = "txtPart3";
			this.txtPart3.Size = new System.Drawing.Size(48, 20);
			this.txtPart3.TabIndex = 3;
			this.txtPart3.Text = "";
			this.txtPart3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtPart_KeyPress);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(16, 80);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(117, 80);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// frmLicense
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(210, 118);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnCancel,
																		  this.btnOK,
																		  this.txtPart3,
																		  this.txtPart2,
																		  this.txtPart1,
																		  this.lblNumber});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmLicense";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Enter license number";
			this.ResumeLayout(false);

		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// The boxes go in exactly as typed, so empty or short parts reach the check too. When
			// the check fails, the form stays open for another try.
			if(License.License.CheckCode(txtPart1.Text, txtPart2.Text, txtPart3.Text))
			{
				MessageBox.Show("Thank you for registering " + Application.ProductName);
				this.Close();
			} else
			{
				MessageBox.Show("The license number is not valid");
			}
		}

		/// <summary>
		/// Typed input is limited to digits and control keys such as Backspace.
		/// </summary>
		private void txtPart_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if((Char.IsDigit(e.KeyChar))||(Char.IsControl(e.KeyChar)))
			{e.Handled = false; return;} else
			{e.Handled = true;}
		}
	}
}
