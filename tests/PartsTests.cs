/*
 * xUnit tests of the parts beneath the main window: CannyCs line drawing on small synthetic
 * squares, reading and round-tripping movies with AviFile and AviStream, and Ming.Ming.Main
 * building an SWF from numbered JPEG frame files. The helpers build 40 by 40 white bitmaps with a
 * grey square and count matching pixels. Count and AssertColor are internal so that WindowTests
 * can use them. Parallel runs are turned off for the assembly, so the window tests' search of
 * Application.OpenForms for a newly opened form never meets another test's windows.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Video;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PartsTests
{
	// White, with a square of grey level `grey` from 10 to 29 each way.
	static Bitmap Square(int grey)
	{
		Bitmap bitmap = Filled(Color.White);
		using(Graphics graphics = Graphics.FromImage(bitmap))
			graphics.FillRectangle(new SolidBrush(Color.FromArgb(grey, grey, grey)), 10, 10, 20, 20);
		return bitmap;
	}

	static Bitmap Filled(Color color)
	{
		// The format is 24-bit RGB with no alpha channel, so every pixel reads back opaque and its
		// ARGB value can be compared exactly.
		Bitmap bitmap = new Bitmap(40, 40, PixelFormat.Format24bppRgb);
		using(Graphics graphics = Graphics.FromImage(bitmap)) graphics.Clear(color);
		return bitmap;
	}

	static bool Black(Bitmap bitmap, int x, int y)
	{
		// Compares packed ARGB values, because Color equality also compares names, and Color.Black
		// would not equal an unnamed black pixel.
		return bitmap.GetPixel(x, y).ToArgb() == Color.Black.ToArgb();
	}

	/// <summary>
	/// Visits every pixel with GetPixel. This is slow, but enough for the 40 by 40 and 32 by 24
	/// images these tests use.
	/// </summary>
	internal static int Count(Bitmap bitmap, Func<Color, bool> which)
	{
		int count = 0;
		for(int y = 0; y < bitmap.Height; y++)
			for(int x = 0; x < bitmap.Width; x++)
				if(which(bitmap.GetPixel(x, y))) count++;
		return count;
	}

	static int BlackCount(Bitmap bitmap)
	{
		return Count(bitmap, c => c.ToArgb() == Color.Black.ToArgb());
	}

	[Fact]
	public void CannyDrawsTheOutlineOfASquare()
	{
		// A black square on white is the sharpest edge possible; with 18, 90 and 1.4f it must give
		// a closed outline. The hollow centre (20, 20) and the far corner (2, 2) must stay white.
		Bitmap result = new CannyCs.CannyCs(Square(0), 18, 90, 1.4f).Result;
		// Each side is black on its inner or its outer ring; inside and away it is white.
		Assert.True(Black(result, 9, 20) || Black(result, 10, 20));
		Assert.True(Black(result, 29, 20) || Black(result, 30, 20));
		Assert.True(Black(result, 20, 9) || Black(result, 20, 10));
		Assert.True(Black(result, 20, 29) || Black(result, 20, 30));
		Assert.Equal(Color.White.ToArgb(), result.GetPixel(20, 20).ToArgb());
		Assert.Equal(Color.White.ToArgb(), result.GetPixel(2, 2).ToArgb());
	}

	[Fact]
	public void CannyHigherThresholdLeavesFewerBlackPixels()
	{
		// A step of 40 grey levels gives Sobel sums of 160 across the edge.
		int low = BlackCount(new CannyCs.CannyCs(Square(215), 20, 100, 0).Result);
		// The Sobel weights 1, 2 and 1 across the step add up to 4, and 4 × 40 = 160. With 20 and
		// 100, that sum clears both thresholds; with 40 and 200, it misses the upper one, so fewer
		// pixels, possibly none, are left black.
		int high = BlackCount(new CannyCs.CannyCs(Square(215), 40, 200, 0).Result);
		Assert.True(low > 0);
		Assert.True(high < low);
	}

	[Fact]
	public void CannyMoveKeepsWeakEdgesOnlyWhereThePreviousDrawingIsBlack()
	{
		// A step of 20 grey levels: 80, between the thresholds, and touching no strong edge.
		Assert.Equal(0, BlackCount(new CannyCs.CannyCs(Square(235), 50, 150, 0).Result));
		// The second bitmap is the previous drawing. An all-black one lets the weak edge through.
		// An all-white one, like no previous drawing at all, lets none of it through.
		Assert.True(BlackCount(new CannyCs.CannyCs(Square(235), Filled(Color.Black), 50, 150, 0).Result) > 0);
		Assert.Equal(0, BlackCount(new CannyCs.CannyCs(Square(235), Filled(Color.White), 50, 150, 0).Result));
	}

	internal static void AssertColor(Color expected, Color actual)
	{
		// Movie frames come back near the colour written, not exactly on it, so a sum of channel
		// differences up to 60 is accepted. For example, (250, 250, 240) matches white at 5 + 5 +
		// 15 = 25.
		Assert.InRange(Math.Abs(expected.R - actual.R) + Math.Abs(expected.G - actual.G) + Math.Abs(expected.B - actual.B), 0, 60);
	}

	[Theory]
	[InlineData("data/raw.avi")]
	[InlineData("data/mjpeg.avi")]
	public void AviFileReadsWhatOtherProgramsWrite(string name)
	{
		// Both files hold the same clip in two encodings: 32 by 24, six frames, 5 frames a second.
		// Its last frame is white near the top and blue lower down.
		AviFile file = new AviFile(name);
		file.Open();
		AviStream stream = file.GetStream();
		Assert.Equal(new[] {32, 24, 6}, new[] {stream.Width, stream.Height, stream.FramesCount});
		Assert.Equal(5.0, stream.FrameRate, 3);
		// Frame indices start at 0, so 5 is the last of the six frames.
		Bitmap frame = stream.GetBitmap(5);
		AssertColor(Color.White, frame.GetPixel(16, 3));
		AssertColor(Color.Blue, frame.GetPixel(16, 20));
		file.Close();
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AviFileOpensWhatItWrote(bool compress)
	{
		AviFile input = new AviFile("data/raw.avi");
		input.Open();
		Bitmap upright = input.GetStream().GetBitmap(0), flipped = input.GetStream().GetBitmap(0);
		// Flipping frame 0 upside down moves its blue lower part to the top. The pixel (16, 3)
		// then tells the two written frames apart and shows each was stored the right way up.
		flipped.RotateFlip(RotateFlipType.RotateNoneFlipY);
		string name = Path.GetTempFileName();
		AviFile file = new AviFile(name);
		file.Create();
		// Written as 32-bit ARGB at 12.5 frames a second, raw or compressed as the theory's flag
		// says; the fractional rate must survive the round trip.
		AviStream stream = file.AddStream(compress, 12.5, 0, 32, 24, PixelFormat.Format32bppArgb);
		stream.AddFrame(upright);
		stream.AddFrame(flipped);
		file.Close();

		// The file is read back through a new AviFile, after Close has finished writing it.
		file = new AviFile(name);
		file.Open();
		stream = file.GetStream();
		Assert.Equal(new[] {32, 24, 2}, new[] {stream.Width, stream.Height, stream.FramesCount});
		Assert.Equal(12.5, stream.FrameRate, 3);
		AssertColor(Color.White, stream.GetBitmap(0).GetPixel(16, 3));
		AssertColor(Color.Blue, stream.GetBitmap(1).GetPixel(16, 3));
		file.Close();
	}

	[Fact]
	public void MingMakesAnSwfOfTheFrameFiles()
	{
		string frames = Path.GetTempFileName(), swf = frames + ".swf";
		// Writes three solid frames with red levels 160, 200 and 240 as JPEG files named by the
		// prefix plus 4, 5 and 6.
		for(int i = 4; i <= 6; i++) Filled(Color.FromArgb(40 * i, 0, 0)).Save(frames + i, ImageFormat.Jpeg);
		// Asks for a 40 by 30 stage at 12.5 frames a second from the files numbered 4 to 6 under
		// the prefix.
		Ming.Ming.Main(new[] {"-w", "40", "-h", "30", "-r", "12.5", "-f", "4", "-l", "6", "-o", swf, "-i", frames});

		BinaryReader reader = new BinaryReader(File.OpenRead(swf));
		// An uncompressed SWF starts with FWS, one version byte and the whole file length as a
		// 32-bit little-endian number.
		Assert.Equal("FWS", new string(reader.ReadChars(3)));
		reader.ReadByte();
		Assert.Equal(new FileInfo(swf).Length, reader.ReadInt32());
		// The stage: 5 bits of size (31), then xmin, xmax, ymin, ymax in twips.
		byte[] rect = reader.ReadBytes(17);
		// Reads field n from bits 5 + 31n to 35 + 31n, most significant bit first; field 1, for
		// example, spans bits 36 to 66.
		Func<int, long> field = n => {long v = 0; for(int b = 5 + 31 * n; b < 36 + 31 * n; b++) v = 2 * v + ((rect[b / 8] >> (7 - b % 8)) & 1); return v;};
		Assert.Equal(new long[] {0, 800, 0, 600}, new[] {field(0), field(1), field(2), field(3)});
		// The frame rate is 8.8 fixed point, so 12.5 is stored as 3200, followed by the frame
		// count of 3.
		Assert.Equal(12.5 * 256, reader.ReadUInt16());
		Assert.Equal(3, reader.ReadUInt16());
		int found = 4;
		while(reader.BaseStream.Position < reader.BaseStream.Length)
		{
			// Each tag is read as a code in the upper 10 bits followed by a 32-bit length, the
			// long form of an SWF tag header.
			int code = reader.ReadUInt16() >> 6, length = reader.ReadInt32();
			byte[] body = reader.ReadBytes(length);
			// Tag 21 holds a JPEG after a 2-byte character id. Its bytes must match the frame
			// files in order, 4 to 6, so found ends at 7.
			if(code == 21) Assert.Equal(File.ReadAllBytes(frames + found++), new ArraySegment<byte>(body, 2, length - 2));
		}
		Assert.Equal(7, found);
	}
}
