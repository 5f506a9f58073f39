/*
 * A read-only, scrollable text box fills a resizable window and shows fixed usage notes for the
 * main window.
 */
namespace Animation
{
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Tells how to use the main window.
	/// </summary>
	public class frmHelp: System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox txtHelp;

		public frmHelp()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.txtHelp = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// txtHelp
			// 
			this.txtHelp.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtHelp.Multiline = true;
			this.txtHelp.Name = "txtHelp";
			this.txtHelp.ReadOnly = true;
			this.txtHelp.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtHelp.TabIndex = 0;
			this.txtHelp.Text = "Open File (File > Open) opens an AVI movie.\r\n\r\n" +
				"Play Movie (Play > Movie) shows its frames as they are; Play Animation (Play > Animation) " +
				"shows each frame as a line drawing. Stop ends a running play or recording.\r\n\r\n" +
				"The upper slider sets the threshold: to the left the drawing gets darker, to the right lighter. " +
				"The lower slider sets the smoothing: to the left more details, to the right fewer. " +
				"Both change a running animation.\r\n\r\n" +
				"Set AVI Output File and Set SWF Output File choose the files to record into; the input " +
				"movie can not be its own output. The boxes \"Frames from\" and \"to\" choose the frames; " +
				"an SWF animation takes at most 200 frames past its first.\r\n\r\n" +
				"Record AVI Animation and Record SWF Animation record the line drawings of those frames.\r\n\r\n" +
				"Until a license number is entered (License > Enter license number), every recorded frame " +
				"carries the notice UNREGISTERED. License > Buy License tells where to buy one.";
			// 
			// frmHelp
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(400, 320);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.txtHelp});
			this.Name = "frmHelp";
			this.Text = "Help";
			this.ResumeLayout(false);

		}
	}
}
