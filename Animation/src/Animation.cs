/*
 * Opens an AVI file and plays it, either unchanged or through a filter whose low threshold, high
 * threshold and sigma come from two sliders. It can also record the filtered frames to a new AVI,
 * or to a temporary file that an external converter turns into SWF. Each play or record run
 * creates a fresh AviCanny, and its Stopped event returns control to player_Stopped, which closes
 * the AVI output or starts the SWF conversion. The fields stream, cannyPlayer, outFile and
 * tempFiles are shared between the handlers. SetButtonsState reads that state after each change,
 * so the controls allow opening first, then playing, and recording only once an output file is
 * chosen.
 */
namespace Animation
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using Video;

	public class Animation: System.Windows.Forms.Form
	{
		/// <summary>
		/// The player for the current run, replaced on each play or record; its IsRunning value
		/// drives SetButtonsState and the close prompt.
		/// </summary>
		private Video.AviCanny cannyPlayer;
		/// <summary>
		/// The opened input file; stream below is taken from it and is reused by every player until
		/// another file is opened.
		/// </summary>
		private AviFile inFile;
		/// <summary>
		/// Non-null only between btnRecordAvi_Click and the next player_Stopped, which closes it
		/// and sets it back to null.
		/// </summary>
		private AviFile outFile;
		private AviStream stream;
		/// <summary>
		/// The stream added to outFile for a recording; AviCanny writes the filtered frames into
		/// it.
		/// </summary>
		private AviStream recordStream;
		/// <summary>
		/// Set by btnRecordSwf_Click to a temporary file path and read, then cleared, by
		/// player_Stopped.
		/// </summary>
		private string tempFiles;

		private System.Windows.Forms.Button btnPlayMovie;
		private System.Windows.Forms.Label lblFrameIndex;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.Button btnOpenFile;
		private System.Windows.Forms.PictureBox pbxMovie;
		private System.Windows.Forms.Button btnPlayAnimation;
		private System.Windows.Forms.TrackBar trbHighThresh;
		private System.Windows.Forms.TrackBar trbSigma;
		private System.Windows.Forms.Button btnStop;
		private System.Windows.Forms.ProgressBar prbFrameIndex;
		private System.Windows.Forms.SaveFileDialog saveAviFileDialog;
		private System.Windows.Forms.SaveFileDialog saveSwfFileDialog;
		private System.Windows.Forms.Button btnAviOut;
		private System.Windows.Forms.Button btnSwfOut;
		private System.Windows.Forms.Label lblAviOut;
		private System.Windows.Forms.Label lblSwfOut;
		private System.Windows.Forms.Button btnRecordAvi;
		private System.Windows.Forms.Button btnRecordSwf;
		private System.Windows.Forms.TextBox txtFirstAviFrame;
		private System.Windows.Forms.TextBox txtLastAviFrame;
		private System.Windows.Forms.TextBox txtFirstSwfFrame;
		private System.Windows.Forms.TextBox txtLastSwfFrame;
		private System.Windows.Forms.Label lblCurrentFrame;
		private System.Windows.Forms.Label lblAviFrom;
		private System.Windows.Forms.Label lblAviTo;
		private System.Windows.Forms.Label lblSwfTo;
		private System.Windows.Forms.Label lblSwfFrom;
		private System.Windows.Forms.Label lblDarker;
		private System.Windows.Forms.Label lblLighter;
		private System.Windows.Forms.Label lblFewerDetails;
		private System.Windows.Forms.Label lblMoreDetails;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.MenuItem mnuOpen;
		private System.Windows.Forms.MenuItem mnuExit;
		private System.Windows.Forms.MenuItem mnuPlay;
		private System.Windows.Forms.MenuItem mnuPlayMovie;
		private System.Windows.Forms.MenuItem mnuPlayAnimation;
		private System.Windows.Forms.MenuItem mnuLicense;
		private System.Windows.Forms.MenuItem mnuBuyLicense;
		private System.Windows.Forms.MenuItem mnuEnterLicense;
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuShowHelp;
		private System.Windows.Forms.MenuItem mnuExamples;
		private System.Windows.Forms.MenuItem mnuAbout;

		/// <summary>
		/// The constructor may replace this; mnuBuyLicense_Click opens it or, if that fails, shows
		/// it in a message.
		/// </summary>
		private string myLicenseURL = "http://www.vendor.example/products/animation-from-movie/license.html";
		private string myExamplesURL = "http://www.vendor.example/animation/index.php";

		/// <summary>
		/// These scale the 0..50 trackbars, so one high-threshold step is 3 units and one sigma
		/// step is 0.14. The low threshold is always kept at this fraction of the high threshold.
		/// </summary>
		private float maxSigma = 7, maxThresh = 150, lowHighRatio = 0.2f;
		
		private System.ComponentModel.Container components = null;

		public Animation()
		{
			// An empty string means no SWF recording is pending.
			tempFiles = "";
			
			// Controls must exist before anything below or any handler reads them.
			InitializeComponent();

			// These static settings are made before any record handler calls CheckLicense.
			global::License.License.CompanyName = Application.CompanyName;
			global::License.License.ProductName = Application.ProductName;

			global::License.License.Key1 = 28;
			global::License.License.Key2 = 29;
			global::License.License.Key3 = 30;

			// The purchase-link object is only read here for its buy address.
			RegNow regNow = new RegNow();
			// The purchase link is replaced only when RegNow supplies a non-empty address.
			if(regNow.RegNowBuyURL != "") myLicenseURL = regNow.RegNowBuyURL;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Managed components are released only on an explicit Dispose, not from a finalizer.
			if(disposing)
			{
				if (components!=null) components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Animation));
			this.pbxMovie = new System.Windows.Forms.PictureBox();
			this.btnPlayMovie = new System.Windows.Forms.Button();
			this.lblFrameIndex = new System.Windows.Forms.Label();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.btnOpenFile = new System.Windows.Forms.Button();
			this.btnStop = new System.Windows.Forms.Button();
			this.btnPlayAnimation = new System.Windows.Forms.Button();
			this.trbHighThresh = new System.Windows.Forms.TrackBar();
			this.trbSigma = new System.Windows.Forms.TrackBar();
			this.prbFrameIndex = new System.Windows.Forms.ProgressBar();
			this.btnAviOut = new System.Windows.Forms.Button();
			this.btnSwfOut = new System.Windows.Forms.Button();
			this.txtFirstAviFrame = new System.Windows.Forms.TextBox();
			this.txtLastAviFrame = new System.Windows.Forms.TextBox();
			this.txtFirstSwfFrame = new System.Windows.Forms.TextBox();
			this.txtLastSwfFrame = new System.Windows.Forms.TextBox();
			this.saveAviFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.saveSwfFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.lblAviOut = new System.Windows.Forms.Label();
			this.lblSwfOut = new System.Windows.Forms.Label();
			this.btnRecordAvi = new System.Windows.Forms.Button();
			this.btnRecordSwf = new System.Windows.Forms.Button();
			this.lblCurrentFrame = new System.Windows.Forms.Label();
			this.lblAviFrom = new System.Windows.Forms.Label();
			this.lblAviTo = new System.Windows.Forms.Label();
			this.lblSwfTo = new System.Windows.Forms.Label();
			this.lblSwfFrom = new System.Windows.Forms.Label();
			this.lblDarker = new System.Windows.Forms.Label();
			this.lblLighter = new System.Windows.Forms.Label();
			this.lblFewerDetails = new System.Windows.Forms.Label();
			this.lblMoreDetails = new System.Windows.Forms.Label();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuFile = new System.Windows.Forms.MenuItem();
			this.mnuOpen = new System.Windows.Forms.MenuItem();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			this.mnuPlay = new System.Windows.Forms.MenuItem();
			this.mnuPlayMovie = new System.Windows.Forms.MenuItem();
			this.mnuPlayAnimation = new System.Windows.Forms.MenuItem();
			this.mnuLicense = new System.Windows.Forms.MenuItem();
			this.mnuBuyLicense = new System.Windows.Forms.MenuItem();
			this.mnuEnterLicense = new System.Windows.Forms.MenuItem();
			this.mnuHelp = new System.Windows.Forms.MenuItem();
			this.mnuShowHelp = new System.Windows.Forms.MenuItem();
			this.mnuExamples = new System.Windows.Forms.MenuItem();
			this.mnuAbout = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.trbHighThresh)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trbSigma)).BeginInit();
			this.SuspendLayout();
			// 
			// pbxMovie
			// 
			this.pbxMovie.Location = new System.Drawing.Point(16, 32);
			this.pbxMovie.Name = "pbxMovie";
			this.pbxMovie.Size = new System.Drawing.Size(500, 500);
			this.pbxMovie.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbxMovie.TabIndex = 0;
			this.pbxMovie.TabStop = false;
			// 
			// btnPlayMovie
			// 
			this.btnPlayMovie.Location = new System.Drawing.Point(680, 32);
			this.btnPlayMovie.Name = "btnPlayMovie";
			this.btnPlayMovie.Size = new System.Drawing.Size(88, 23);
			this.btnPlayMovie.TabIndex = 1;
			this.btnPlayMovie.Text = "Play Movie";
			this.btnPlayMovie.Click += new System.EventHandler(this.btnPlayMovie_Click);
			// 
			// lblFrameIndex
			// 
			this.lblFrameIndex.Location = new System.Drawing.Point(624, 120);
			this.lblFrameIndex.Name = "lblFrameIndex";
			this.lblFrameIndex.Size = new System.Drawing.Size(40, 23);
			this.lblFrameIndex.TabIndex = 2;
			this.lblFrameIndex.Text = "0";
			this.lblFrameIndex.TextChanged += new System.EventHandler(this.lblFrameIndex_TextChanged);
			// 
			// openFileDialog
			// 
			this.openFileDialog.Filter = "avi files|*.avi";
			this.openFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialog_FileOk);
			// 
			// btnOpenFile
			// 
			this.btnOpenFile.Location = new System.Drawing.Point(560, 32);
			this.btnOpenFile.Name = "btnOpenFile";
			this.btnOpenFile.Size = new System.Drawing.Size(88, 23);
			this.btnOpenFile.TabIndex = 3;
			this.btnOpenFile.Text = "Open File";
			this.btnOpenFile.Click += new System.EventHandler(this.btnOpenFile_Click);
			// 
			// btnStop
			// 
			this.btnStop.Location = new System.Drawing.Point(680, 72);
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new System.Drawing.Size(88, 23);
			this.btnStop.TabIndex = 4;
			this.btnStop.Text = "Stop";
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			// 
			// btnPlayAnimation
			// 
			this.btnPlayAnimation.Location = new System.Drawing.Point(560, 72);
			this.btnPlayAnimation.Name = "btnPlayAnimation";
			this.btnPlayAnimation.Size = new System.Drawing.Size(88, 23);
			this.btnPlayAnimation.TabIndex = 6;
			this.btnPlayAnimation.Text = "Play Animation";
			this.btnPlayAnimation.Click += new System.EventHandler(this.btnPlayAnimation_Click);
			// 
			// trbHighThresh
			// 
			this.trbHighThresh.Location = new System.Drawing.Point(608, 168);
			this.trbHighThresh.Maximum = 50;
			this.trbHighThresh.Name = "trbHighThresh";
			this.trbHighThresh.Size = new System.Drawing.Size(136, 45);
			this.trbHighThresh.TabIndex = 9;
			this.trbHighThresh.TickStyle = System.Windows.Forms.TickStyle.None;
			this.trbHighThresh.Value = 30;
			this.trbHighThresh.Scroll += new System.EventHandler(this.trbHighThresh_Scroll);
			// 
			// trbSigma
			// 
			this.trbSigma.Location = new System.Drawing.Point(608, 208);
			this.trbSigma.Maximum = 50;
			this.trbSigma.Name = "trbSigma";
			this.trbSigma.Size = new System.Drawing.Size(136, 45);
			this.trbSigma.TabIndex = 11;
			this.trbSigma.TickStyle = System.Windows.Forms.TickStyle.None;
			this.trbSigma.Value = 20;
			this.trbSigma.Scroll += new System.EventHandler(this.trbSigma_Scroll);
			// 
			// prbFrameIndex
			// 
			this.prbFrameIndex.Location = new System.Drawing.Point(680, 128);
			this.prbFrameIndex.Name = "prbFrameIndex";
			this.prbFrameIndex.Size = new System.Drawing.Size(88, 8);
			this.prbFrameIndex.TabIndex = 13;
			// 
			// btnAviOut
			// 
			this.btnAviOut.Location = new System.Drawing.Point(608, 280);
			this.btnAviOut.Name = "btnAviOut";
			this.btnAviOut.Size = new System.Drawing.Size(136, 23);
			this.btnAviOut.TabIndex = 14;
			this.btnAviOut.Text = "Set AVI Output File";
			this.btnAviOut.Click += new System.EventHandler(this.btnAviOut_Click);
			// 
			// btnSwfOut
			// 
			this.btnSwfOut.Location = new System.Drawing.Point(608, 408);
			this.btnSwfOut.Name = "btnSwfOut";
			this.btnSwfOut.Size = new System.Drawing.Size(136, 23);
			this.btnSwfOut.TabIndex = 15;
			this.btnSwfOut.Text = "Set SWF Output File";
			this.btnSwfOut.Click += new System.EventHandler(this.btnSwfOut_Click);
			// 
			// txtFirstAviFrame
			// 
			this.txtFirstAviFrame.Location = new System.Drawing.Point(608, 336);
			this.txtFirstAviFrame.Name = "txtFirstAviFrame";
			this.txtFirstAviFrame.Size = new System.Drawing.Size(48, 20);
			this.txtFirstAviFrame.TabIndex = 16;
			this.txtFirstAviFrame.Text = "1";
			this.txtFirstAviFrame.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtFirstAviFrame_KeyPress);
			this.txtFirstAviFrame.TextChanged += new System.EventHandler(this.txtFirstAviFrame_TextChanged);
			// 
			// txtLastAviFrame
			// 
			this.txtLastAviFrame.Location = new System.Drawing.Point(696, 336);
			this.txtLastAviFrame.Name = "txtLastAviFrame";
			this.txtLastAviFrame.Size = new System.Drawing.Size(48, 20);
			this.txtLastAviFrame.TabIndex = 17;
			this.txtLastAviFrame.Text = "1";
			this.txtLastAviFrame.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtLastAviFrame_KeyPress);
			this.txtLastAviFrame.TextChanged += new System.EventHandler(this.txtLastAviFrame_TextChanged);
			// 
			// txtFirstSwfFrame
			// 
			this.txtFirstSwfFrame.Location = new System.Drawing.Point(608, 464);
			this.txtFirstSwfFrame.Name = "txtFirstSwfFrame";
			this.txtFirstSwfFrame.Size = new System.Drawing.Size(48, 20);
			this.txtFirstSwfFrame.TabIndex = 18;
			this.txtFirstSwfFrame.Text = "1";
			this.txtFirstSwfFrame.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtFirstSwfFrame_KeyPress);
			this.txtFirstSwfFrame.TextChanged += new System.EventHandler(this.txtFirstSwfFrame_TextChanged);
			// 
			// txtLastSwfFrame
			// 
			this.txtLastSwfFrame.Location = new System.Drawing.Point(696, 464);
			this.txtLastSwfFrame.Name = "txtLastSwfFrame";
			this.txtLastSwfFrame.Size = new System.Drawing.Size(48, 20);
			this.txtLastSwfFrame.TabIndex = 19;
			this.txtLastSwfFrame.Text = "1";
			this.txtLastSwfFrame.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtLastSwfFrame_KeyPress);
			this.txtLastSwfFrame.TextChanged += new System.EventHandler(this.txtLastSwfFrame_TextChanged);
			// 
			// saveAviFileDialog
			// 
			this.saveAviFileDialog.DefaultExt = "avi";
			this.saveAviFileDialog.Filter = "avi files|*.avi";
			this.saveAviFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.saveAviFileDialog_FileOk);
			// 
			// saveSwfFileDialog
			// 
			this.saveSwfFileDialog.DefaultExt = "swf";
			this.saveSwfFileDialog.Filter = "swf files|*.swf";
			this.saveSwfFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.saveSwfFileDialog_FileOk);
			// 
			// lblAviOut
			// 
			this.lblAviOut.Location = new System.Drawing.Point(616, 312);
			this.lblAviOut.Name = "lblAviOut";
			this.lblAviOut.Size = new System.Drawing.Size(128, 16);
			this.lblAviOut.TabIndex = 20;
			this.lblAviOut.Text = "Not Set";
			this.lblAviOut.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblSwfOut
			// 
			this.lblSwfOut.Location = new System.Drawing.Point(608, 440);
			this.lblSwfOut.Name = "lblSwfOut";
			this.lblSwfOut.Size = new System.Drawing.Size(128, 16);
			this.lblSwfOut.TabIndex = 21;
			this.lblSwfOut.Text = "Not Set";
			this.lblSwfOut.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// btnRecordAvi
			// 
			this.btnRecordAvi.Location = new System.Drawing.Point(608, 368);
			this.btnRecordAvi.Name = "btnRecordAvi";
			this.btnRecordAvi.Size = new System.Drawing.Size(136, 23);
			this.btnRecordAvi.TabIndex = 22;
			this.btnRecordAvi.Text = "Record AVI Animation";
			this.btnRecordAvi.Click += new System.EventHandler(this.btnRecordAvi_Click);
			// 
			// btnRecordSwf
			// 
			this.btnRecordSwf.Location = new System.Drawing.Point(608, 496);
			this.btnRecordSwf.Name = "btnRecordSwf";
			this.btnRecordSwf.Size = new System.Drawing.Size(136, 23);
			this.btnRecordSwf.TabIndex = 23;
			this.btnRecordSwf.Text = "Record SWF Animation";
			this.btnRecordSwf.Click += new System.EventHandler(this.btnRecordSwf_Click);
			// 
			// lblCurrentFrame
			// 
			this.lblCurrentFrame.Location = new System.Drawing.Point(560, 112);
			this.lblCurrentFrame.Name = "lblCurrentFrame";
			this.lblCurrentFrame.Size = new System.Drawing.Size(64, 32);
			this.lblCurrentFrame.TabIndex = 24;
			this.lblCurrentFrame.Text = "Current Frame";
			// 
			// lblAviFrom
			// 
			this.lblAviFrom.Location = new System.Drawing.Point(560, 336);
			this.lblAviFrom.Name = "lblAviFrom";
			this.lblAviFrom.Size = new System.Drawing.Size(48, 24);
			this.lblAviFrom.TabIndex = 25;
			this.lblAviFrom.Text = "Frames from";
			// 
			// lblAviTo
			// 
			this.lblAviTo.Location = new System.Drawing.Point(672, 344);
			this.lblAviTo.Name = "lblAviTo";
			this.lblAviTo.Size = new System.Drawing.Size(16, 16);
			this.lblAviTo.TabIndex = 26;
			this.lblAviTo.Text = "to";
			// 
			// lblSwfTo
			// 
			this.lblSwfTo.Location = new System.Drawing.Point(672, 472);
			this.lblSwfTo.Name = "lblSwfTo";
			this.lblSwfTo.Size = new System.Drawing.Size(16, 16);
			this.lblSwfTo.TabIndex = 27;
			this.lblSwfTo.Text = "to";
			// 
			// lblSwfFrom
			// 
			this.lblSwfFrom.Location = new System.Drawing.Point(560, 456);
			this.lblSwfFrom.Name = "lblSwfFrom";
			this.lblSwfFrom.Size = new System.Drawing.Size(48, 24);
			this.lblSwfFrom.TabIndex = 28;
			this.lblSwfFrom.Text = "Frames from";
			// 
			// lblDarker
			// 
			this.lblDarker.Location = new System.Drawing.Point(560, 168);
			this.lblDarker.Name = "lblDarker";
			this.lblDarker.Size = new System.Drawing.Size(40, 23);
			this.lblDarker.TabIndex = 29;
			this.lblDarker.Text = "Darker";
			// 
			// lblLighter
			// 
			this.lblLighter.Location = new System.Drawing.Point(744, 168);
			this.lblLighter.Name = "lblLighter";
			this.lblLighter.Size = new System.Drawing.Size(40, 23);
			this.lblLighter.TabIndex = 30;
			this.lblLighter.Text = "Lighter";
			// 
			// lblFewerDetails
			// 
			this.lblFewerDetails.Location = new System.Drawing.Point(744, 208);
			this.lblFewerDetails.Name = "lblFewerDetails";
			this.lblFewerDetails.Size = new System.Drawing.Size(40, 24);
			this.lblFewerDetails.TabIndex = 31;
			this.lblFewerDetails.Text = "Fewer Details";
			// 
			// lblMoreDetails
			// 
			this.lblMoreDetails.Location = new System.Drawing.Point(560, 208);
			this.lblMoreDetails.Name = "lblMoreDetails";
			this.lblMoreDetails.Size = new System.Drawing.Size(40, 24);
			this.lblMoreDetails.TabIndex = 32;
			this.lblMoreDetails.Text = "More Details";
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.mnuFile,
																					   this.mnuPlay,
																					   this.mnuLicense,
																					   this.mnuHelp});
			// 
			// mnuFile
			// 
			this.mnuFile.Index = 0;
			this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.mnuOpen,
																					   this.mnuExit});
			this.mnuFile.Text = "File";
			// 
			// mnuOpen
			// 
			this.mnuOpen.Index = 0;
			this.mnuOpen.Text = "Open";
			this.mnuOpen.Click += new System.EventHandler(this.mnuOpen_Click);
			// 
			// mnuExit
			// 
			this.mnuExit.Index = 1;
			this.mnuExit.Text = "Exit";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// mnuPlay
			// 
			this.mnuPlay.Index = 1;
			this.mnuPlay.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.mnuPlayMovie,
																					   this.mnuPlayAnimation});
			this.mnuPlay.Text = "Play";
			// 
			// mnuPlayMovie
			// 
			this.mnuPlayMovie.Index = 0;
			this.mnuPlayMovie.Text = "Movie";
			this.mnuPlayMovie.Click += new System.EventHandler(this.mnuPlayMovie_Click);
			// 
			// mnuPlayAnimation
			// 
			this.mnuPlayAnimation.Index = 1;
			this.mnuPlayAnimation.Text = "Animation";
			this.mnuPlayAnimation.Click += new System.EventHandler(this.mnuPlayAnimation_Click);
			// 
			// mnuLicense
			// 
			this.mnuLicense.Index = 2;
			this.mnuLicense.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.mnuBuyLicense,
																						this.mnuEnterLicense});
			this.mnuLicense.Text = "License";
			// 
			// mnuBuyLicense
			// 
			this.mnuBuyLicense.Index = 0;
			this.mnuBuyLicense.Text = "Buy License";
			this.mnuBuyLicense.Click += new System.EventHandler(this.mnuBuyLicense_Click);
			// 
			// mnuEnterLicense
			// 
			this.mnuEnterLicense.Index = 1;
			this.mnuEnterLicense.Text = "Enter license number";
			this.mnuEnterLicense.Click += new System.EventHandler(this.mnuEnterLicense_Click);
			// 
			// mnuHelp
			// 
			this.mnuHelp.Index = 3;
			this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.mnuShowHelp,
																					   this.mnuExamples,
																					   this.mnuAbout});
			this.mnuHelp.Text = "Help";
			// 
			// mnuShowHelp
			// 
			this.mnuShowHelp.Index = 0;
			this.mnuShowHelp.Text = "Help";
			this.mnuShowHelp.Click += new System.EventHandler(this.mnuShowHelp_Click);
			// 
			// mnuExamples
			// 
			this.mnuExamples.Index = 1;
			this.mnuExamples.Text = "Examples";
			this.mnuExamples.Click += new System.EventHandler(this.mnuExamples_Click);
			// 
			// mnuAbout
			// 
			this.mnuAbout.Index = 2;
			this.mnuAbout.Text = "About";
			this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
			// 
			// Animation
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(792, 566);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.lblMoreDetails,
																		  this.lblFewerDetails,
																		  this.lblLighter,
																		  this.lblDarker,
																		  this.lblSwfFrom,
																		  this.lblSwfTo,
																		  this.lblAviTo,
																		  this.lblAviFrom,
																		  this.lblCurrentFrame,
																		  this.btnRecordSwf,
																		  this.btnRecordAvi,
																		  this.lblSwfOut,
																		  this.lblAviOut,
																		  this.txtLastSwfFrame,
																		  this.txtFirstSwfFrame,
																		  this.txtLastAviFrame,
																		  this.txtFirstAviFrame,
																		  this.btnSwfOut,
																		  this.btnAviOut,
																		  this.prbFrameIndex,
																		  this.trbSigma,
																		  this.trbHighThresh,
																		  this.btnPlayAnimation,
																		  this.btnStop,
																		  this.btnOpenFile,
																		  this.lblFrameIndex,
																		  this.btnPlayMovie,
																		  this.pbxMovie});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "Animation";
			this.Text = "Animation from Movie";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Animation_Closing);
			this.Load += new System.EventHandler(this.Animation_Load);
			((System.ComponentModel.ISupportInitialize)(this.trbHighThresh)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trbSigma)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Windows Forms dialogs need a single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		static void Main() {Application.Run(new Animation());}

		private delegate void SimpleDelegate();

		/// <summary>
		/// Only enabled once a stream is open, which PlayMovie relies on.
		/// </summary>
		private void btnPlayMovie_Click(object sender, System.EventArgs e)
		{
			PlayMovie();
		}

		/// <summary>
		/// Plays the open stream without filter settings: this AviCanny overload gets only the
		/// stream and the picture box and label it updates.
		/// </summary>
		private void PlayMovie()
		{
			prbFrameIndex.Value = 0;
			cannyPlayer = new AviCanny(stream, pbxMovie, lblFrameIndex);
			// Subscribing before Start means a Stopped event raised early in the run is not
			// missed.
			cannyPlayer.Stopped += new System.EventHandler(this.player_Stopped);
			cannyPlayer.Start();
			// Called after Start so it sees the new player's running state and disables the start
			// buttons.
			SetButtonsState();
		}

		/// <summary>
		/// Handles Stopped for every player this form creates, so it must tell apart plain
		/// playback, AVI recording and SWF recording by the fields they set.
		/// </summary>
		private void player_Stopped(object sender, System.EventArgs e)
		{
			SetButtonsState();
			// outFile is set only by btnRecordAvi_Click. Clearing it after closing means a later
			// plain playback stop leaves it alone.
			if(outFile!=null)
			{
				outFile.Close();
				outFile = null;
			}
			// tempFiles is non-empty only after an SWF recording was started. The converter next
			// to the executable then turns it into the SWF. The last frame comes from the
			// current-frame label rather than txtLastSwfFrame, so a stopped recording converts
			// only the frames reached. Both bounds are zero-based.
			if(tempFiles != "")
			{
				int first = int.Parse(txtFirstSwfFrame.Text) - 1;
				int last = int.Parse(lblFrameIndex.Text) - 1;
				System.Diagnostics.Process p = new System.Diagnostics.Process();
				// The converter is looked up in the folder of the running assembly, not the
				// working directory.
				p.StartInfo.FileName = Path.GetDirectoryName(this.GetType().Assembly.Location) + "\\ming.exe";
				// Size and frame rate are taken from the input stream; the output and temporary
				// paths are quoted so paths with spaces stay single arguments.
				p.StartInfo.Arguments = " -w " + stream.Width + " -h " + stream.Height + " -r " + stream.FrameRate
					+ " -f " + (first).ToString() + " -l " + (last).ToString()
					+ " -o \"" + saveSwfFileDialog.FileName + "\" -i \"" + tempFiles + "\"";
				p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
				p.Start();
				// The converter is not waited on. Clearing the marker stops a later Stopped event
				// from running the conversion again.
				tempFiles = "";
			}
		}

		/// <summary>
		/// Stopping is asynchronous in effect: button state and output cleanup happen when Stopped
		/// reaches player_Stopped.
		/// </summary>
		private void btnStop_Click(object sender, System.EventArgs e)
		{
			if((cannyPlayer != null)&&(cannyPlayer.IsRunning))
			{cannyPlayer.Stop();}
		}

		/// <summary>
		/// Runs only when the user confirms a file in the open dialog.
		/// </summary>
		private void openFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Close the previous stream and file before opening another, so each open replaces the
			// last.
			if(stream!=null) stream.Close();
			if(inFile!=null) inFile.Close();
			// Open must come before GetStream.
			inFile = new AviFile(openFileDialog.FileName);
			inFile.Open();
			stream = inFile.GetStream();
			txtLastAviFrame.Text = stream.FramesCount.ToString() + 1;
			txtLastSwfFrame.Text = System.Math.Min(200, stream.FramesCount).ToString() + 1;
			// An AVI output that is now the input is unset, so recording can not write over it.
			if(openFileDialog.FileName == saveAviFileDialog.FileName) lblAviOut.Text = "Not Set";
			// The longer side is fitted to 500 pixels and the aspect ratio is kept with integer
			// maths. For example, 640x480 gives 500x375.
			if(stream.Width > stream.Height)
			{
				pbxMovie.Width = 500;
				pbxMovie.Height = 500*stream.Height/stream.Width;
			} else
			{
				pbxMovie.Height = 500;
				pbxMovie.Width = 500*stream.Width/stream.Height;
			}
			// Switches to the loaded state, which enables play and output selection.
			SetButtonsState();
		}

		/// <summary>
		/// The work happens in openFileDialog_FileOk, not after ShowDialog returns.
		/// </summary>
		private void btnOpenFile_Click(object sender, System.EventArgs e)
		{
			openFileDialog.ShowDialog();
		}

		private void SetButtonsState()
		{
			// There are three states: player running, file loaded and idle, or nothing loaded. The
			// record buttons need their output label changed from "Not Set", and only the FileOk
			// handlers do that.
			if((cannyPlayer!=null)&&(cannyPlayer.IsRunning))
			{
				// While running, output files can still be chosen, but nothing can start and no
				// other file can be opened.
				btnOpenFile.Enabled = false;
				btnStop.Enabled = true;
				btnPlayMovie.Enabled = false;
				btnPlayAnimation.Enabled = false;
				btnAviOut.Enabled = true;
				btnSwfOut.Enabled = true;
				btnRecordAvi.Enabled = false;
				btnRecordSwf.Enabled = false;
			} else if(stream!=null)
			{
				btnOpenFile.Enabled = true;
				btnStop.Enabled = false;
				btnPlayMovie.Enabled = true;
				btnPlayAnimation.Enabled = true;
				btnAviOut.Enabled = true;
				btnSwfOut.Enabled = true;
				// The "Not Set" check is the real gate; it is reset when the input equals the
				// chosen AVI output.
				if((saveAviFileDialog.FileName != null)&&(lblAviOut.Text != "Not Set"))
				{btnRecordAvi.Enabled = true;}else{btnRecordAvi.Enabled = false;}
				if((saveSwfFileDialog.FileName != null)&&(lblSwfOut.Text != "Not Set"))
				{btnRecordSwf.Enabled = true;}else{btnRecordSwf.Enabled = false;}
			}else
			{
				btnOpenFile.Enabled = true;
				btnStop.Enabled = false;
				btnPlayMovie.Enabled = false;
				btnPlayAnimation.Enabled = false;
				btnAviOut.Enabled = false;
				btnSwfOut.Enabled = false;
				btnRecordAvi.Enabled = false;
				btnRecordSwf.Enabled = false;
			}
			// The File > Open and Play menu items follow their buttons.
			mnuOpen.Enabled = btnOpenFile.Enabled;
			mnuPlayMovie.Enabled = btnPlayMovie.Enabled;
			mnuPlayAnimation.Enabled = btnPlayAnimation.Enabled;
		}

		/// <summary>
		/// The button is enabled only while a stream is open and no player is running.
		/// </summary>
		private void btnPlayAnimation_Click(object sender, System.EventArgs e)
		{
			PlayAnimation();
		}

		/// <summary>
		/// Plays the open stream through the filter with the current slider settings, shown in the
		/// picture box.
		/// </summary>
		private void PlayAnimation()
		{
			prbFrameIndex.Value = 0;
			// Trackbar positions map linearly onto the filter range. With the default slider value
			// 30 of 50, highThresh is 30/50*150 = 90 and lowThresh is 0.2*90 = 18. The sigma
			// default of 20 of 50 gives 20/50*7 = 2.8.
			float highThresh = (float)trbHighThresh.Value / trbHighThresh.Maximum * maxThresh;
			float lowThresh = lowHighRatio * highThresh;
			float sigma = (float)trbSigma.Value / trbSigma.Maximum * maxSigma;
			// This overload adds the filter parameters; the sliders can later change highThresh
			// and sigma on this same object.
			cannyPlayer = new AviCanny(stream, pbxMovie, lblFrameIndex, lowThresh, highThresh, sigma);
			cannyPlayer.Stopped += new System.EventHandler(this.player_Stopped);
			cannyPlayer.Start();
			SetButtonsState();
		}

		/// <summary>
		/// Scrolling with no player yet only moves the slider; the value is read when the next run
		/// starts.
		/// </summary>
		private void trbHighThresh_Scroll(object sender, System.EventArgs e)
		{
			// Slider changes are pushed into the current player so a running animation follows
			// them. Only the high threshold and sigma are updated here.
			if(cannyPlayer!=null)
			{
				cannyPlayer.highThresh = (float)trbHighThresh.Value / trbHighThresh.Maximum * maxThresh;
			}
		}

		private void trbSigma_Scroll(object sender, System.EventArgs e)
		{
			if(cannyPlayer!=null)
			{
				cannyPlayer.sigma = (float)trbSigma.Value / trbSigma.Maximum * maxSigma;
			}
		}

		/// <summary>
		/// With nothing open, this leaves only Open enabled.
		/// </summary>
		private void Animation_Load(object sender, System.EventArgs e)
		{
			SetButtonsState();
		}

		/// <summary>
		/// Raised as the player writes the frame number into the label; the empty check avoids
		/// parsing a cleared label.
		/// </summary>
		private void lblFrameIndex_TextChanged(object sender, System.EventArgs e)
		{
			// Progress is frame * Maximum / FramesCount. With the default Maximum of 100, frame 50
			// of 200 gives 25.
			if((stream!=null)&&(lblFrameIndex.Text!=""))
			prbFrameIndex.Value = (int.Parse(lblFrameIndex.Text) * prbFrameIndex.Maximum) / stream.FramesCount;
		}

		/// <summary>
		/// Closing is cancelled by setting e.Cancel, which also skips the file cleanup below.
		/// </summary>
		private void Animation_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing during playback asks first. If declined, the close is cancelled. Otherwise
			// the player is stopped before the files are closed below.
			if((cannyPlayer!=null)&&(cannyPlayer.IsRunning))
			{
				// ShowDialog blocks until the prompt closes, so Proceed is read after the user has
				// answered.
				frmExit exitForm = new frmExit();
				exitForm.ShowDialog();
				if(!exitForm.Proceed)
				{e.Cancel = true;}
				else
				{cannyPlayer.Stop();}
			}
			// Files are closed only when the window is really closing.
			if(!e.Cancel)
			{
				if(inFile!=null) inFile.Close();
				if(outFile!=null) outFile.Close();
			}
		}

		private void btnAviOut_Click(object sender, System.EventArgs e)
		{
			// A cancelled dialog keeps the output set before, also after it refused the input.
			string fileName = saveAviFileDialog.FileName;
			// ShowDialog may change FileName even when the result is not OK, so it is put back.
			if(saveAviFileDialog.ShowDialog() != DialogResult.OK) saveAviFileDialog.FileName = fileName;
			// Re-evaluates the record buttons, since saveAviFileDialog_FileOk may have changed
			// lblAviOut.
			SetButtonsState();
		}

		private void btnSwfOut_Click(object sender, System.EventArgs e)
		{
			// Unlike the AVI output, there is no comparison with the input file and FileName is
			// not restored on cancel.
			saveSwfFileDialog.ShowDialog();
			SetButtonsState();
		}

		/// <summary>
		/// Setting e.Cancel keeps the dialog open so another name can be chosen.
		/// </summary>
		private void saveAviFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Writing over the input is refused and the dialog stays open. The label keeps its old
			// text, so the record button state does not change.
			if(saveAviFileDialog.FileName == openFileDialog.FileName)
			{
				MessageBox.Show("Input and output files can not be the same");
				e.Cancel = true;
				return;
			}
			// The label shows only the part after the last backslash.
			string [] name = saveAviFileDialog.FileName.Split('\\');
			// For example, a path ending in "\clips\out.avi" shows "out.avi".
			lblAviOut.Text = name[name.GetLength(0)-1];
		}

		private void saveSwfFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Same last-segment display as the AVI label, with no input check.
			string [] name = saveSwfFileDialog.FileName.Split('\\');
			lblSwfOut.Text = name[name.GetLength(0)-1];
		}

		private void btnRecordAvi_Click(object sender, System.EventArgs e)
		{
			// Create must precede AddStream; the new stream copies the input's frame rate, frame
			// size and dimensions and uses 32-bit ARGB pixels.
			outFile = new AviFile(saveAviFileDialog.FileName);
			outFile.Create();
			recordStream = outFile.AddStream(true, stream.FrameRate, stream.FrameSize,
				stream.Width, stream.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			float highThresh = (float)trbHighThresh.Value / trbHighThresh.Maximum * maxThresh;
			float lowThresh = lowHighRatio * highThresh;
			float sigma = (float)trbSigma.Value / trbSigma.Maximum * maxSigma;
			// The text boxes are 1-based; AviCanny takes zero-based frame indexes.
			int first = int.Parse(txtFirstAviFrame.Text) - 1;
			int last = int.Parse(txtLastAviFrame.Text) - 1;
			// This overload records frames first..last into recordStream while still showing them;
			// the CheckLicense result is passed in as the last argument.
			cannyPlayer = new AviCanny(stream, recordStream, first, last, pbxMovie, lblFrameIndex, lowThresh, highThresh,
				sigma, global::License.License.CheckLicense());
			cannyPlayer.Stopped += new System.EventHandler(this.player_Stopped);
			cannyPlayer.Start();
			SetButtonsState();
		}

		/// <summary>
		/// Frames go to the temporary file here, and conversion to SWF happens only in
		/// player_Stopped.
		/// </summary>
		private void btnRecordSwf_Click(object sender, System.EventArgs e)
		{
			// GetTempFileName creates an empty temp file and returns its path. Here the non-empty
			// path also marks a pending SWF conversion for player_Stopped.
			tempFiles = Path.GetTempFileName();
			float highThresh = (float)trbHighThresh.Value / trbHighThresh.Maximum * maxThresh;
			float lowThresh = lowHighRatio * highThresh;
			float sigma = (float)trbSigma.Value / trbSigma.Maximum * maxSigma;
			int first = int.Parse(txtFirstSwfFrame.Text) - 1;
			int last = int.Parse(txtLastSwfFrame.Text) - 1;
			// Same overload pattern as AVI recording, but with the temporary path in place of an
			// output stream.
			cannyPlayer = new AviCanny(stream, tempFiles, first, last, pbxMovie, lblFrameIndex, lowThresh, highThresh,
				sigma, global::License.License.CheckLicense());
			cannyPlayer.Stopped += new System.EventHandler(this.player_Stopped);
			cannyPlayer.Start();
			SetButtonsState();
		}

		/// <summary>
		/// Same as the Open File button; the dialog's FileOk handler does the loading.
		/// </summary>
		private void mnuOpen_Click(object sender, System.EventArgs e)
		{
			openFileDialog.ShowDialog();		
		}

		/// <summary>
		/// Goes through Close, so Animation_Closing still asks during playback and closes the
		/// files.
		/// </summary>
		private void mnuExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void mnuPlayMovie_Click(object sender, System.EventArgs e)
		{
			PlayMovie();
		}

		private void mnuPlayAnimation_Click(object sender, System.EventArgs e)
		{
			PlayAnimation();
		}

		private void mnuBuyLicense_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Starting a process with a web address opens it with the system's default
				// handler.
				System.Diagnostics.Process.Start(myLicenseURL);
			}
			catch
			{
				MessageBox.Show("The license for this product can be purchased at " + myLicenseURL);
			}
		}

		private void mnuEnterLicense_Click(object sender, System.EventArgs e)
		{
			// Modal, so the main window is blocked until the license form closes.
			frmLicense licenseForm = new frmLicense();
			licenseForm.ShowDialog();
		}

		private void mnuShowHelp_Click(object sender, System.EventArgs e)
		{
			// Modeless, so each click opens another help window.
			frmHelp helpForm = new frmHelp();
			helpForm.Show();
		}

		private void mnuExamples_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Same launch-or-show fallback as the license link.
				System.Diagnostics.Process.Start(myExamplesURL);
			}
			catch
			{
				MessageBox.Show("Example animation can be found at " + myExamplesURL);
			}
		}

		private void mnuAbout_Click(object sender, System.EventArgs e)
		{
			frmAbout aboutForm = new frmAbout();
			// Modeless, like the help window.
			aboutForm.Show();
		}

		private void txtFirstAviFrame_TextChanged(object sender, System.EventArgs e)
		{
			// Re-clamping the last frame keeps it at or above the new first frame.
			FrameTxt(txtFirstAviFrame, 1, stream);
			// Uses the value just clamped as the lower bound for the last frame.
			FrameTxt(txtLastAviFrame, int.Parse(txtFirstAviFrame.Text), stream);
		}

		private void txtFirstSwfFrame_TextChanged(object sender, System.EventArgs e)
		{
			// The first SWF frame is kept between 1 and FramesCount before the 200-frame cap is
			// checked.
			FrameTxt(txtFirstSwfFrame, 1, stream);
			// The SWF range is capped at first + 200. For example, a first frame of 10 allows at
			// most frame 210.
			if(int.Parse(txtLastSwfFrame.Text) > int.Parse(txtFirstSwfFrame.Text) + 200)
			{
				txtLastSwfFrame.Text = (int.Parse(txtFirstSwfFrame.Text) + 200).ToString();
			}
		}

		/// <summary>
		/// Clamps to first..FramesCount, then to at most first + 200; with first 10 and 500 frames,
		/// 300 becomes 210.
		/// </summary>
		private void txtLastSwfFrame_TextChanged(object sender, System.EventArgs e)
		{
			FrameTxt(txtLastSwfFrame, int.Parse(txtFirstSwfFrame.Text), stream);
			if(int.Parse(txtLastSwfFrame.Text) > int.Parse(txtFirstSwfFrame.Text) + 200)
			{
				txtLastSwfFrame.Text = (int.Parse(txtFirstSwfFrame.Text) + 200).ToString();
			}
		}

		private void txtLastAviFrame_TextChanged(object sender, System.EventArgs e)
		{
			// The last AVI frame may not fall below the first; there is no length cap as for SWF.
			FrameTxt(txtLastAviFrame, int.Parse(txtFirstAviFrame.Text), stream);
		}

		/// <summary>
		/// Clamps the box to the range min..FramesCount. With no stream or an empty box it falls
		/// back to min. Each assignment raises TextChanged again, which re-checks the new value.
		/// </summary>
		private void FrameTxt(TextBox txt, int min, AviStream stream)
		{
			// Without a stream there is no upper bound, so the box is reset to the minimum.
			if((stream==null)||(txt.Text==""))
			{
				txt.Text = min.ToString();
				return;
			}
			if(int.Parse(txt.Text) < min)
			{
				txt.Text = min.ToString();
				return;
			}
			// Values equal to FramesCount are kept; the range is inclusive and 1-based.
			if(int.Parse(txt.Text) > stream.FramesCount)
			{
				txt.Text = stream.FramesCount.ToString();
				return;
			}
		}

		/// <summary>
		/// Typed input is limited to digits and control keys such as Backspace.
		/// </summary>
		private void txtFirstAviFrame_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Setting Handled to true stops the character from reaching the box; control keys pass
			// so editing keys keep working.
			if((Char.IsDigit(e.KeyChar))||(Char.IsControl(e.KeyChar)))
			{e.Handled = false; return;} else
			{e.Handled = true;}
		}

		/// <summary>
		/// Same digit filter as the first AVI box.
		/// </summary>
		private void txtLastAviFrame_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if((Char.IsDigit(e.KeyChar))||(Char.IsControl(e.KeyChar)))
			{e.Handled = false; return;} else
			{e.Handled = true;}
		}

		/// <summary>
		/// Same digit filter for the first SWF frame.
		/// </summary>
		private void txtFirstSwfFrame_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if((Char.IsDigit(e.KeyChar))||(Char.IsControl(e.KeyChar)))
			{e.Handled = false; return;} else
			{e.Handled = true;}
		}

		/// <summary>
		/// Same digit filter for the last SWF frame.
		/// </summary>
		private void txtLastSwfFrame_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if((Char.IsDigit(e.KeyChar))||(Char.IsControl(e.KeyChar)))
			{e.Handled = false; return;} else
			{e.Handled = true;}
		}
	}
}
