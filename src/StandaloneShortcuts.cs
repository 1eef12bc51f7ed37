using UnityEngine;

public class StandaloneShortcuts : MonoBehaviour
{
	public UiEvents Events;
	
	// Update is called once per frame
	void Update () 
	{
		// Space toggles playback through the same path as the UI button, so the icon stays in
		// sync.
		if(Input.GetKeyDown(KeyCode.Space))
		{
			Events.playPauseToggle();
		}
	}
}
