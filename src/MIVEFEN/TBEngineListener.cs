/*
 * Each frame, copies this object's forward and up vectors into reused TBVector3 fields and passes
 * them to the decoder as the listener orientation. Awake needs a scene object named VideoDecoder
 * that carries a NativeDecoder.
 */
using UnityEngine;

namespace MIVEFEN
{
public class TBEngineListener : MonoBehaviour 
{
	TBVector3 ForwardVec;
	TBVector3 UpVec;
	MIVEFEN.NativeDecoder decoder_;
	
	void Awake()
	{
		decoder_ = GameObject.Find("VideoDecoder").GetComponent<MIVEFEN.NativeDecoder>();
	}

	// Update is called once per frame
	void Update () 
	{
		ForwardVec.set(transform.forward.x, transform.forward.y, transform.forward.z);
		UpVec.set(transform.up.x, transform.up.y, transform.up.z);

		decoder_.setListenerOrientation(ForwardVec, UpVec);
	}
}
}
