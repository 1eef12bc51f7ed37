using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Writes the tiny media the tests play: an 8x8 grey Y4M clip at 10 fps whose frame i has luma 40 i,
/// and a silent 8 kHz 16-bit mono WAV.
/// </summary>
static class Media
{
	public static string WriteY4m(string path, int frames)
	{
		using var file = new BinaryWriter(File.Create(path));
		file.Write(Encoding.ASCII.GetBytes("YUV4MPEG2 W8 H8 F10:1 Ip A1:1 C420jpeg\n"));
		for(int frame = 0; frame < frames; frame++)
		{
			file.Write(Encoding.ASCII.GetBytes("FRAME\n"));
			file.Write(Enumerable.Repeat((byte)(40 * frame), 64).Concat(Enumerable.Repeat((byte)128, 32)).ToArray());
		}
		return path;
	}

	public static string WriteWav(string path, int milliseconds)
	{
		int bytes = 16 * milliseconds;
		using var file = new BinaryWriter(File.Create(path));
		file.Write(Encoding.ASCII.GetBytes("RIFF"));
		file.Write(36 + bytes);
		file.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
		file.Write(16);
		file.Write((short)1);
		file.Write((short)1);
		file.Write(8000);
		file.Write(16000);
		file.Write((short)2);
		file.Write((short)16);
		file.Write(Encoding.ASCII.GetBytes("data"));
		file.Write(bytes);
		file.Write(new byte[bytes]);
		return path;
	}
}
