/*
 * Plays a sound through SoundManager.PlayOnce, passing the selected enum member's name as the key.
 * Play is called directly or runs on every enable when playonAwake is set.
 */
using UnityEngine;

namespace Galranix
{
    public class playSound : MonoBehaviour
    {
        public SoundsType clip = SoundsType.usualBTN;
        public bool playonAwake;

        /// <summary>
        /// Member names are sent as strings, so renaming a member changes the key.
        /// </summary>
        public enum SoundsType
        {
            whiteBTN,
            bottomBTN,
            slider,
            ava,
            blueBTN,
            letter,
            tabs,
            usualBTN,
            screenAppers,

            mmenu_op_cls,
            caps,
            adopt_in_out,

            Win,
            Defeat,

            message,
            mgame_chipflight_snd,
            tadam_separate,

            mgame_flight_tadam_snd,

            challUpdate,

            grp_indct,
        }

        void OnEnable()
        {
            // OnEnable runs on every enable, not just the first.
            if (playonAwake)
            {
                Play();
            }
        }

        public void Play()
        {
            SoundManager.PlayOnce(clip.ToString());
        }
    }
}
