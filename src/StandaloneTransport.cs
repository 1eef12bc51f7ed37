/*
 * Converts between the slider's 0 to 1 position and seconds for NativeDecoder. It uses the video
 * duration when InitScene reports video, and otherwise the audio asset length in milliseconds.
 */
using UnityEngine;

public class StandaloneTransport : MonoBehaviour 
{
	public MIVEFEN.NativeDecoder VideoDecoder;
	public InitialiseScene InitScene;


	public void play()
	{
		VideoDecoder.play();
	}

	public void pause()
	{
		VideoDecoder.pause();
	}
	
	public void seekNormalised(float normalisedPosition)
	{
		float seconds = 0.0f;
		if(InitScene.videoAvailable)
		{
			seconds = normalisedPosition * VideoDecoder.getDurationSeconds();
			VideoDecoder.seek(seconds);
		}
		else
		{
			float lengthMs = VideoDecoder.getAudioAssetDurationMs();
			// For example, 0.25 of a 120000 ms asset seeks to 30 s.
			seconds = (normalisedPosition * lengthMs) / 1000.0f;
			VideoDecoder.seek(seconds);
		}
	}

	public float getNormalisedPosition()
	{
		if(InitScene.videoAvailable)
		{
			// The 1 s floor avoids dividing by zero when the duration is 0, so the result can
			// exceed 1 for media shorter than a second. UiEvents clamps it.
			float duration = Mathf.Max(1.0f, VideoDecoder.getDurationSeconds());
			float position = VideoDecoder.getTimeSeconds() / duration;

			return position;
		}
		else
		{
			float length = VideoDecoder.getAudioAssetDurationMs() / 1000.0f;
			length = Mathf.Max(1.0f, length);
			return VideoDecoder.getTimeSeconds() / length;
		}


	}

	void Update() 
	{
	}
}
