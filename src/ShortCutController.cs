/*
 * On R, resets the view: child cameras go back to the identity rotation, and each child MouseLook
 * has its angles zeroed so the next drag starts from the original orientation. VR tracking is also
 * recentred when VR is enabled.
 */
using UnityEngine;
using UnityEngine.VR;

public class ShortCutController : MonoBehaviour
{
	// Update is called once per frame
	void Update () 
	{

		if(Input.GetKeyDown(KeyCode.R))
		{

			Camera [] cams = GetComponentsInChildren<Camera>();


			foreach(Camera c in cams)
			{
				c.transform.localRotation = Quaternion.identity;
			}

			MouseLook [] look = GetComponentsInChildren<MouseLook>();

			foreach(MouseLook l in look)
			{
				l.reset();
			}

			if(VRSettings.enabled)
			{
				InputTracking.Recenter();
			}
		}
	}
}
