using System;
using System.Text;

/// <summary>
/// Reads a RIFF/WAVE file of 8 or 16 bit PCM into interleaved float samples for AudioClip.SetData.
/// </summary>
public class Wav
{
	/// <summary>
	/// Samples per channel.
	/// </summary>
	public int SampleCount { get; private set; }
	public int ChannelCount { get; private set; }
	public int Frequency { get; private set; }
	/// <summary>
	/// Interleaved by channel, -1 to 1; SampleCount * ChannelCount values.
	/// </summary>
	public float[] Data { get; private set; }

	public Wav(byte[] wav)
	{
		if (Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
		{
			throw new FormatException("Not a RIFF/WAVE file.");
		}

		int bitsPerSample = 0;
		// Chunks follow the 12-byte header: a 4-byte id, a little-endian 4-byte size, the body and
		// a pad byte when the size is odd.
		int pos = 12;
		while (pos + 8 <= wav.Length)
		{
			string id = Encoding.ASCII.GetString(wav, pos, 4);
			int size = BitConverter.ToInt32(wav, pos + 4);
			int body = pos + 8;

			if (id == "fmt ")
			{
				if (BitConverter.ToInt16(wav, body) != 1)
				{
					throw new FormatException("Not PCM.");
				}
				ChannelCount = BitConverter.ToInt16(wav, body + 2);
				Frequency = BitConverter.ToInt32(wav, body + 4);
				bitsPerSample = BitConverter.ToInt16(wav, body + 14);
			}
			else if (id == "data")
			{
				// A data chunk cut short by the file end is read as far as it goes.
				size = Math.Min(size, wav.Length - body);
				Data = ReadSamples(wav, body, size, bitsPerSample);
				SampleCount = Data.Length / ChannelCount;
				return;
			}
			pos = body + size + (size & 1);
		}
		throw new FormatException("No data chunk.");
	}

	static float[] ReadSamples(byte[] wav, int offset, int size, int bitsPerSample)
	{
		float[] data;
		switch (bitsPerSample)
		{
		case 8:
			// 8 bit samples are unsigned, centred on 128.
			data = new float[size];
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = (wav[offset + i] - 128) / 128f;
			}
			return data;
		case 16:
			data = new float[size / 2];
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = BitConverter.ToInt16(wav, offset + i * 2) / 32768f;
			}
			return data;
		default:
			throw new FormatException("Unsupported bits per sample: " + bitsPerSample);
		}
	}
}
