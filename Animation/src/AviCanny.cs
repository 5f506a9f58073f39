namespace Video
{
	using System;
	using System.Diagnostics;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Threading;
	using System.Windows.Forms;

	/// <summary>
	/// Plays a stream's frames as they are or as Canny line drawings, or records the drawings
	/// into an AVI stream or into JPEG frame files, on a worker thread.
	/// </summary>
	public class AviCanny
	{
		public float highThresh, sigma;
		private float lowThresh;
		private AviStream stream, recordStream;
		private string tempFiles;
		private int first, last;
		private PictureBox pictureBox;
		private Label frameLabel;
		private bool canny, licensed;
		private volatile bool running, stopping;

		public event EventHandler Stopped;

		public AviCanny(AviStream stream, PictureBox pictureBox, Label frameLabel)
			: this(stream, null, null, 0, stream.FramesCount - 1, pictureBox, frameLabel, false, 0, 0, 0, true) {}

		public AviCanny(AviStream stream, PictureBox pictureBox, Label frameLabel, float lowThresh, float highThresh, float sigma)
			: this(stream, null, null, 0, stream.FramesCount - 1, pictureBox, frameLabel, true, lowThresh, highThresh, sigma, true) {}

		public AviCanny(AviStream stream, AviStream recordStream, int first, int last, PictureBox pictureBox, Label frameLabel,
			float lowThresh, float highThresh, float sigma, bool licensed)
			: this(stream, recordStream, null, first, last, pictureBox, frameLabel, true, lowThresh, highThresh, sigma, licensed) {}

		public AviCanny(AviStream stream, string tempFiles, int first, int last, PictureBox pictureBox, Label frameLabel,
			float lowThresh, float highThresh, float sigma, bool licensed)
			: this(stream, null, tempFiles, first, last, pictureBox, frameLabel, true, lowThresh, highThresh, sigma, licensed) {}

		private AviCanny(AviStream stream, AviStream recordStream, string tempFiles, int first, int last, PictureBox pictureBox,
			Label frameLabel, bool canny, float lowThresh, float highThresh, float sigma, bool licensed)
		{
			this.stream = stream;
			this.recordStream = recordStream;
			this.tempFiles = tempFiles;
			this.first = first;
			this.last = last;
			this.pictureBox = pictureBox;
			this.frameLabel = frameLabel;
			this.canny = canny;
			this.lowThresh = lowThresh;
			this.highThresh = highThresh;
			this.sigma = sigma;
			this.licensed = licensed;
		}

		public bool IsRunning
		{
			get {return running;}
		}

		public void Start()
		{
			running = true;
			Thread thread = new Thread(new ThreadStart(Run));
			// The program may end while a run goes on.
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Ends the run after the current frame, without waiting for it.
		/// </summary>
		public void Stop()
		{
			stopping = true;
		}

		private void Run()
		{
			bool recording = (recordStream != null) || (tempFiles != null);
			Bitmap previous = null;
			Stopwatch clock = Stopwatch.StartNew();
			try
			{
				for(int i = first; (i <= last) && !stopping; i++)
				{
					Bitmap frame = stream.GetBitmap(i);
					if(canny)
					{
						// CannyMove gets the previous drawing, so that lines going on don't flicker.
						if(previous == null) frame = new CannyCs.CannyCs(frame, lowThresh, highThresh, sigma).Result;
						else frame = new CannyCs.CannyCs(frame, previous, lowThresh, highThresh, sigma).Result;
						if(previous != null) previous.Dispose();
						previous = frame;
					}
					// The picture box gets a copy of its own; the notice is not fed back into CannyMove.
					Bitmap shown = canny ? new Bitmap(frame) : frame;
					if(recording && !licensed)
					{
						using(Graphics graphics = Graphics.FromImage(shown))
						using(Font font = new Font(FontFamily.GenericSansSerif, Math.Max(8, shown.Width / 16)))
						{graphics.DrawString("UNREGISTERED", font, Brushes.Red, 4, 4);}
					}
					if(recordStream != null) recordStream.AddFrame(shown);
					if(tempFiles != null) shown.Save(tempFiles + i, ImageFormat.Jpeg);
					if(!recording)
					{
						int wait = (int)((i - first) * 1000 / stream.FrameRate - clock.ElapsedMilliseconds);
						if(wait > 0) Thread.Sleep(wait);
					}
					pictureBox.Invoke(new MethodInvoker(delegate
					{
						Image old = pictureBox.Image;
						pictureBox.Image = shown;
						if(old != null) old.Dispose();
						frameLabel.Text = (i + 1).ToString();
					}));
				}
			}
			catch(Exception) when (stopping)
			{
				// The window was closed during the run: its files and controls are gone.
			}
			finally
			{
				if(previous != null) previous.Dispose();
				running = false;
				try
				{
					pictureBox.BeginInvoke(new MethodInvoker(delegate {if(Stopped != null) Stopped(this, EventArgs.Empty);}));
				}
				catch(InvalidOperationException) {}
			}
		}
	}
}
