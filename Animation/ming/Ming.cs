namespace Ming
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	/// <summary>
	/// ming -w WIDTH -h HEIGHT -r RATE -f FIRST -l LAST -o OUT.swf -i TEMPFILES
	/// Turns the JPEG frame files TEMPFILES + FIRST .. TEMPFILES + LAST into an uncompressed SWF
	/// animation, each frame showing its image over the whole stage.
	/// </summary>
	public class Ming
	{
		private List<byte> bytes = new List<byte>();
		private int bitBuffer, bitCount;

		public static void Main(string[] args)
		{
			Dictionary<string, string> options = new Dictionary<string, string>();
			for(int i = 0; i + 1 < args.Length; i += 2) options[args[i]] = args[i + 1];
			// Twips: 20 to a pixel.
			int width = 20 * int.Parse(options["-w"]), height = 20 * int.Parse(options["-h"]);
			int first = int.Parse(options["-f"]), last = int.Parse(options["-l"]);

			Ming tags = new Ming();
			for(int i = first; i <= last; i++)
			{
				int bitmapId = 2 * (i - first) + 1, shapeId = bitmapId + 1;
				Ming tag = new Ming();
				tag.Int(bitmapId, 2);
				tag.bytes.AddRange(File.ReadAllBytes(options["-i"] + i));
				tags.Tag(21, tag);	// DefineBitsJPEG2

				tag = new Ming();
				tag.Int(shapeId, 2);
				tag.Rect(width, height);
				// One clipped bitmap fill, scaled from pixels to twips, and no line style.
				tag.Int(1, 1);
				tag.Int(0x41, 1);
				tag.Int(bitmapId, 2);
				tag.Bits(1, 1);
				tag.Bits(31, 5);
				tag.Bits(20 << 16, 31);
				tag.Bits(20 << 16, 31);
				tag.Bits(0, 1);
				tag.Bits(0, 5);
				tag.Flush();
				tag.Int(0, 1);
				tag.Bits(1, 4);
				tag.Bits(0, 4);
				// Move to the origin with fill style 1, then the four sides, then the end.
				tag.Bits(0x05, 6);
				tag.Bits(1, 5);
				tag.Bits(0, 2);
				tag.Bits(1, 1);
				int[,] sides = {{width, 0}, {0, height}, {-width, 0}, {0, -height}};
				for(int s = 0; s < 4; s++)
				{
					tag.Bits(0x7e, 7);	// edge, straight, 17 bits a delta, not general
					tag.Bits(sides[s, 0] == 0 ? 1 : 0, 1);
					tag.Bits(sides[s, 0] + sides[s, 1], 17);
				}
				tag.Bits(0, 6);
				tag.Flush();
				tags.Tag(2, tag);	// DefineShape

				tag = new Ming();
				tag.Int(i == first ? 0x02 : 0x03, 1);	// a character, replacing the last one after the first frame
				tag.Int(1, 2);
				tag.Int(shapeId, 2);
				tags.Tag(26, tag);	// PlaceObject2
				tags.Tag(1, new Ming());	// ShowFrame
			}
			tags.Tag(0, new Ming());	// End

			Ming header = new Ming();
			header.Rect(width, height);
			header.Int((int)Math.Round(double.Parse(options["-r"]) * 256), 2);
			header.Int(last - first + 1, 2);
			List<byte> swf = new List<byte>(new byte[] {(byte)'F', (byte)'W', (byte)'S', 8});
			Ming length = new Ming();
			length.Int(8 + header.bytes.Count + tags.bytes.Count, 4);
			swf.AddRange(length.bytes);
			swf.AddRange(header.bytes);
			swf.AddRange(tags.bytes);
			File.WriteAllBytes(options["-o"], swf.ToArray());
		}

		private void Int(int value, int size)
		{
			for(int i = 0; i < size; i++) bytes.Add((byte)(value >> (8 * i)));
		}

		/// <summary>
		/// The low count bits of value, highest first, after the bits before them.
		/// </summary>
		private void Bits(int value, int count)
		{
			for(int i = count - 1; i >= 0; i--)
			{
				bitBuffer = (bitBuffer << 1) | ((value >> i) & 1);
				if(++bitCount == 8) Flush();
			}
		}

		private void Flush()
		{
			if(bitCount == 0) return;
			bytes.Add((byte)(bitBuffer << (8 - bitCount)));
			bitBuffer = bitCount = 0;
		}

		private void Rect(int width, int height)
		{
			Bits(31, 5);
			Bits(0, 31);
			Bits(width, 31);
			Bits(0, 31);
			Bits(height, 31);
			Flush();
		}

		/// <summary>
		/// A tag with the long record header, which every tag may have.
		/// </summary>
		private void Tag(int code, Ming body)
		{
			Int((code << 6) | 0x3f, 2);
			Int(body.bytes.Count, 4);
			bytes.AddRange(body.bytes);
		}
	}
}
