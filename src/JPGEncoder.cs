/*
 * Turns a texture into JPEG bytes in two phases: the constructor builds every table (quantization,
 * zigzag order, DCT cosines and AC codes) and then starts Encode on a background thread. Encode
 * writes the headers and passes each 8x8 block of each component to EncodeBlock, which uses
 * Category and WriteBits to append Huffman-coded bits. The output stream, the bit buffer and the
 * scratch arrays belong to that one worker, and Encode runs once per instance.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// Baseline JPEG encoder for report screenshots: YCbCr without subsampling, the standard
/// quantization tables scaled by quality (1 to 100, as libjpeg does), one fixed-length Huffman
/// table for the DC sizes and one for the AC run/size symbols. The pixels are read in the
/// constructor and encoded on a worker thread; GetBytes gives the file once isDone is set.
/// </summary>
public class JPGEncoder
{
	static readonly int[] lumaQuant = {
		16, 11, 10, 16, 24, 40, 51, 61,
		12, 12, 14, 19, 26, 58, 60, 55,
		14, 13, 16, 24, 40, 57, 69, 56,
		14, 17, 22, 29, 51, 87, 80, 62,
		18, 22, 37, 56, 68, 109, 103, 77,
		24, 35, 55, 64, 81, 104, 113, 92,
		49, 64, 78, 87, 103, 121, 120, 101,
		72, 92, 95, 98, 112, 100, 103, 99 };
	// The chrominance table is 99 outside its top-left 4x4 corner.
	static readonly int[] chromaQuantCorner = { 17, 18, 24, 47, 18, 21, 26, 66, 24, 26, 56, 99, 47, 66, 99, 99 };

	/// <summary>
	/// Volatile and set last, so a caller that reads true also sees bytes.
	/// </summary>
	public volatile bool isDone;

	readonly BitmapData image;
	readonly int[][] quant = { new int[64], new int[64] };
	/// <summary>
	/// zigZag[i] is the row-major index of the i-th coefficient in zigzag order.
	/// </summary>
	readonly int[] zigZag = new int[64];
	readonly float[] cosine = new float[64];
	/// <summary>
	/// Holds end-of-block, the 16-zero run, then every run from 0 to 15 with every size from 1 to
	/// 10: 2 + 160 = 162.
	/// </summary>
	readonly byte[] acSymbols = new byte[162];
	/// <summary>
	/// Maps an AC symbol to its 8-bit code, which is its index in acSymbols.
	/// </summary>
	readonly int[] acCode = new int[256];
	readonly float[] rows = new float[64];
	readonly int[] coefficients = new int[64];
	MemoryStream output;
	int bitBuffer;
	int bitCount;
	byte[] bytes;

	public JPGEncoder(Texture2D texture, float quality)
	{
		image = new BitmapData(texture);

		quality = Mathf.Clamp(quality, 1f, 100f);
		// Quality 50 gives scale 100 (the tables as given), 75 gives 50 and 10 gives 500; 100
		// gives 0, so every entry clamps to 1.
		float scale = quality < 50f ? 5000f / quality : 200f - quality * 2f;
		for (int i = 0; i < 64; i++) {
			int chroma = i % 8 < 4 && i / 8 < 4 ? chromaQuantCorner[i / 8 * 4 + i % 8] : 99;
			quant[0][i] = Mathf.Clamp((int)((lumaQuant[i] * scale + 50f) / 100f), 1, 255);
			quant[1][i] = Mathf.Clamp((int)((chroma * scale + 50f) / 100f), 1, 255);
			int u = i / 8;
			int x = i % 8;
			cosine[i] = (u == 0 ? (float)Math.Sqrt(0.125) : 0.5f) * (float)Math.Cos((2 * x + 1) * u * Math.PI / 16);
		}
		// Walks the 15 anti-diagonals where row + column = s, flipping direction each time: s = 2
		// gives 16, 9, 2.
		for (int i = 0, s = 0; s < 15; s++) {
			for (int k = Math.Max(0, s - 7); k <= Math.Min(7, s); k++) {
				int row = s % 2 == 0 ? s - k : k;
				zigZag[i++] = row * 8 + s - row;
			}
		}
		int count = 0;
		acSymbols[count++] = 0x00;
		acSymbols[count++] = 0xF0;
		for (int run = 0; run < 16; run++) {
			for (int size = 1; size <= 10; size++) {
				acSymbols[count++] = (byte)(run << 4 | size);
			}
		}
		for (int i = 0; i < acSymbols.Length; i++) {
			acCode[acSymbols[i]] = i;
		}

		var thread = new Thread(Encode);
		thread.IsBackground = true;
		thread.Start();
	}

	public byte[] GetBytes()
	{
		return isDone ? bytes : null;
	}

	void Encode()
	{
		output = new MemoryStream();
		output.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 0x4A, 0x46, 0x49, 0x46, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 }, 0, 20);

		WriteWord(0xFFDB);
		// 132 bytes: the length itself plus two tables, each one id byte and 64 entries.
		WriteWord(2 + 2 * 65);
		for (int t = 0; t < 2; t++) {
			output.WriteByte((byte)t);
			for (int i = 0; i < 64; i++) {
				output.WriteByte((byte)quant[t][zigZag[i]]);
			}
		}

		WriteWord(0xFFC0);
		WriteWord(17);
		output.WriteByte(8);
		WriteWord(image.height);
		WriteWord(image.width);
		output.WriteByte(3);
		for (int c = 1; c <= 3; c++) {
			output.WriteByte((byte)c);
			output.WriteByte(0x11);
			output.WriteByte((byte)(c == 1 ? 0 : 1));
		}

		// Every DC size is a 4-bit code and every AC symbol an 8-bit code: the code is its index.
		WriteWord(0xFFC4);
		// 210 bytes: the length, then each table's class byte and 16 counts, then the 12 DC and
		// 162 AC symbols.
		WriteWord(2 + 17 + 12 + 17 + acSymbols.Length);
		output.WriteByte(0x00);
		for (int i = 1; i <= 16; i++) {
			output.WriteByte((byte)(i == 4 ? 12 : 0));
		}
		for (int i = 0; i < 12; i++) {
			output.WriteByte((byte)i);
		}
		output.WriteByte(0x10);
		for (int i = 1; i <= 16; i++) {
			output.WriteByte((byte)(i == 8 ? acSymbols.Length : 0));
		}
		output.Write(acSymbols, 0, acSymbols.Length);

		WriteWord(0xFFDA);
		WriteWord(12);
		output.WriteByte(3);
		for (int c = 1; c <= 3; c++) {
			output.WriteByte((byte)c);
			output.WriteByte(0x00);
		}
		output.WriteByte(0);
		output.WriteByte(63);
		output.WriteByte(0);

		var blocks = new float[3 * 64];
		var dc = new int[3];
		for (int by = 0; by < image.height; by += 8) {
			for (int bx = 0; bx < image.width; bx += 8) {
				for (int i = 0; i < 64; i++) {
					// BitmapData's y = 0 is the bottom row and JPEG starts at the top; it clamps past the edges.
					Color color = image.getPixelColor(bx + i % 8, image.height - 1 - by - i / 8);
					float r = color.r * 255f;
					float g = color.g * 255f;
					float b = color.b * 255f;
					blocks[i] = 0.299f * r + 0.587f * g + 0.114f * b - 128f;
					blocks[64 + i] = -0.168736f * r - 0.331264f * g + 0.5f * b;
					blocks[128 + i] = 0.5f * r - 0.418688f * g - 0.081312f * b;
				}
				for (int c = 0; c < 3; c++) {
					EncodeBlock(blocks, c * 64, quant[c == 0 ? 0 : 1], ref dc[c]);
				}
			}
		}
		// Pads the last byte with 1 bits: with 3 bits pending, five 1s are added.
		if (bitCount > 0) {
			WriteBits((1 << (8 - bitCount)) - 1, 8 - bitCount);
		}
		WriteWord(0xFFD9);

		bytes = output.ToArray();
		isDone = true;
	}

	void EncodeBlock(float[] block, int offset, int[] table, ref int dc)
	{
		for (int y = 0; y < 8; y++) {
			for (int u = 0; u < 8; u++) {
				float sum = 0f;
				for (int x = 0; x < 8; x++) {
					sum += cosine[u * 8 + x] * block[offset + y * 8 + x];
				}
				rows[y * 8 + u] = sum;
			}
		}
		for (int i = 0; i < 64; i++) {
			int v = zigZag[i] / 8;
			int u = zigZag[i] % 8;
			float sum = 0f;
			for (int y = 0; y < 8; y++) {
				sum += cosine[v * 8 + y] * rows[y * 8 + u];
			}
			// Divided by the matching table entry and clamped to ±1023, so every AC value fits the
			// 10 sizes in the AC table.
			coefficients[i] = Mathf.Clamp((int)Math.Round(sum / table[zigZag[i]]), -1023, 1023);
		}

		// DC is sent as the change from the previous block of the same component: 50 after 47
		// sends 3.
		int diff = coefficients[0] - dc;
		dc = coefficients[0];
		int category = Category(diff);
		WriteBits(category, 4);
		// A negative value is sent as value - 1 in category bits: -3 gives -4, whose low two bits
		// are 00.
		WriteBits(diff < 0 ? diff - 1 : diff, category);

		int run = 0;
		for (int i = 1; i < 64; i++) {
			int value = coefficients[i];
			if (value == 0) {
				run++;
				continue;
			}
			// A run of more than 15 zeros needs 16-zero symbols first: a run of 20 sends one 0xF0
			// and continues with run 4.
			for (; run > 15; run -= 16) {
				WriteBits(acCode[0xF0], 8);
			}
			category = Category(value);
			WriteBits(acCode[run << 4 | category], 8);
			WriteBits(value < 0 ? value - 1 : value, category);
			run = 0;
		}
		// Skipped when coefficient 63 is nonzero, since no zeros are left to end.
		if (run > 0) {
			WriteBits(acCode[0x00], 8);
		}
	}

	static int Category(int value)
	{
		int category = 0;
		for (value = Math.Abs(value); value > 0; value >>= 1) {
			category++;
		}
		return category;
	}

	void WriteBits(int value, int count)
	{
		bitBuffer = bitBuffer << count | value & ((1 << count) - 1);
		for (bitCount += count; bitCount >= 8; bitCount -= 8) {
			int b = bitBuffer >> (bitCount - 8) & 0xFF;
			output.WriteByte((byte)b);
			// A 0xFF byte in the data is followed by 0 so it isn't taken for a marker.
			if (b == 0xFF) {
				output.WriteByte(0);
			}
		}
		// Keeps at most 7 bits, so adding up to 11 more stays well inside an int.
		bitBuffer &= (1 << bitCount) - 1;
	}

	void WriteWord(int value)
	{
		output.WriteByte((byte)(value >> 8));
		output.WriteByte((byte)value);
	}
}
