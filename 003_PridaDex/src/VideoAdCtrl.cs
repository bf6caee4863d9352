using UnityEngine;
using UnityEngine.Video;

namespace PridaDex
{
    /// <summary>
    /// Plays a VAST video ad through the VideoPlayer on the same object. The impression URLs are
    /// called on the first play of each loaded VAST, since AdsScript tracks impressions for still
    /// and native ads only.
    /// </summary>
    public class VideoAdCtrl : VideoAdCtrlBase
    {
        VastParser vast;
        VideoPlayer videoPlayer;
        bool impressionSent;

        public override void Load(VastParser vast)
        {
            this.vast = vast;
            impressionSent = false;
            videoPlayer = GetComponent<VideoPlayer>();
            videoPlayer.url = vast.inLineVideo.media[0].videoPath;
        }

        public override void Play()
        {
            if (!impressionSent)
            {
                impressionSent = true;
                Utils.MakeRequest(vast.impressionUrl);
            }
            videoPlayer.Play();
        }

        public override void Pause()
        {
            videoPlayer.Pause();
        }

        public override void SetVolume(float volume)
        {
            videoPlayer.SetDirectAudioVolume(0, volume);
        }

        public override void Click(bool vrEnabled)
        {
            Utils.MakeRequest(vast.inLineVideo.clickTrackingUrl);
            Utils.OpenUrl(vast.inLineVideo.landingPage, vrEnabled);
        }
    }
}
