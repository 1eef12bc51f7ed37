using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// One test a job of shared/JOBS.md: each starts the built player the way the README does, with the
/// job's arguments and typed input, on media written here, and reads what it prints. Jobs that need
/// the same arguments share one run.
/// </summary>
public class JobTests
{
	// The folder name holds a space, so every run passes its paths quoted.
	static readonly string Dir   = Directory.CreateTempSubdirectory("mivefen media ").FullName;
	static readonly string Clip  = Media.WriteY4m(Path.Combine(Dir, "clip.y4m"), 6);
	static readonly string Sound = Media.WriteWav(Path.Combine(Dir, "sound.wav"), 1500);

	static string Quoted(string path)
	{
		return "\"" + path + "\"";
	}

	static string Frames(int count)
	{
		return new string('\n', count);
	}

	static readonly Lazy<string> Master = new Lazy<string>(() => Run(
		"screen\nclick\n" + Frames(5) + "screen\nSpace\nscreen\nclick\n" + Frames(50) + "screen\nslider=0.5\n",
		"-transport", "master", "-video", Quoted(Clip), "-audio", Quoted(Sound), "-stereo_mode", "side_by_side",
		"-focus", "2.5", "-6", "-host", "localhost", "-port", "9000"));
	static readonly Lazy<string> AudioOnly = new Lazy<string>(() => Run(
		"slider=0.5\nclick\n" + Frames(10) + "screen\n" + Frames(50) + "screen\n",
		"-transport", "master", "-video", Quoted(Path.Combine(Dir, "missing.y4m")), "-audio", Quoted(Sound)));
	static readonly Lazy<string> Remote = new Lazy<string>(() => Run(
		"screen\nMouse0 MouseX=2\n", "-transport", "remote", "-video", Quoted(Clip), "-vr_enabled", "false"));
	static readonly Lazy<string> Look = new Lazy<string>(() => Run(
		"Mouse0 MouseX=2 MouseY=-10\nscreen\nR\nMouse0 MouseX=1\nscreen\nW D LeftShift\n" + string.Concat(Enumerable.Repeat("MouseScrollWheel=1\n", 56))
		+ "screen\nMouseScrollWheel=-1\nscreen\nexit\n" + Frames(30) + "screen\nMouse0 MouseX=1\nscreen\nenter\nMouse0 MouseX=1\nscreen\nMouse0 exit\nMouse0 MouseX=1\nscreen\n",
		"-transport", "master"));

	/// <summary>
	/// Starts the player with the arguments, types the input a line a frame, and returns what it
	/// printed once the end of input has made it quit.
	/// </summary>
	static string Run(string input, params string[] args)
	{
		return RunUnder(null, input, args);
	}

	/// <summary>
	/// Run, under the locale when one is given (LC_ALL), else under the test's own.
	/// </summary>
	static string RunUnder(string locale, string input, params string[] args)
	{
		var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
		args.ToList().ForEach(start.ArgumentList.Add);
		start.Environment["MIVEFEN_CLIENT_VIDEO"] = Clip;
		if(locale != null)
		{
			start.Environment["LC_ALL"] = locale;
		}
		using Process player = Process.Start(start);
		// The first frame only asks for the playback scene, so the input starts a frame later.
		player.StandardInput.Write("\n" + input);
		player.StandardInput.Close();
		string output = player.StandardOutput.ReadToEnd();
		Assert.True(player.WaitForExit(30000));
		Assert.Equal(0, player.ExitCode);
		return output;
	}

	/// <summary>
	/// What each `screen` input printed, one string a frame, up to the next.
	/// </summary>
	static List<string> Screens(string output)
	{
		return output.Split("screen: frame ").Skip(1).ToList();
	}

	/// <summary>
	/// Asserts that the lines stand in the output in this order.
	/// </summary>
	static void InOrder(string output, params string[] lines)
	{
		int at = 0;
		foreach(string line in lines)
		{
			at = output.IndexOf(line, at, StringComparison.Ordinal);
			Assert.True(at >= 0, "missing in order: " + line + "\n" + output);
		}
	}

	[Fact]
	public void Job01_TransportPicksTheScene()
	{
		Assert.Contains("listener forward", Master.Value);       // MasterPlayback has TBEngineListener
		Assert.Contains("listener orientation", Remote.Value);   // SlavePlayback has OscCamera
		Assert.DoesNotContain("Input Variables", Run("", "-video", Quoted(Clip)));
	}

	[Fact]
	public void Job02_MasterPlaybackShowsTheStereoSphere()
	{
		InOrder(Master.Value, "RUNNING IN MASTER MODE", "decoder: create master video 8x8 6 frames 10.00 fps audio 1500 ms format 1", "Loaded video " + Clip + "? True");
		Assert.Contains("screen: VideoDecoder/prefab_Sbs(Clone): renderer texture 8x8", Screens(Master.Value)[0]);
	}

	[Fact]
	public void Job03_AudioPlaysWithoutVideoAndTheGridShows()
	{
		InOrder(AudioOnly.Value, "Video file not found", "decoder: create master video 0x0 0 frames 0.00 fps audio 1500 ms", "decoder: play at");
		string screen = Screens(AudioOnly.Value)[0];
		Assert.Contains("screen: prefab_gridPlane(Clone): renderer no texture", screen);
		Assert.DoesNotContain("prefab_Mono", screen);
	}

	[Fact]
	public void Job04_RemotePlayback()
	{
		InOrder(Remote.Value, "RUNNING IN REMOTE", "decoder: create remote video 8x8 6 frames", "Loaded video " + Clip + "? True");
	}

	[Fact]
	public void Job05_MediaClientOnlySizesTheTexture()
	{
		string output = Run("screen\n", "-transport", "slave", "-media-client-only");
		InOrder(output, "RUNNING IN SLAVE", "decoder: create client video 8x8 6 frames", "Height: 8 Width: 8");
		Assert.Contains("renderer texture 8x8", Screens(output)[0]);
	}

	[Fact]
	public void Job06_FocusReachesTheDecoderAfterLoading()
	{
		InOrder(Master.Value, "decoder: create master", "decoder: focus size 2.5 off-focus -6 dB");
		string malformed = Run("", "-transport", "master", "-focus", "wide", "-6", "-video", Quoted(Clip));
		Assert.Contains("FormatException", malformed);
		Assert.DoesNotContain("decoder: create", malformed);
		// A comma-decimal locale still reads the dot decimal.
		Assert.Contains("decoder: focus size 2.5 off-focus -6 dB", RunUnder("de_DE.UTF-8", "", "-transport", "master", "-focus", "2.5", "-6", "-video", Quoted(Clip)));
	}

	[Fact]
	public void Job07_ControlHostAndPortReachTheDecoder()
	{
		Assert.Contains("decoder: control host localhost\n", Master.Value);
		Assert.Contains("decoder: control port 9000\n", Master.Value);
	}

	[Fact]
	public void Job08_VrUsesBothEyesAndDesktopOnlyTheLeft()
	{
		Assert.Contains("VR Enabled? True", Master.Value);
		Assert.Contains("Cameras/Camera Right", Screens(Master.Value)[0]);
		Assert.Contains("VR Enabled? False", Remote.Value);
		Assert.Contains("Cameras/Camera Left", Screens(Remote.Value)[0]);
		Assert.DoesNotContain("Cameras/Camera Right", Screens(Remote.Value)[0]);
	}

	[Fact]
	public void Job09_QuotedPathWithSpacesLoads()
	{
		Assert.Contains("\n-video\n" + Quoted(Clip) + "\n", Master.Value);
		Assert.Contains("Loaded video " + Clip + "? True", Master.Value);
	}

	[Fact]
	public void Job10_TheFrameForThePlaybackTimeIsDrawnAndAMissedFramePauses()
	{
		List<string> screens = Screens(Master.Value);
		Assert.Contains("prefab_Sbs(Clone): renderer texture 8x8 centre RGBA 0 0 0 255", screens[0]);
		Assert.Contains("prefab_Sbs(Clone): renderer texture 8x8 centre RGBA 200 200 200 255", screens[3]);
		InOrder(Master.Value, "State: kNoFrame", "playPause called with False", "decoder: pause at 0.60 s");
	}

	[Fact]
	public void Job11_PlayAndPauseFromButtonAndSpace()
	{
		InOrder(Master.Value, "playPause called with True", "decoder: play at 0.00 s", "image sprite Pause", "playPause called with False", "decoder: pause at", "image sprite Play");
		Assert.Contains("image sprite Pause", Screens(Master.Value)[1]);
		Assert.Contains("image sprite Play", Screens(Master.Value)[2]);
	}

	[Fact]
	public void Job12_SliderSeeksAndFollowsAndTheEndRewinds()
	{
		string output = AudioOnly.Value;
		Assert.Contains("decoder: seek to 0.30 s", Master.Value);   // half the video's length
		InOrder(output, "decoder: seek to 0.75 s", "decoder: play at 0.75 s", "decoder: pause at 1.50 s", "decoder: seek to 0.00 s");
		float value = float.Parse(Regex.Match(Screens(output)[0], @"slider value (\S+)").Groups[1].Value);
		Assert.InRange(value, 0.55f, 0.75f);
		Assert.Contains("slider value 0.00", Screens(output)[1]);
		Assert.Contains("image sprite Play", Screens(output)[1]);
	}

	[Fact]
	public void Job13_UiFadesAndMouseLookIsOffOverTheUi()
	{
		List<string> screens = Screens(Look.Value);
		Assert.Contains("canvas alpha 1.00", screens[3]);
		Assert.Contains("canvas alpha 0.00", screens[4]);
		Assert.Contains("forward (-0.48, 0.03, 0.88)", screens[5]);    // outside the UI the drag turns
		Assert.Contains("forward (-0.48, 0.03, 0.88)", screens[6]);    // inside it does not
		Assert.Contains("forward (-0.48, 0.03, 0.88)", screens[7]);    // leaving with the button held keeps it off
	}

	[Fact]
	public void Job14_DragKeysAndWheelTurnAndZoom()
	{
		List<string> screens = Screens(Look.Value);
		Assert.Contains("Camera Left: camera fov 60 forward (-0.25, 0.87, 0.43)", screens[0]);   // pitch held to 60
		Assert.Contains("Camera Left: camera fov 5 forward (-0.23, 0.03, 0.97)", screens[2]);    // W D with Shift, wheel to 5
		Assert.Contains("Camera Left: camera fov 6 ", screens[3]);
	}

	[Fact]
	public void Job15_ResetReturnsTheViewAndRecentresVr()
	{
		InOrder(Look.Value, "InputTracking: recentred", "Camera Left: camera fov 60 forward (-0.26, 0.00, 0.97)");
	}

	[Fact]
	public void Job16_ListenerFollowsTheCamera()
	{
		Assert.Contains("decoder: listener forward 0.000 0.000 1.000 up 0.000 1.000 0.000", Master.Value);
		InOrder(Remote.Value, "decoder: listener orientation 0.000 0.000 0.000 1.000", "decoder: listener orientation 0.000 -0.259 0.000 0.966");
	}
}
