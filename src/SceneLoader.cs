/*
 * At Start, moves to a playback scene chosen by the -transport argument, using the same splitting
 * as InitialiseScene. "master" loads MasterPlayback, and any other value loads SlavePlayback.
 */
using UnityEngine;

public class SceneLoader : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		string [] arguments = System.Environment.GetCommandLineArgs();

		string [] SanitisedArgs = Utils.sanitiseCommandLine(string.Join(" ", arguments));
		parseCommandLineArgs(SanitisedArgs);
	}

	void parseCommandLineArgs(string[] Args)
	{
		Debug.Log("Parsing: " + Args.Length	+ " args");

		for(int argsIndex = 0; argsIndex < Args.Length; argsIndex++)
		{
			// Without a -transport flag followed by a value, no scene is loaded and the current
			// scene stays.
			if(Args[argsIndex] == "-transport" && argsIndex + 1 < Args.Length)
			{
				switch(Args[argsIndex + 1])
				{
				case "slave":
					UnityEngine.SceneManagement.SceneManager.LoadScene("SlavePlayback");
					break;
				case "master":
					UnityEngine.SceneManagement.SceneManager.LoadScene("MasterPlayback");
					break;
				default:
					UnityEngine.SceneManagement.SceneManager.LoadScene("SlavePlayback");
					break;
				}
			}
		}
	}
}
