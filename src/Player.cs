/*
 * Registers two playback scene builders by name, opens a loader scene, then drives the frame loop
 * from standard input. A background thread queues input lines, and the loop takes at most one per
 * frame. runFrame splits each line into keys and mouse axes for Input.SetFrame and UI tokens that
 * it replays on the scene's UiEvents inside Engine.Frame. buildPlayback hands one decoder to the
 * initialiser, both cameras and the UI transport, so all of them drive the same decoder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The program's start: builds the scenes in code, hands them to the engine stand-in and runs
/// frames at about 60 a second, each taking one line of standard input as its input.
/// </summary>
public static class Player
{
	public static void Main()
	{
		Engine.AddScene("MasterPlayback", () => buildPlayback(true));
		Engine.AddScene("SlavePlayback",  () => buildPlayback(false));
		Engine.OpenScene(() => new GameObject("SceneLoader", typeof(SceneLoader)));

		// Reading runs on its own thread so a console with nothing to say never stalls the frame
		// loop.
		var lines  = new BlockingCollection<string>();
		var reader = new Thread(() =>
		{
			string line;
			while((line = Console.ReadLine()) != null)
			{
				lines.Add(line);
			}
			// Marks the end of input, which lets the loop tell "no line yet" apart from "no more
			// lines" and stop.
			lines.CompleteAdding();
		});
		// A background thread cannot keep the process alive while it is still blocked in ReadLine
		// after a quit.
		reader.IsBackground = true;
		reader.Start();

		var clock = System.Diagnostics.Stopwatch.StartNew();
		for(long frame = 1; ; frame++)
		{
			string input;
			// TryTake does not wait: with nothing queued the frame runs with empty input, unless
			// input has ended.
			if(!lines.TryTake(out input))
			{
				if(lines.IsCompleted)
				{
					break;
				}
				input = string.Empty;
			}
			string [] tokens = input.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if(tokens.Contains("quit"))
			{
				break;
			}
			runFrame(tokens);
			// Sleeps until the frame's due time: frame 60 is due at 60000/60 = 1000 ms, so at 980
			// ms elapsed it sleeps 20. When the loop is behind, Max clamps to 0 so it catches up
			// without sleeping.
			Thread.Sleep((int)Math.Max(0, frame * 1000 / 60 - clock.ElapsedMilliseconds));
		}
		Engine.Quit();
	}

	/// <summary>
	/// KeyCode names are held for the frame, MouseX=N, MouseY=N and MouseScrollWheel=N set the
	/// axes, and click, slider=V, enter and exit are the UI's events.
	/// </summary>
	static void runFrame(string [] tokens)
	{
		var keys = new List<KeyCode>();
		var axes = new Dictionary<string, float>();
		var ui   = new List<string>();
		foreach(string token in tokens)
		{
			KeyCode key;
			float value;
			string [] pair = token.Split('=');
			// TryParse also accepts numeric strings, so IsDefined drops a value such as 99 that
			// names no key.
			if(Enum.TryParse(token, out key) && Enum.IsDefined(key))
			{
				keys.Add(key);
			}
			else if(pair.Length == 2 && pair[0].StartsWith("Mouse") && float.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				// "MouseX=2" becomes axis "Mouse X" with value 2, since Substring(5) strips
				// "Mouse".
				axes["Mouse " + pair[0].Substring(5)] = value;
			}
			else if(token != "screen")
			{
				// Every other token except the screen flag goes to the UI list, and unknown ones
				// are reported there.
				ui.Add(token);
			}
		}
		Input.SetFrame(keys, axes);
		Engine.Frame(() =>
		{
			// Looked up each frame because a scene load builds a new UI object.
			var events = UnityEngine.Object.FindObjectOfType<UiEvents>();
			foreach(string token in ui)
			{
				if(token == "click")
				{
					events.playPauseToggle();
				}
				else if(token == "enter")
				{
					events.mouseEnterUiArea();
				}
				else if(token == "exit")
				{
					events.mouseExitUiArea();
				}
				else if(token.StartsWith("slider="))
				{
					// The value is set before the handler runs so it reads the new position;
					// invariant culture reads "0.5" the same under any locale.
					events.ProgressiveSlider.value = float.Parse(token.Substring(7), CultureInfo.InvariantCulture);
					events.onProgressSliderChange();
				}
				else
				{
					Console.WriteLine("Unknown input: " + token);
				}
			}
		}, tokens.Contains("screen"));
	}

	/// <summary>
	/// MasterPlayback and SlavePlayback differ only in the listener on the left camera.
	/// </summary>
	static void buildPlayback(bool master)
	{
		var decoder = new GameObject("VideoDecoder").AddComponent<MIVEFEN.NativeDecoder>();

		var init = new GameObject("Initialise").AddComponent<InitialiseScene>();
		init.VideoDecoder    = decoder;
		init.MonoSphere      = prefab("prefab_Mono");
		init.SbsSphere       = prefab("prefab_Sbs");
		init.OverUnderSphere = prefab("prefab_OverUnder");
		init.GridPlane       = prefab("prefab_gridPlane");

		var cameras = new GameObject("Cameras", typeof(ShortCutController));
		var left    = new GameObject("Camera Left", typeof(Camera), typeof(MouseLook), typeof(PreRenderCallback),
			master ? typeof(MIVEFEN.TBEngineListener) : typeof(OscCamera));
		var right   = new GameObject("Camera Right", typeof(Camera), typeof(PreRenderCallback));
		foreach(GameObject camera in new[] { left, right })
		{
			// Setting the parent takes the camera out of the scene roots, so its path becomes
			// "Cameras/Camera Left".
			camera.transform.parent = cameras.transform;
			camera.GetComponent<PreRenderCallback>().NativeDecoder = decoder;
		}
		if(!master)
		{
			left.GetComponent<OscCamera>().decoder = decoder;
		}

		var ui     = new GameObject("UI", typeof(CanvasGroup), typeof(Slider), typeof(Image), typeof(UiEvents), typeof(StandaloneTransport), typeof(StandaloneShortcuts));
		var events = ui.GetComponent<UiEvents>();
		events.Transport         = ui.GetComponent<StandaloneTransport>();
		events.ProgressiveSlider = ui.GetComponent<Slider>();
		events.UiCanvasGroup     = ui.GetComponent<CanvasGroup>();
		events.PlayImage         = ui.GetComponent<Image>();
		events.PlaySprite        = new Sprite { name = "Play" };
		events.PauseSprite       = new Sprite { name = "Pause" };
		// The button starts out showing Play.
		events.PlayImage.sprite  = events.PlaySprite;
		events.Transport.VideoDecoder = decoder;
		events.Transport.InitScene    = init;
		ui.GetComponent<StandaloneShortcuts>().Events = events;
		// Links the decoder back to the UI events.
		decoder.Events = events;
	}

	/// <summary>
	/// A blank placeholder: a renderer with a material of its own, kept out of the scene.
	/// </summary>
	static GameObject prefab(string name)
	{
		// Asset takes the object out of the scene's roots, so it is neither woken nor printed
		// until Instantiate clones it in.
		GameObject asset = Engine.Asset(new GameObject(name, typeof(Renderer)));
		// Each prefab has a material of its own, so a texture set on one sphere's material does
		// not land on another.
		asset.GetComponent<Renderer>().sharedMaterial = new Material { name = name };
		return asset;
	}
}
