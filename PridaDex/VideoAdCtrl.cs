using UnityEngine;
using UnityEngine.Video;

namespace PridaDex
{
    /// <summary>
    /// Plays a VAST video ad through the VideoPlayer on the same object and sends the VAST's
    /// tracking: the impression and start URLs on the first play of each loaded VAST (AdsScript
    /// tracks impressions for still and native ads only), pause when a playing video is paused,
    /// resume on the next play, and complete at the video's end.
    /// </summary>
    public class VideoAdCtrl : VideoAdCtrlBase
    {
        VastParser vast;
        VideoPlayer videoPlayer;
        bool impressionSent;
        bool paused;

        public override void Load(VastParser vast)
        {
            this.vast = vast;
            impressionSent = false;
            paused = false;
            videoPlayer = GetComponent<VideoPlayer>();
            videoPlayer.url = vast.inLineVideo.media[0].videoPath;
            videoPlayer.loopPointReached -= Completed;
            videoPlayer.loopPointReached += Completed;
        }

        public override void Play()
        {
            if (!impressionSent)
            {
                impressionSent = true;
                Utils.MakeRequest(vast.impressionUrl);
                Utils.MakeRequest(vast.inLineVideo.startUrl);
            }
            else if (paused)
            {
                Utils.MakeRequest(vast.inLineVideo.resumeUrl);
            }
            paused = false;
            videoPlayer.Play();
        }

        public override void Pause()
        {
            if (videoPlayer.isPlaying)
            {
                paused = true;
                Utils.MakeRequest(vast.inLineVideo.pauseUrl);
            }
            videoPlayer.Pause();
        }

        void Completed(VideoPlayer source)
        {
            Utils.MakeRequest(vast.inLineVideo.completeUrl);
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
