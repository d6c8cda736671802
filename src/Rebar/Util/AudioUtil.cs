using System;
using UnityEngine;

namespace Rebar.Util {
    public class AudioUtil {
        public static void Initialize() {
            Aragog.Instance.OnFocus += UpdateOtherAppPlayingAudio;
            UpdateOtherAppPlayingAudio();
        }

        private static Action<bool> otherAppPlayingAudioChanged;
        public static event Action<bool> OtherAppPlayingAudioChanged {
            add { otherAppPlayingAudioChanged += value; }
            remove { otherAppPlayingAudioChanged -= value; }
        }
        public static bool OtherAppPlayingAudio { get; private set; }

        static void UpdateOtherAppPlayingAudio() {
            bool old = OtherAppPlayingAudio;

#if UNITY_ANDROID && !UNITY_EDITOR
            try {
                OtherAppPlayingAudio = false;

                using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                    using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
                        if ( jo != null ){
                            OtherAppPlayingAudio = jo.Call<bool>("isOtherMusicActive");
                        }
                    }
                }
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
#endif
            if (old != OtherAppPlayingAudio && otherAppPlayingAudioChanged != null) {
                otherAppPlayingAudioChanged(OtherAppPlayingAudio);
            }
        }

        public static void Play2DClip(AudioClip clip) {
            GameObject obj = new GameObject("One Shot Audio");
            AudioSource source = obj.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 0.0f; // 2D sound
            source.Play();
            GameObject.Destroy(source.gameObject, clip.length);
        }
    }
}
