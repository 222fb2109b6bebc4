// Stand-in of the YouTube Video Player asset (LightShaft): YoutubePlayer, plain state (no video is fetched or shown).
using UnityEngine;
using UnityEngine.UI;

namespace LightShaft.Scripts
{
    public class YoutubePlayer : MonoBehaviour
    {
        public bool IsUseYTPlayer;

        public string Url { get; private set; }
        public bool IsPlaying { get; private set; }
        public float Volume { get; private set; } = 1f;
        public float Time { get; private set; }

        public void Play(string url)
        {
            Url = url;
            Time = 0;
            IsPlaying = true;
        }

        public void Play() => IsPlaying = Url != null;

        public void Pause() => IsPlaying = false;

        public void Stop()
        {
            IsPlaying = false;
            Time = 0;
        }

        public void ChangeVolumeTo(float volume) => Volume = volume;

        public void SkipToTimeFrame(float time, Slider slider) => Time = time;
    }
}
