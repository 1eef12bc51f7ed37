/*
 * Drives the playback UI. The button toggles between play and pause through StandaloneTransport,
 * and the slider both follows and seeks the transport position. The canvas fades in and out as the
 * pointer enters or leaves the UI area, and MouseLook is disabled while the pointer is over the
 * UI. NativeDecoder calls frameMissed to pause playback.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiEvents : MonoBehaviour 
{
	private const float ALPHA_LIMIT  = 2.5f;
	public StandaloneTransport Transport;
	public Slider ProgressiveSlider;
	public CanvasGroup UiCanvasGroup;

    public Sprite PlaySprite;
    public Sprite PauseSprite;
    public Image PlayImage;

	private MouseLook MouseLook_;


	/// <summary>
	/// The desired playback state; playPause applies it to both the button sprite and the
	/// transport.
	/// </summary>
	private bool play       = false;
	private bool fadeInUi_  = false;
	/// <summary>
	/// uiAlpha runs beyond the visible range, between -2.5 and 5, so the canvas lingers. Fading out
	/// from 5 takes 20 frames before alpha drops below 1, then 5 more frames to reach 0.
	/// </summary>
	private float uiAlpha   = 0.0f;

	void Start () 
	{
		// May be null when no MouseLook exists, and the pointer handlers check for that.
		MouseLook_ = FindObjectOfType<MouseLook>();
		fadeInUi_  = true;
	}

	public void frameMissed()
	{
		// Only pauses, so a missed frame while already paused changes nothing.
		if(play)
		{
			playPauseToggle();
		}
	}

	public void playPauseToggle()
	{
		play = !play;
		playPause();
	}

	public void playPause()
	{
        Debug.Log("playPause called with " + play);
		if(play)
        {
            PlayImage.sprite = PauseSprite;
			Transport.play();
        }
		else
        {
            PlayImage.sprite = PlaySprite;
			 Transport.pause();
        }
	}

	public void onProgressSliderChange()
	{
		Transport.seekNormalised(ProgressiveSlider.value);
	}


	// Update is called once per frame
	void Update () 
	{
	    float position = Transport.getNormalisedPosition();
        
		if(position > 1.0f)
		{
			position = 1.0f;
		}
		else if(position < 0.0f)
		{
			position = 0.0f;
		}

		ProgressiveSlider.value = position;

		// At the end of the media the transport is paused and rewound to 0, so the next play
		// starts over.
		if(position >= 1.0f)
		{
			play = false;
			playPause();
			Transport.seekNormalised(0);
		}


		if(!fadeInUi_)
		{
			uiAlpha     -= 0.2f;
			uiAlpha     = Mathf.Clamp(uiAlpha, -ALPHA_LIMIT, 5.0f);
			UiCanvasGroup.alpha =  Mathf.Clamp01(uiAlpha);
		}
		else 
		{
			uiAlpha     += 0.2f;
			uiAlpha     = Mathf.Clamp(uiAlpha, -ALPHA_LIMIT, 5.0f);
			UiCanvasGroup.alpha =  Mathf.Clamp01(uiAlpha);
		}



	}

	public void mouseEnterUiArea()
	{
		// Ignored while the left button is held, so a mouse-look drag across the UI toggles
		// neither the fade nor MouseLook.
		if(!Input.GetMouseButton(0))
		{
			fadeInUi_ = true;

			if(MouseLook_ != null)
			{
				MouseLook_.enabled = false;
			}
		}
	}

	public void mouseExitUiArea()
	{
		if(!Input.GetMouseButton(0))
		{
			fadeInUi_ = false;

			if(MouseLook_ != null)
			{
				MouseLook_.enabled = true;
			}
		}
	}
}
