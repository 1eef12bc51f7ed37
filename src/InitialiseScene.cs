/*
 * Configures a playback scene from the process command line at Awake. Utils.sanitiseCommandLine
 * splits the arguments, and the parsed values fill the private fields below and then have their
 * quote characters stripped. Awake then picks VR or desktop cameras, opens the NativeDecoder in
 * one of three modes, and instantiates the matching video sphere under the decoder's object. The
 * -host and -port values are forwarded to the decoder during parsing, so they reach it before
 * loadVideo or startSlave runs. If no video loads, the sphere is hidden and a grid is shown, and
 * other components read videoAvailable and audioAvailable afterwards.
 */
using UnityEngine;
using UnityEngine.VR;

public class InitialiseScene : MonoBehaviour
{
	/// <summary>
	/// Awake instantiates only one of the three sphere prefabs, chosen by VideoStereoFormat_, and
	/// instantiates GridPlane only when no video loaded.
	/// </summary>
	public GameObject                MonoSphere;         //prefab_Mono
	public GameObject                SbsSphere;          //prefab_Sbs
	public GameObject                OverUnderSphere;    //prefab_OverUnder
	public GameObject                GridPlane;          //prefab_gridPlane
	/// <summary>
	/// Receives -host and -port during parsing and is opened in Awake. Spawned spheres are parented
	/// to its GameObject so that its render method finds their renderers.
	/// </summary>
	public MIVEFEN.NativeDecoder         VideoDecoder;


	/// <summary>
	/// These are the defaults used when a flag is absent. parseCommandLineArgs overwrites them, and
	/// when a flag is repeated the later one wins.
	/// </summary>
	private MIVEFEN.VideoStereoFormat    VideoStereoFormat_ = MIVEFEN.VideoStereoFormat.Mono;
	private MIVEFEN.TransportMode        TransportMode_     = MIVEFEN.TransportMode.Slave;
	private bool                     IsVideoAvailable_  = false;
	/// <summary>
	/// Only the master branch of Awake sets this, so it stays false in slave and remote modes.
	/// </summary>
	private bool                     IsAudioAvailable_  = false;
	private MIVEFEN.CameraMode           CameraMode_        = MIVEFEN.CameraMode.VR;
	private bool		             focusEnabled_      = false;
	private bool                     mediaClientOnly_   = false;
	private float                    focusSize_;
	private float                    offFocusDB_;
	private string                   VideoNameAndPath_  = string.Empty;
	private string                   AudioNameAndPath_  = string.Empty;

	private string                   ffmpegPath         = string.Empty;

	/// <summary>
	/// Collects every parsed argument, one per line, for the single log entry in Awake.
	/// </summary>
	private string                   DebugDisplayString_ = string.Empty;

	private string [] debugArgs()
	{
		string[] s = { 
			"-vr_enabled true",
			"-transport", "slave",
			"-screen-fullscreen", "0",
			"-media-client-only",
		};

		return s;
	}

	private void Awake()
	{ 
		string [] arguments = System.Environment.GetCommandLineArgs();

		// Joining with spaces and splitting again keeps a quoted value that contains spaces as one
		// element. The quote characters survive, which is why the Replace calls follow parsing.
		string [] SanitisedArgs = Utils.sanitiseCommandLine(string.Join(" ", arguments));
		parseCommandLineArgs(SanitisedArgs);

		VideoNameAndPath_ = VideoNameAndPath_.Replace("\"", string.Empty);
		AudioNameAndPath_ = AudioNameAndPath_.Replace("\"", string.Empty);
		ffmpegPath        = ffmpegPath.Replace("\"", string.Empty);

		Debug.Log("\n\nInput Variables:\n" + DebugDisplayString_ + "\n");

		// Any -vr_enabled value other than "true" selects Desktop, which turns VR rendering off
		// here.
		VRSettings.enabled	     = CameraMode_ == MIVEFEN.CameraMode.VR;
        Debug.Log("VR Enabled? " + VRSettings.enabled + " Camera Mode: " + CameraMode_);
		Debug.Log("Ffmpeg Path Set To: " + ffmpegPath);



		// Use MASTER when requested, SLAVE if the app is run in media client only mode,
		// and REMOTE otherwise.
		if (TransportMode_ == MIVEFEN.TransportMode.Master)
		{
			Debug.Log("**** RUNNING IN MASTER MODE");

			Debug.Log("Focus enabled? " + focusEnabled_);
			// The stereo format is passed to the decoder as its integer enum value, as a format
			// hint.
			IsVideoAvailable_ = VideoDecoder.loadVideo(VideoNameAndPath_, MIVEFEN.NativeDecoder.DecoderType.kMaster, ffmpegPath, AudioNameAndPath_, (int) VideoStereoFormat_);
			IsAudioAvailable_ = VideoDecoder.isAudioLoaded();

			/*set on focus parameters*/
			if (focusEnabled_)
			{
				Debug.Log("Setting focus props. Size: " + focusSize_ + " Off-focus-dB: " + offFocusDB_);
				// Focus settings are applied only in master mode and only after the decoder was
				// created.
				VideoDecoder.setFocus(focusSize_, offFocusDB_);
			}

		}
		else if(mediaClientOnly_)
		{
			Debug.Log("**** RUNNING IN SLAVE");
			// Slave mode passes no file paths, and the texture size comes from the decoder itself.
			IsVideoAvailable_ = VideoDecoder.startSlave();
		}
		else
		{
			Debug.Log("**** RUNNING IN REMOTE");
			// A slave transport without -media-client-only ends up here and loads the local files
			// as a remote decoder.
			IsVideoAvailable_ = VideoDecoder.loadVideo(VideoNameAndPath_, MIVEFEN.NativeDecoder.DecoderType.kRemote, ffmpegPath, AudioNameAndPath_, (int) VideoStereoFormat_);
		}

		Debug.Log("Loaded video " + VideoNameAndPath_ + "? " + IsVideoAvailable_);

		GameObject UsingSphere  = null;

		// The sphere must sit under the decoder's object, because NativeDecoder.render sets
		// _MainTex on every Renderer beneath that object. An enum value not listed here leaves
		// UsingSphere null.
		switch(VideoStereoFormat_)
		{
		case MIVEFEN.VideoStereoFormat.Mono:
			UsingSphere = Instantiate(MonoSphere);
			UsingSphere.transform.parent = VideoDecoder.gameObject.transform;
			break;
		case MIVEFEN.VideoStereoFormat.OverUnder:
			UsingSphere = Instantiate(OverUnderSphere);
			UsingSphere.transform.parent = VideoDecoder.gameObject.transform;
			break;
		case MIVEFEN.VideoStereoFormat.SideBySide:
			UsingSphere = Instantiate(SbsSphere);
			UsingSphere.transform.parent = VideoDecoder.gameObject.transform;
			break;
		}

		// If Desktop, we need to disable the right camera object or we'll end up sampling everything twice
		if(CameraMode_ != MIVEFEN.CameraMode.VR)
		{
			// Find returns null when the path is absent, so a scene without that camera is left
			// unchanged.
			var camRight = GameObject.Find("Cameras/Camera Right");
		    if (camRight != null)
		      camRight.SetActive(false);
		}

		// If the loading of the video failed, we show a simple grid, which allows us to check whether the 
		// application has been launched properly
		if(!IsVideoAvailable_ && UsingSphere != null)
		{
			// Audio may still be loaded in this case, because loadVideo returns false for an
			// audio-only load.
			UsingSphere.SetActive(false);
			Instantiate(GridPlane);
		}
	}

	private void OnGUI()
	{

	}

	// Update is called once per frame
	void Update () 
	{
	}

	public bool videoAvailable
	{
		get
		{
			return IsVideoAvailable_;
		}
	}

	public bool audioAvailable
	{
		get
		{
			return IsAudioAvailable_;
		}
	}

	/// <summary>
	/// Checks every element. A value consumed by a flag is not skipped, so the next pass also
	/// compares it against the flag names. A flag whose value would lie past the end of the array
	/// is ignored.
	/// </summary>
	private void parseCommandLineArgs(string[] Args)
	{
		for(int argsIndex = 0; argsIndex < Args.Length; argsIndex++)
		{
			DebugDisplayString_ += Args[argsIndex];
			DebugDisplayString_ += "\n";

			// -video and -audio store the raw value, quotes included, and Awake strips the quotes
			// later.
			if(Args[argsIndex] == "-video" && argsIndex + 1 < Args.Length)
			{
				VideoNameAndPath_ = Args[argsIndex + 1];
			}
			else if (Args[argsIndex] == "-audio" && argsIndex + 1 < Args.Length)
			{
				AudioNameAndPath_ = Args[argsIndex + 1];
			}
			else if(Args[argsIndex] == "-stereo_mode" && argsIndex + 1 < Args.Length)
			{
				// Any unrecognised stereo mode falls back to Mono.
				switch(Args[argsIndex + 1])
				{
				case "mono":
					VideoStereoFormat_ = MIVEFEN.VideoStereoFormat.Mono;
					break;
				case "side_by_side":
					VideoStereoFormat_ = MIVEFEN.VideoStereoFormat.SideBySide;
					break;
				case "over_under":
					VideoStereoFormat_ = MIVEFEN.VideoStereoFormat.OverUnder;
					break;
				default:
					VideoStereoFormat_ = MIVEFEN.VideoStereoFormat.Mono;
					break;
				}
			}
			else if(Args[argsIndex] == "-vr_enabled" && argsIndex + 1 < Args.Length)
			{
				// Only the exact value "true" keeps VR; "false" or any other value gives Desktop.
				switch(Args[argsIndex + 1])
				{
				case "true":
					CameraMode_ = MIVEFEN.CameraMode.VR;
					break;
				case "false":
					CameraMode_ = MIVEFEN.CameraMode.Desktop;
					break;
				default:
					CameraMode_ = MIVEFEN.CameraMode.Desktop;
					break;
				}
			}

			else if(Args[argsIndex] == "-focus" && argsIndex + 2 < Args.Length)
			{
				// -focus needs two following values, size first and then the off-focus level. For
				// example, -focus 30 -6 gives a size of 30 and an off-focus level of -6.
				focusEnabled_ = true;
				// float.Parse and ushort.Parse below throw on malformed values, which aborts
				// parsing of the remaining arguments. Focus values take a dot decimal whatever the
				// machine's regional setting.
				focusSize_    = float.Parse(Args[argsIndex + 1], System.Globalization.CultureInfo.InvariantCulture);
				offFocusDB_   = float.Parse(Args[argsIndex + 2], System.Globalization.CultureInfo.InvariantCulture);
			}
				
			else if(Args[argsIndex] == "-transport" && argsIndex + 1 < Args.Length)
			{
				// Unrecognised transport values fall back to Slave.
				switch(Args[argsIndex + 1])
				{
					case "slave":
					TransportMode_ = MIVEFEN.TransportMode.Slave;
					break;
					case "master":
					TransportMode_ = MIVEFEN.TransportMode.Master;
					break;
					default:
					TransportMode_ = MIVEFEN.TransportMode.Slave;
					break;
				}
			}
			else if(Args[argsIndex] == "-host" && argsIndex + 1 < Args.Length)
			{
				// Host and port go to the native decoder immediately, before Awake creates it.
				VideoDecoder.setControlHost(Args[argsIndex + 1]);
			}
			else if(Args[argsIndex] == "-port" && argsIndex + 1 < Args.Length)
			{
				VideoDecoder.setControlPort(ushort.Parse(Args[argsIndex + 1]));
			}
			else if(Args[argsIndex] == "-ffmpeg" && argsIndex + 1 < Args.Length)
			{
				ffmpegPath        = Args[argsIndex + 1];
			}
			else if(Args[argsIndex] == "-media-client-only")
			{
				// A switch with no value; it only matters when the transport is not master.
				mediaClientOnly_ = true;
			}
		}
	}

	private void OnApplicationQuit()
	{
	}
}
