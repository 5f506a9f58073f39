/*
 * Drives the real main window of the Animation program through reflection. Private controls are
 * fetched by field name and private handlers are invoked directly. The message loop is pumped by
 * hand until a background play or recording ends. Modal dialogs and message boxes are answered by
 * a timer that is armed before the call that opens them. Each test gets a freshly shown window,
 * and Dispose stops any run and waits for it before closing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Video;
using Xunit;

// The main window as the program starts it, driven through its own controls and handlers.
public class WindowTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance of the class for every test, so each test starts from a newly
	/// constructed window.
	/// </summary>
	Animation.Animation window = new Animation.Animation();
	string input = Path.GetFullPath("data/raw.avi");

	public WindowTests()
	{
		window.Show();
	}

	public void Dispose()
	{
		// A test that has already closed the window leaves nothing to stop.
		if(window.IsDisposed) return;
		// Stops the run and waits for it to end first, because closing during a run would open the
		// exit question and block the teardown.
		Call("btnStop_Click");
		Pump(() => !Running);
		window.Close();
	}

	static object Get(object o, string name)
	{
		// Finds only instance fields that are declared private on the object's own class; private
		// fields of base classes are not found, and GetValue then throws on the null result.
		return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	}

	static void Invoke(object o, string name, EventArgs e = null)
	{
		MethodInfo method = o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
		// Handlers get a null sender and the given arguments. When none are given, they get a
		// fresh CancelEventArgs, which also gives FileOk handlers something to set Cancel on.
		// Methods with no parameters, such as SetButtonsState, get no arguments.
		method.Invoke(o, method.GetParameters().Length == 0 ? null : new object[] {null, e ?? new CancelEventArgs()});
	}

	void Call(string name, EventArgs e = null) {Invoke(window, name, e);}
	T Control<T>(string name) {return (T)Get(window, name);}
	string Text(string name) {return Control<Control>(name).Text;}
	void SetText(string name, string text) {Control<Control>(name).Text = text;}
	/// <summary>
	/// True only while the window's cannyPlayer field holds a player that reports IsRunning; the
	/// field is null before the first run.
	/// </summary>
	bool Running {get {AviCanny player = (AviCanny)Get(window, "cannyPlayer"); return (player != null) && player.IsRunning;}}

	/// <summary>
	/// Runs the message loop in 5 ms steps until done holds, so timer ticks and other queued
	/// messages are handled on this thread. After 30 seconds it fails, so a stuck run ends the test
	/// instead of hanging it.
	/// </summary>
	static void Pump(Func<bool> done)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while(!done())
		{
			Assert.True(clock.Elapsed.TotalSeconds < 30, "timed out");
			Application.DoEvents();
			System.Threading.Thread.Sleep(5);
		}
	}

	// Until the run has ended and Stopped has set the buttons again.
	void PumpToStopped()
	{
		Pump(() => !Running && Control<Button>("btnOpenFile").Enabled);
	}

	/// <summary>
	/// Lets act look at the next window that opens (a modal one blocks the caller), then closes it.
	/// </summary>
	static void Answer(Action<Form> act)
	{
		// Snapshot of the forms open now, so each tick can tell the newly opened window from the
		// test window and from any others.
		Form[] open = Application.OpenForms.Cast<Form>().ToArray();
		Timer timer = new Timer();
		timer.Interval = 50;
		// The ticks arrive through the message loop that a modal ShowDialog runs, so act runs
		// while the call that opened the window is still blocked.
		timer.Tick += delegate
		{
			Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !open.Contains(f) && f.Visible);
			if(form == null) return;
			// Stopped before act, so the same window is never handled twice, even when act opens a
			// further modal window that keeps the loop running.
			timer.Stop();
			act(form);
			// Closes the window if act left it open, which ends the blocked modal call; a window
			// that act already closed or disposed is left alone.
			if(!form.IsDisposed && form.Visible) form.Close();
		};
		timer.Start();
	}

	// What a message box says: its text is kept in a field of its own.
	static string Said(Form box)
	{
		// Appends every private string field declared on the box's classes below Form to its
		// caption. The message is found without naming the field that holds it, and callers only
		// test that it contains a phrase.
		string said = box.Text;
		for(Type type = box.GetType(); type != typeof(Form); type = type.BaseType)
			foreach(FieldInfo field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				said += field.GetValue(box) as string;
		return said;
	}

	void Open(string name = null)
	{
		// Sets the name the dialog would return and calls its FileOk handler directly, without
		// showing the dialog; with no name given, the test movie is opened.
		Control<OpenFileDialog>("openFileDialog").FileName = name ?? input;
		Call("openFileDialog_FileOk");
	}

	string SetOutput(string dialog, string name)
	{
		// The FileOk handler is called without showing the dialog, and SetButtonsState is called
		// after it, so the buttons reflect the new output before the test reads them.
		Control<SaveFileDialog>(dialog).FileName = name;
		Call(dialog + "_FileOk");
		Call("SetButtonsState");
		return name;
	}

	string[] EnabledButtons()
	{
		// The window's enabled buttons, sorted by name so assertions don't depend on layout order.
		// Only buttons placed directly on the form are seen.
		return window.Controls.OfType<Button>().Where(b => b.Enabled).Select(b => b.Name).OrderBy(n => n).ToArray();
	}

	// Whether File > Open, Play > Movie and Play > Animation can be chosen.
	bool[] OpenAndPlayItems()
	{
		return new[] {"mnuOpen", "mnuPlayMovie", "mnuPlayAnimation"}.Select(name => Control<MenuItem>(name).Enabled).ToArray();
	}

	/// <summary>
	/// The file stays open; the tests read it only through the returned stream.
	/// </summary>
	static AviStream Read(string name)
	{
		AviFile file = new AviFile(name);
		file.Open();
		return file.GetStream();
	}

	/// <summary>
	/// Dark when the channels add up to less than 200: black counts, while even a mid grey of 67 in
	/// each channel, 201 in all, does not.
	/// </summary>
	static bool Dark(Color c) {return c.R + c.G + c.B < 200;}
	/// <summary>
	/// Strong red with little green or blue, as in the UNREGISTERED notice.
	/// </summary>
	static bool Red(Color c) {return (c.R > 150) && (c.G < 100) && (c.B < 100);}

	[Fact]
	public void StartsWithItsMenuAndOnlyOpenFileEnabled()
	{
		Assert.Equal(new[] {"File", "Play", "License", "Help"}, window.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
		Assert.Equal(new[] {"btnOpenFile"}, EnabledButtons());
		Assert.Equal(new[] {true, false, false}, OpenAndPlayItems());
	}

	[Fact]
	public void OpeningAnAviSetsTheFrameBoxesThePictureBoxAndTheButtons()
	{
		Open();
		// The test movie has six frames, so both last-frame boxes start at 6.
		Assert.Equal(new[] {"6", "6"}, new[] {Text("txtLastAviFrame"), Text("txtLastSwfFrame")});
		// The 32 by 24 movie gets a 500 by 375 box, the same 4:3 shape.
		Assert.Equal(new Size(500, 375), Control<PictureBox>("pbxMovie").Size);
		Assert.Equal(new[] {"btnAviOut", "btnOpenFile", "btnPlayAnimation", "btnPlayMovie", "btnSwfOut"}, EnabledButtons());
	}

	[Fact]
	public void PlayMovieShowsTheFramesAsTheyAreToTheEnd()
	{
		Open();
		Stopwatch clock = Stopwatch.StartNew();
		Call("btnPlayMovie_Click");
		// While a movie plays, only Stop and the two output buttons are on, and File > Open and
		// both Play items are off.
		Assert.Equal(new[] {"btnAviOut", "btnStop", "btnSwfOut"}, EnabledButtons());
		Assert.Equal(new[] {false, false, false}, OpenAndPlayItems());
		PumpToStopped();
		Assert.Equal(new[] {true, true, true}, OpenAndPlayItems());
		// 6 frames at 5 a second: the last is shown a second after the first.
		Assert.True(clock.Elapsed.TotalSeconds >= 1);
		Assert.Equal("6", Text("lblFrameIndex"));
		// The bar is full at 100 once the last frame has been shown.
		Assert.Equal(100, Control<ProgressBar>("prbFrameIndex").Value);
		PartsTests.AssertColor(Color.Blue, ((Bitmap)Control<PictureBox>("pbxMovie").Image).GetPixel(16, 20));
	}

	[Fact]
	public void PlayAnimationShowsLineDrawingsAndFollowsTheSliders()
	{
		Open();
		Call("btnPlayAnimation_Click");
		Control<TrackBar>("trbHighThresh").Value = 50;
		Call("trbHighThresh_Scroll");
		Control<TrackBar>("trbSigma").Value = 0;
		Call("trbSigma_Scroll");
		AviCanny player = (AviCanny)Get(window, "cannyPlayer");
		// The player takes up the new values during the run: a threshold slider at 50 reads back
		// as a high threshold of 150, and a sigma slider at 0 reads back as 0.
		Assert.Equal(new[] {150f, 0f}, new[] {player.highThresh, player.sigma});
		PumpToStopped();
		Bitmap shown = (Bitmap)Control<PictureBox>("pbxMovie").Image;
		// Black along the line between white and blue, white elsewhere.
		Assert.Equal(32, PartsTests.Count(shown, c => c.ToArgb() == Color.Black.ToArgb()));
		Assert.Equal(32 * 23, PartsTests.Count(shown, c => c.ToArgb() == Color.White.ToArgb()));
	}

	[Fact]
	public void StopEndsARecordingAfterTheCurrentFrameAndStoppedFiresOnce()
	{
		Open();
		string output = SetOutput("saveAviFileDialog", Path.GetTempFileName() + ".avi");
		Call("btnRecordAvi_Click");
		int stopped = 0;
		((AviCanny)Get(window, "cannyPlayer")).Stopped += delegate {stopped++;};
		// Stop is clicked as soon as the label first shows a frame number, while the first frame
		// is being recorded.
		Control<Label>("lblFrameIndex").TextChanged += delegate {Call("btnStop_Click");};
		PumpToStopped();
		Stopwatch clock = Stopwatch.StartNew();
		// A further 300 ms of pumping gives a second, late Stopped event the chance to show up in
		// the count.
		Pump(() => clock.ElapsedMilliseconds > 300);
		Assert.Equal(1, stopped);
		// Only the frame in progress when Stop came is written.
		Assert.Equal(1, Read(output).FramesCount);
	}

	[Fact]
	public void TheInputIsNeverTakenAsAviOutput()
	{
		// Opening the AVI output unsets it.
		SetOutput("saveAviFileDialog", input);
		// Opening the same movie as input clears the AVI output that was set to it.
		Open();
		Assert.Equal("Not Set", Text("lblAviOut"));
		// Choosing the input is refused, the dialog stays open and the output set before stays.
		string output = SetOutput("saveAviFileDialog", Path.GetTempFileName() + ".avi");
		string said = null;
		CancelEventArgs refused = new CancelEventArgs();
		// Mono's dialog keeps the refused name when it is cancelled next.
		Answer(dialog =>
		{
			// Armed before the FileOk call, because the refusal shows a modal message box that
			// would otherwise block inside the save dialog.
			Answer(box => said = Said(box));
			Control<SaveFileDialog>("saveAviFileDialog").FileName = input;
			// The handler gets refused, so its Cancel flag shows whether the dialog was told to
			// stay open.
			Call("saveAviFileDialog_FileOk", refused);
		});
		Call("btnAviOut_Click");
		Assert.Contains("Input and output files can not be the same", said);
		Assert.True(refused.Cancel);
		// The output chosen earlier is still the dialog's name, and recording to it stays
		// possible.
		Assert.Equal(output, Control<SaveFileDialog>("saveAviFileDialog").FileName);
		Assert.Contains("btnRecordAvi", EnabledButtons());
	}

	[Fact]
	public void RecordAviWritesTheChosenFramesAsDrawingsWithTheNotice()
	{
		Open();
		string output = SetOutput("saveAviFileDialog", Path.GetTempFileName() + ".avi");
		Assert.EndsWith(".avi", Text("lblAviOut"));
		SetText("txtFirstAviFrame", "2");
		// Frames 2 to 4 count both ends, so three frames are recorded.
		SetText("txtLastAviFrame", "4");
		// PerformClick goes through the button's Click event, so the wiring of the handler is
		// exercised as well.
		Control<Button>("btnRecordAvi").PerformClick();
		PumpToStopped();
		AviStream stream = Read(output);
		Assert.Equal(3, stream.FramesCount);
		for(int i = 0; i < 3; i++)
		{
			Bitmap frame = stream.GetBitmap(i);
			// Between 10 and 100 dark pixels: an outline, neither an empty frame nor a filled one.
			Assert.InRange(PartsTests.Count(frame, Dark), 10, 100);
			Assert.True(PartsTests.Count(frame, Red) > 0, "UNREGISTERED");
			PartsTests.AssertColor(Color.White, frame.GetPixel(30, 22));
		}
	}

	[Fact]
	public void RecordSwfLeavesTheChosenFrameFilesAndMingMakesTheSwf()
	{
		Open();
		string swf = SetOutput("saveSwfFileDialog", Path.GetTempFileName() + ".swf");
		Assert.EndsWith(".swf", Text("lblSwfOut"));
		SetText("txtFirstSwfFrame", "2");
		SetText("txtLastSwfFrame", "4");
		Control<Button>("btnRecordSwf").PerformClick();
		// Read right after the click: the prefix the recording gives its numbered frame files.
		string frames = (string)Get(window, "tempFiles");
		PumpToStopped();
		// Frames 2 to 4 in the boxes are left as files numbered 1 to 3, one less than the box
		// numbers; no file 0 or 4 exists.
		Assert.Equal(new[] {false, true, true, true, false}, Enumerable.Range(0, 5).Select(i => File.Exists(frames + i)));
		// ming.exe runs on its own: its SWF is whole once its length is the header's.
		Func<byte[]> bytes = () => File.Exists(swf) ? File.ReadAllBytes(swf) : new byte[0];
		Pump(() => (bytes().Length > 8) && (BitConverter.ToInt32(bytes(), 4) == bytes().Length));
		// Offset 8 + 17 + 2 = 27 skips the 8-byte header, a 17-byte stage rectangle like the one
		// PartsTests reads, and the 2-byte frame rate, reaching the frame count.
		Assert.Equal(3, BitConverter.ToUInt16(bytes(), 8 + 17 + 2));
	}

	[Fact]
	public void FrameBoxesTakeDigitsAndKeepWithinTheFrames()
	{
		string movie = Path.GetTempFileName() + ".avi";
		AviFile file = new AviFile(movie);
		file.Create();
		AviStream stream = file.AddStream(false, 25, 0, 2, 2, PixelFormat.Format24bppRgb);
		// 210 frames, more than an SWF may take past its first frame.
		for(int i = 0; i < 210; i++) stream.AddFrame(new Bitmap(2, 2));
		file.Close();
		Open(movie);
		// An SWF takes at most 200 frames past its first, so with first frame 1 its last frame is
		// at most 201.
		Assert.Equal(new[] {"210", "201"}, new[] {Text("txtLastAviFrame"), Text("txtLastSwfFrame")});
		SetText("txtFirstSwfFrame", "5");
		SetText("txtLastSwfFrame", "210");
		// With first frame 5, the last SWF frame is capped at 5 + 200 = 205.
		Assert.Equal("205", Text("txtLastSwfFrame"));
		SetText("txtFirstAviFrame", "0");
		// A first frame below 1 is raised to 1.
		Assert.Equal("1", Text("txtFirstAviFrame"));
		SetText("txtFirstAviFrame", "300");
		// A first frame past the movie is lowered to 210, and the last frame follows so it never
		// falls below the first.
		Assert.Equal(new[] {"210", "210"}, new[] {Text("txtFirstAviFrame"), Text("txtLastAviFrame")});
		SetText("txtFirstAviFrame", "3");
		SetText("txtLastAviFrame", "1");
		// A last frame below the first frame is raised to match it.
		Assert.Equal("3", Text("txtLastAviFrame"));
		SetText("txtLastAviFrame", "");
		Assert.Equal("3", Text("txtLastAviFrame"));
		KeyPressEventArgs letter = new KeyPressEventArgs('a'), digit = new KeyPressEventArgs('7');
		Call("txtFirstSwfFrame_KeyPress", letter);
		Call("txtFirstSwfFrame_KeyPress", digit);
		// Handled set to true drops the letter, while the digit passes through.
		Assert.Equal(new[] {true, false}, new[] {letter.Handled, digit.Handled});
	}

	[Fact]
	public void BuyLicenseAndExamplesShowTheirAddressWhereNoBrowserOpensIt()
	{
		foreach(string item in new[] {"mnuBuyLicense_Click", "mnuExamples_Click"})
		{
			string said = null;
			// Armed before each call, because the handler shows a modal message box.
			Answer(box => said = Said(box));
			Call(item);
			Assert.Contains("http://www.vendor.example/", said);
		}
	}

	[Fact]
	public void LicenseWindowRefusesAWrongNumberAndAnEmptyBox()
	{
		string said = "";
		bool stayed = true;
		// Works inside the licence dialog that mnuEnterLicense_Click opens. For each number, it
		// fills the three boxes, arms an inner answer for the message box and presses OK. The
		// dialog must still be visible after each press.
		Answer(form =>
		{
			foreach(string[] number in new[] {new[] {"1234", "5678", "9012"}, new[] {"1234", "", "9012"}})
			{
				for(int i = 0; i < 3; i++) ((TextBox)Get(form, "txtPart" + (i + 1))).Text = number[i];
				Answer(box => said += Said(box));
				Invoke(form, "btnOK_Click");
				stayed &= form.Visible;
			}
		});
		Call("mnuEnterLicense_Click");
		Assert.Equal(2, said.Split(new[] {"The license number is not valid"}, StringSplitOptions.None).Length - 1);
		Assert.True(stayed);
		// Neither refused attempt has changed CheckLicense, which still returns false.
		Assert.False(global::License.License.CheckLicense());
	}

	[Fact]
	public void HelpAndAboutOpen()
	{
		Call("mnuShowHelp_Click");
		Call("mnuAbout_Click");
		// Both windows are found right after the calls, so help and about open without blocking.
		Form help = Application.OpenForms.OfType<Animation.frmHelp>().Single();
		Form about = Application.OpenForms.OfType<Animation.frmAbout>().Single();
		Assert.Contains("Play Animation", ((TextBox)Get(help, "txtHelp")).Text);
		Assert.StartsWith("Animation ", ((Label)Get(about, "lblProduct")).Text);
		help.Close();
		// OK closes the about form, and closing a form shown without ShowDialog disposes it.
		Invoke(about, "btnOK_Click");
		Assert.True(about.IsDisposed);
	}

	[Fact]
	public void ClosingDuringARunAsksAndNoKeepsTheWindowOpen()
	{
		Open();
		Call("btnPlayMovie_Click");
		// With No, Proceed stays false: the window must stay undisposed and the run keep going.
		Answer(exit => Invoke(exit, "btnNo_Click"));
		window.Close();
		Assert.False(window.IsDisposed);
		Assert.True(Running);
		Answer(exit => Invoke(exit, "btnYes_Click"));
		// With Yes, the close goes through and the window is disposed.
		window.Close();
		Assert.True(window.IsDisposed);
		Stopwatch clock = Stopwatch.StartNew();
		Pump(() => clock.ElapsedMilliseconds > 500);
	}
}
