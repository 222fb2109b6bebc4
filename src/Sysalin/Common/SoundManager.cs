/*
 * Keeps one lazily created sound manager that mutes or restores two AudioSources, one for
 * background music and one for UI effects, from on/off flags stored in PlayerPrefs. Awake records
 * each source's inspector volume so that switching a channel back on restores that level. Start
 * then applies the stored flags, and both flags count as on when nothing has been saved yet.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.Common
{
    /// <summary>
    /// handles in game soundfx and background music play
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        private static SoundManager instance;
        public static SoundManager Instance
        {
            get
            {
                // On first access with no instance, the "SoundManager" prefab is loaded from
                // Resources and instantiated; the setter lets an existing object register itself
                // instead.
                if (instance == null)
                {
                    instance = Instantiate(Resources.Load<SoundManager>("SoundManager"));
                }
                return instance;
            }
            set
            {
                instance = value;
            }
        }

        [SerializeField] private AudioSource bgAudioSource;
        [SerializeField] private AudioSource uiAudioSource;

        [Header("Sounds")]
        public AudioClip buttonClick;

        private void Awake() {
            // Captured once here so that ChangeBgMusicStatus and ChangeSoundFXStatus can restore
            // the original level after a mute.
            defaultBgMusicVolume = bgAudioSource.volume;
            defaultUIMusicVolume = uiAudioSource.volume;
        }

        private void Start() {
            if(!IsBgMusicAllowed()) {
                bgAudioSource.volume = 0;
            }
            if(!IsSoundFXAllowed()) {
                uiAudioSource.volume = 0;
            }
        }

        private float defaultBgMusicVolume;
        public void ChangeBgMusicStatus(bool x) {
            PlayerPrefs.SetInt("IS_BGMUSIC_ON", x ? 1 : 0);
            bgAudioSource.volume = x ? defaultBgMusicVolume: 0;
        }

        public bool IsBgMusicAllowed() {
            return PlayerPrefs.GetInt("IS_BGMUSIC_ON", 1) == 1;
        }

        private float defaultUIMusicVolume;
        public void ChangeSoundFXStatus(bool x) {
            PlayerPrefs.SetInt("IS_SOUNDFX_ON", x ? 1 : 0);
            uiAudioSource.volume = x ? defaultUIMusicVolume : 0;
        }

        public bool IsSoundFXAllowed() {
            return PlayerPrefs.GetInt("IS_SOUNDFX_ON", 1) == 1;
        }

        /// <summary>
        /// Muting only sets the source volume to 0, so clips still play while effects are off but
        /// cannot be heard.
        /// </summary>
        public void PlayEffect(AudioClip clip) {
            uiAudioSource.PlayOneShot(clip);
        }
    }
}
