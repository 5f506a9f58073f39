namespace Video
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Text;

	/// <summary>
	/// An AVI (RIFF) file with one video stream: read from an existing file, or written to a new one.
	/// </summary>
	public class AviFile
	{
		private string fileName;
		private FileStream file;
		private AviStream stream;
		private int streams;

		// The headers that are written take 224 bytes: RIFF, hdrl (avih, strl with strh and strf)
		// and the start of the movi list, whose fourcc stands at 220.
		private const int MoviStart = 220, HeadersSize = 224;

		public AviFile(string fileName)
		{
			this.fileName = fileName;
		}

		public void Open()
		{
			file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			// After RIFF, its size and 'AVI ' come the chunks.
			file.Position = 12;
			ReadChunks(new BinaryReader(file), file.Length);
			if(stream == null) throw new InvalidDataException(fileName + " holds no video stream");
		}

		/// <summary>
		/// Walks the chunks up to end: the first video stream's headers, and its frames in movi,
		/// whose chunk ids ("00dc", "01db", ...) carry the number of the stream.
		/// </summary>
		private void ReadChunks(BinaryReader reader, long end)
		{
			while(file.Position + 8 <= end)
			{
				string id = Fourcc(reader);
				int size = reader.ReadInt32();
				long next = file.Position + size + (size & 1);
				if(id == "LIST")
				{
					Fourcc(reader);
					ReadChunks(reader, next);
				}
				else if(id == "strh")
				{
					streams++;
					if((Fourcc(reader) == "vids") && (stream == null))
					{
						stream = new AviStream(this);
						stream.Id = (streams - 1).ToString("00");
						reader.ReadBytes(16);
						int scale = reader.ReadInt32();
						stream.FrameRate = (double)reader.ReadInt32() / scale;
						reader.ReadBytes(8);
						stream.FrameSize = reader.ReadInt32();
					}
				}
				else if((id == "strf") && (stream != null) && (stream.Width == 0))
				{
					reader.ReadInt32();
					stream.Width = reader.ReadInt32();
					int height = reader.ReadInt32();
					stream.Height = Math.Abs(height);
					stream.BottomUp = height > 0;
					reader.ReadInt16();
					stream.Format = reader.ReadInt16() == 32 ? PixelFormat.Format32bppRgb : PixelFormat.Format24bppRgb;
					stream.Compression = reader.ReadInt32();
				}
				else if((stream != null) && ((id == stream.Id + "dc") || (id == stream.Id + "db")))
				{
					stream.Frames.Add(file.Position);
					stream.Sizes.Add(size);
				}
				file.Position = next;
			}
		}

		public AviStream GetStream()
		{
			return stream;
		}

		public void Create()
		{
			file = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
		}

		/// <summary>
		/// Adds the video stream that is written: JPEG frames ('MJPG') where compress is true,
		/// else uncompressed frames in the given pixel format.
		/// </summary>
		public AviStream AddStream(bool compress, double frameRate, int frameSize, int width, int height, PixelFormat format)
		{
			stream = new AviStream(this);
			stream.Id = "00";
			stream.FrameRate = frameRate;
			stream.FrameSize = frameSize;
			stream.Width = width;
			stream.Height = height;
			stream.BottomUp = true;
			stream.Format = format;
			stream.Compression = compress ? Fourcc("MJPG") : 0;
			WriteHeaders();
			return stream;
		}

		private void WriteHeaders()
		{
			int frames = stream.FramesCount, largest = stream.FrameSize, bits = Image.GetPixelFormatSize(stream.Format);
			foreach(int size in stream.Sizes) largest = Math.Max(largest, size);
			if(stream.Compression != 0) bits = 24;
			int length = (int)Math.Max(file.Length, HeadersSize), scale = 1000;
			int rate = (int)Math.Round(stream.FrameRate * scale), moviEnd = HeadersSize;
			if(frames > 0) moviEnd = (int)stream.Frames[frames - 1] + stream.Sizes[frames - 1] + (stream.Sizes[frames - 1] & 1);
			int[] headers = {
				Fourcc("RIFF"), length - 8, Fourcc("AVI "), Fourcc("LIST"), 192, Fourcc("hdrl"),
				Fourcc("avih"), 56, (int)(1000000 / stream.FrameRate), 0, 0, 0x10, frames, 0, 1, largest,
				stream.Width, stream.Height, 0, 0, 0, 0,
				Fourcc("LIST"), 116, Fourcc("strl"),
				Fourcc("strh"), 56, Fourcc("vids"), stream.Compression, 0, 0, 0, scale, rate, 0, frames, largest,
				-1, 0, 0, stream.Width | (stream.Height << 16),
				Fourcc("strf"), 40, 40, stream.Width, stream.Height, 1 | (bits << 16), stream.Compression,
				stream.RowSize(bits) * stream.Height, 0, 0, 0, 0,
				Fourcc("LIST"), moviEnd - MoviStart, Fourcc("movi")};
			file.Position = 0;
			Write(headers);
		}

		internal void WriteFrame(byte[] data)
		{
			lock(this)
			{
				file.Position = Math.Max(file.Length, HeadersSize);
				Write(Fourcc(stream.Id + "dc"), data.Length);
				stream.Frames.Add(file.Position);
				stream.Sizes.Add(data.Length);
				file.Write(data, 0, data.Length);
				if((data.Length & 1) == 1) file.WriteByte(0);
			}
		}

		internal byte[] ReadFrame(int index)
		{
			lock(this)
			{
				byte[] data = new byte[stream.Sizes[index]];
				file.Position = stream.Frames[index];
				file.Read(data, 0, data.Length);
				return data;
			}
		}

		/// <summary>
		/// Finishes a file being written (the idx1 index, then the headers with the real frame
		/// count and sizes) and releases the file. A second call does nothing.
		/// </summary>
		public void Close()
		{
			lock(this)
			{
				if(file == null) return;
				if(file.CanWrite)
				{
					file.Position = Math.Max(file.Length, HeadersSize);
					Write(Fourcc("idx1"), 16 * stream.FramesCount);
					for(int i = 0; i < stream.FramesCount; i++)
						Write(Fourcc(stream.Id + "dc"), 0x10, (int)stream.Frames[i] - 8 - MoviStart, stream.Sizes[i]);
					WriteHeaders();
				}
				file.Close();
				file = null;
			}
		}

		private void Write(params int[] values)
		{
			byte[] bytes = new byte[4 * values.Length];
			Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
			file.Write(bytes, 0, bytes.Length);
		}

		private static int Fourcc(string id)
		{
			return BitConverter.ToInt32(Encoding.ASCII.GetBytes(id), 0);
		}

		private static string Fourcc(BinaryReader reader)
		{
			return Encoding.ASCII.GetString(reader.ReadBytes(4));
		}
	}

	/// <summary>
	/// The video stream of an AviFile: its frames as 24-bit bitmaps, or a bitmap appended to it.
	/// </summary>
	public class AviStream
	{
		public int Width, Height, FrameSize;
		public double FrameRate;
		internal string Id;
		internal bool BottomUp;
		internal int Compression;
		internal PixelFormat Format;
		// Where each frame's data starts in the file, and its size.
		internal List<long> Frames = new List<long>();
		internal List<int> Sizes = new List<int>();
		private AviFile file;

		internal AviStream(AviFile file)
		{
			this.file = file;
		}

		public int FramesCount
		{
			get {return Frames.Count;}
		}

		/// <summary>
		/// Frame index (from 0) as a new upright 24-bit bitmap.
		/// </summary>
		public Bitmap GetBitmap(int index)
		{
			byte[] data = file.ReadFrame(index);
			Bitmap bitmap = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
			if(Compression != 0)
			{
				using(Image image = Image.FromStream(new MemoryStream(data)))
				using(Graphics graphics = Graphics.FromImage(bitmap))
				{graphics.DrawImage(image, 0, 0, Width, Height);}
			} else
			{
				CopyRows(bitmap, data, ImageLockMode.WriteOnly);
			}
			return bitmap;
		}

		/// <summary>
		/// Appends a bitmap of the stream's size to a stream being written.
		/// </summary>
		public void AddFrame(Bitmap bitmap)
		{
			byte[] data;
			if(Compression != 0)
			{
				MemoryStream jpeg = new MemoryStream();
				bitmap.Save(jpeg, ImageFormat.Jpeg);
				data = jpeg.ToArray();
			} else
			{
				data = new byte[RowSize(Image.GetPixelFormatSize(Format)) * Height];
				CopyRows(bitmap, data, ImageLockMode.ReadOnly);
			}
			file.WriteFrame(data);
		}

		/// <summary>
		/// Copies uncompressed rows (padded to four bytes, bottom-up where the file stores them
		/// so) into the bitmap (WriteOnly) or out of it (ReadOnly).
		/// </summary>
		private void CopyRows(Bitmap bitmap, byte[] data, ImageLockMode mode)
		{
			BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, Width, Height), mode, Format);
			int pixelBits = Image.GetPixelFormatSize(Format), rowSize = Width * pixelBits / 8, paddedRow = RowSize(pixelBits);
			for(int y = 0; y < Height; y++)
			{
				IntPtr line = (IntPtr)((long)bits.Scan0 + (long)y * bits.Stride);
				int offset = (BottomUp ? Height - 1 - y : y) * paddedRow;
				if(mode == ImageLockMode.WriteOnly) Marshal.Copy(data, offset, line, rowSize);
				else Marshal.Copy(line, data, offset, rowSize);
			}
			bitmap.UnlockBits(bits);
		}

		/// <summary>
		/// The bytes of one uncompressed row of bits-per-pixel pixels, padded to four bytes.
		/// </summary>
		internal int RowSize(int bits)
		{
			return (Width * bits / 8 + 3) & ~3;
		}

		public void Close()
		{
			Frames.Clear();
			Sizes.Clear();
		}
	}
}
