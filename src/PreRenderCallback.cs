/*
 * Unity calls OnPreRender before each render of this object's camera, so decoder frames are pushed
 * once per camera render.
 */
using UnityEngine;

public class PreRenderCallback : MonoBehaviour
{
    public MIVEFEN.NativeDecoder NativeDecoder;

	void OnPreRender () 
	{
        if(NativeDecoder != null)
            NativeDecoder.render();
	}
}
