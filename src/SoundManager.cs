/*
 * Plays one-shot clips from Resources/Sounds through one AudioSource and keeps an on/off flag in
 * PlayerPrefs, on by default.
 */
using UnityEngine;

namespace Galranix
{
    /// <summary>
    /// Проигрывает звуки игры (имена из playSound.SoundsType), если звук не выключен
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        private const string PP_SoundsOn = "SoundsOn";
        public static SoundManager instance;
        public AudioSource source;

        public static bool soundsOn
        {
            get { return PlayerPrefs.GetInt(PP_SoundsOn, 1) == 1; }
        }

        private void Awake()
        {
            instance = this;
            if (source == null)
                source = gameObject.AddComponent<AudioSource>();
            // The saved flag is applied when the object wakes, so the mute state carries over
            // between runs.
            source.mute = !soundsOn;
        }

        public static void PlayOnce(string name)
        {
            // Does nothing before Awake has run or while sound is off.
            if (instance == null || !soundsOn)
                return;
            instance.source.PlayOneShot(Resources.Load<AudioClip>("Sounds/" + name));
        }

        public static void MuteSound(bool mute)
        {
            // mute true saves 0, which soundsOn reads as off.
            PlayerPrefs.SetInt(PP_SoundsOn, mute ? 0 : 1);
            if (instance != null)
                instance.source.mute = mute;
        }
    }
}
