/*
 * Wraps a native video and audio decoder plugin for Unity. The extern functions take no decoder
 * handle, so decoder state lives in the plugin. This component only records, in videoLoaded_ and
 * audioLoaded_, whether creation succeeded, and most calls are gated on those flags. A caller
 * first opens it with loadVideo or startSlave. After that, render hands a Texture2D to the plugin,
 * triggers decoding into it on the render thread, and reports stalls to UiEvents. Transport and
 * listener calls are forwarded to the plugin, and OnDestroy releases it.
 */
using UnityEngine;

namespace MIVEFEN {
    public class NativeDecoder : MonoBehaviour
    {
        /// <summary>
        /// Video dimensions reported by the plugin after creation; they set the size of texture_.
        /// </summary>
        int              width_;
        int              height_;
        /// <summary>
        /// Set only after a successful Decoder_create. Together these flags decide whether play,
        /// seek and the other forwarding calls reach the plugin, and whether OnDestroy tears it
        /// down.
        /// </summary>
        bool             videoLoaded_;
        bool             audioLoaded_;
        /// <summary>
        /// RGBA32 texture without mipmaps that the plugin writes frames into. It is assigned to
        /// every child renderer's material.
        /// </summary>
        Texture2D        texture_;

        /// <summary>
        /// Notified through frameMissed when render finds the decoder is not decoding.
        /// </summary>
        public UiEvents  Events;

        /// <summary>
        /// The explicit values fix the integers that the native create call receives.
        /// </summary>
        public enum DecoderType
        {
            kMaster = 0,
            kSlave  = 1,
            kRemote = 2
        }

        /// <summary>
        /// Returns the native callback that GL.IssuePluginEvent runs on the render thread.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern System.IntPtr GetRenderEventFunc();
        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern void Decoder_setTexture(System.IntPtr texture);
        /// <summary>
        /// Returns 0 on failure, which loadVideo and startSlave treat as an error. formatHint
        /// carries the stereo format as an int.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern int  Decoder_create(string fileNameWithPath, DecoderType Type, string ffmpegPath, string audioPath, int formatHint);

        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern void Decoder_destroy();

        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern int Decoder_getVideoWidth();
        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern int Decoder_getVideoHeight();

        /// <summary>
        /// Play, pause and seek return 1 on success.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern int   Decoder_play();
        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern int   Decoder_pause();
        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern int   Decoder_seek(float newSeconds);
        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern float Decoder_getDurationSeconds();
        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern float Decoder_getTimeSeconds();
        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern float Decoder_getAudioAssetDurationMs();

        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern void  Decoder_setListenerOrientation(float x, float y, float z, float w);

        /// <summary>
        /// TBVector3 is passed by value, so its field order x, y, z is the layout the plugin
        /// receives.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern void  Decoder_setListenerOrientationVectors(TBVector3  forward, TBVector3 up);

        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern void Decoder_setControlHost(string host);
        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern void Decoder_setControlPort(ushort port);

        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern DecodingState Decoder_getDecodingState();

        [System.Runtime.InteropServices.DllImport("MIVEFEN_NativeDecoder")]
        static extern void Decoder_setFocus(float focusSize, float offFocusDB);

        public bool isVideoLoaded()
        {
            return videoLoaded_;
        }

        public bool isAudioLoaded()
        {
            return audioLoaded_;
        }

        public void render()
        {
            // Nothing runs until a decoder is opened with video; an audio-only load leaves
            // texture_ unset.
            if(videoLoaded_)
            {
                // Uses sharedMaterial, so each child renderer's material changes for every object
                // that shares it.
                Renderer[] renderers = GetComponentsInChildren<Renderer>();
                foreach(var rend in renderers)
                {
                    rend.sharedMaterial.SetTexture("_MainTex", texture_);
                }

                // The native texture pointer is passed on every call, before the render event, so
                // the plugin always writes into the current texture. Event id 1 is the value the
                // plugin callback receives.
                Decoder_setTexture(texture_.GetNativeTexturePtr());
                GL.IssuePluginEvent(GetRenderEventFunc(), 1);

                var state = Decoder_getDecodingState();
                // Any state other than kDecoding counts as a missed frame, which UiEvents turns
                // into a pause while playing.
                if(state != DecodingState.kDecoding)
                {
                    Debug.Log("State: " + Decoder_getDecodingState());
                    Events.frameMissed();
                }
            }
        }

        public bool startSlave()
        {
            // Create and initialise the native decoder.
            if (Decoder_create(string.Empty, NativeDecoder.DecoderType.kSlave, string.Empty, string.Empty, 0) == 0)
            {
                Debug.LogError("[E] Error opening and initialising native decoder");
                return false;
            }

            Debug.Log("Opened the NativeDecoder in client mode");
            // In slave mode the frame size is only known from the plugin after creation succeeds.
            width_  = Decoder_getVideoWidth();
            height_ = Decoder_getVideoHeight();
            
            Debug.Log("Height: " + height_ + " Width: " + width_);
            texture_ = new Texture2D(width_, height_, TextureFormat.RGBA32, false);
            // Apply uploads the empty texture so that GetNativeTexturePtr in render refers to an
            // existing GPU resource.
            texture_.Apply();
            videoLoaded_ = true;
           
            return true;
        }

        public bool loadVideo(string videoNameAndPath, NativeDecoder.DecoderType decoderType, string ffmpegPath, string audioPath, int formatHint)
        {
            bool videoLoadSuccess = false;//true if a video was successfully loaded
            // File.Exists is false for an empty or null path, so an omitted -video or -audio
            // counts as absent.
            bool videoFileExists  = System.IO.File.Exists(videoNameAndPath);
            bool audioFileExists  = System.IO.File.Exists(audioPath);

            if(!videoFileExists)
            {
                Debug.LogError("[E]: Video file not found: " + videoNameAndPath);
            }
            if(!audioFileExists)
            {
                Debug.LogError("[E]: Audio file not found: " + audioPath);
            }

            // Nothing to load, just return false.
            if(!videoFileExists && !audioFileExists)
            {
                // No decoder is created in this case, so both flags stay false and OnDestroy skips
                // Decoder_destroy.
                return false;
            }

            // Create and initialise the native decoder.
            if (Decoder_create(videoNameAndPath, decoderType, ffmpegPath, audioPath, formatHint) == 0)
            {
                Debug.LogError("[E] Error opening and initialising native decoder");
                return false;
            }
            

            // Setup video file (if any) dimenions, texture and mark as loaded.
            if(videoFileExists)
            {
                width_  = Decoder_getVideoWidth();
                height_ = Decoder_getVideoHeight();
            
                texture_ = new Texture2D(width_, height_, TextureFormat.RGBA32, false);
                texture_.Apply();
                
                Debug.Log("H " + height_ + " W " + width_);
                videoLoaded_ = true;
                videoLoadSuccess = true;
            }

            // Mark audio file (if any) as loaded 
            if(audioFileExists)
            {
                audioLoaded_ = true;
            }

            // True only when the video file existed and creation succeeded. With audio alone the
            // decoder is open and audioLoaded_ is set, but the result is still false.
            return videoLoadSuccess;
        }

       /// <summary>
       /// Play, pause and seek return false without calling the plugin when nothing is loaded.
       /// Otherwise they report whether the native call returned 1.
       /// </summary>
       public bool play()
       {
           bool returnValue = false;
           if (videoLoaded_ || audioLoaded_)
           {
              returnValue = Decoder_play() == 1;
           }
           return returnValue;
       }

       public bool pause()
       {
           bool returnValue = false;
           if (videoLoaded_ || audioLoaded_)
           {
              returnValue = Decoder_pause() == 1;
           }
           return returnValue;
       }

        public bool seek(float newSeconds )
        {
            bool returnValue = false;
            if (videoLoaded_ || audioLoaded_)
            {
                returnValue = Decoder_seek(newSeconds) == 1;
            }
            return returnValue;
        }

        /// <summary>
        /// This getter and getTimeSeconds return 0 when nothing is loaded.
        /// </summary>
        public float getDurationSeconds()
        {
            float duration = 0.0f;
            if (videoLoaded_ || audioLoaded_)
            {
                duration = Decoder_getDurationSeconds();
            }
            return duration;
        }

        public float getTimeSeconds()
        {
            float position = 0.0f;
            if (videoLoaded_ || audioLoaded_)
            {
                position = Decoder_getTimeSeconds();
            }
            return position;
        }

        /// <summary>
        /// Unlike its neighbours, this call is not gated on the loaded flags.
        /// </summary>
        public float getAudioAssetDurationMs()
        {
            return Decoder_getAudioAssetDurationMs();
        }

        public void setListenerOrientation(float x, float y, float z, float w)
        {

            if (videoLoaded_ || audioLoaded_)
            {
                Decoder_setListenerOrientation(x, y, z, w);
            }
        }

        public void setListenerOrientation(TBVector3 forward, TBVector3 up)
        {
            if (videoLoaded_ || audioLoaded_)
            {
                Decoder_setListenerOrientationVectors(forward, up);
            }
        }

        /// <summary>
        /// Host, focus and port are forwarded without a loaded check, so they can be set before the
        /// decoder is created.
        /// </summary>
        public void setControlHost(string host)
        {
            Decoder_setControlHost(host);
        }

        public void setFocus(float focusSize, float offFocusDB)
        {
            Decoder_setFocus(focusSize, offFocusDB);
        }

        public void setControlPort(ushort port)
        {
            Decoder_setControlPort(port);
        }

        /// <summary>
        /// Releases the plugin decoder only if one of the loads marked it open.
        /// </summary>
        private void OnDestroy()
        {
            if (videoLoaded_ || audioLoaded_)
            {
                Decoder_destroy();
            }
        }
    }
}
