/*
 * Tests three rules: splitting a command line, wrapping and clamping an angle, and loading a
 * decoder. The decoder test loads a generated clip and sound, then an unreadable file and a
 * missing one, and checks the console output the loads print.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the jobs rest on, and the decoder's load through NativeDecoder in this process.
/// </summary>
public class RuleTests
{
	[Fact]
	public void SanitiserSplitsOnSpacesOutsideQuotesAndKeepsTheQuotes()
	{
		// The double space before "-x" yields an empty entry, so the split happens at each single
		// space rather than at runs of spaces.
		Assert.Equal(new[] { "-video", "\"/a b/c.y4m\"", "", "-x" }, Utils.sanitiseCommandLine("-video \"/a b/c.y4m\"  -x"));
	}

	[Fact]
	public void ClampAngleWrapsOnceThenClamps()
	{
		// 400 loses 360 to give 40, and -400 gains 360 to give -40. -100 needs no wrap and is
		// clamped to the -60 floor.
		Assert.Equal(40f, MouseLook.ClampAngle(400f, -360f, 360f));
		Assert.Equal(-40f, MouseLook.ClampAngle(-400f, -360f, 360f));
		Assert.Equal(-60f, MouseLook.ClampAngle(-100f, -60f, 60f));
	}

	[Fact]
	public void DecoderLoadsClipAndSoundAndFailsOnWhatItCannotRead()
	{
		string dir   = Directory.CreateTempSubdirectory().FullName;
		string clip  = Media.WriteY4m(Path.Combine(dir, "clip.y4m"), 15);
		string sound = Media.WriteWav(Path.Combine(dir, "sound.wav"), 2500);
		string bad   = Path.Combine(dir, "bad.y4m");
		File.WriteAllText(bad, "not a video");
		var decoder  = new GameObject("VideoDecoder").AddComponent<MIVEFEN.NativeDecoder>();
		var log      = new StringWriter();
		// Console output stays redirected so later asserts can read what the decoder logs.
		Console.SetOut(log);

		Assert.True(decoder.loadVideo(clip, MIVEFEN.NativeDecoder.DecoderType.kMaster, "", sound, 0));
		Assert.Contains("H 8 W 8", log.ToString());
		Assert.Equal(1.5f, decoder.getDurationSeconds());
		// The 2500 passed to WriteWav comes back as the audio duration in milliseconds.
		Assert.Equal(2500f, decoder.getAudioAssetDurationMs());

		// Reusing the decoder after a successful load, the unreadable file still fails and logs an
		// error.
		Assert.False(decoder.loadVideo(bad, MIVEFEN.NativeDecoder.DecoderType.kMaster, "", sound, 0));
		Assert.Contains("[E] Error opening and initialising native decoder", log.ToString());
		Assert.False(decoder.loadVideo(Path.Combine(dir, "none.y4m"), MIVEFEN.NativeDecoder.DecoderType.kRemote, "", "", 0));
	}
}
