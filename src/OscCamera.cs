/*
 * Each frame, and once more on destroy, sends this object's world rotation quaternion to the
 * decoder as the listener orientation.
 */
using UnityEngine;

public class OscCamera : MonoBehaviour
{
	public MIVEFEN.NativeDecoder decoder;

	void Update ()
	{
		decoder.setListenerOrientation(transform.rotation.x, transform.rotation.y, transform.rotation.z, transform.rotation.w);
	}

	void OnDestroy()
	{
		decoder.setListenerOrientation(transform.rotation.x, transform.rotation.y, transform.rotation.z, transform.rotation.w);
	}
}
