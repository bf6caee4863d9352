using UnityEngine;
using UnityEngine.Video;

namespace PridaDex
{
    /// <summary>
    /// Shows and hides the ad screens. Each screen field is a template (a prefab, as the inspector
    /// holds it): every Display* call shows a fresh copy and the matching Hide* destroys it, since
    /// PlayStore, RotateStore and AdWebview set a screen up only once. While the interstitial
    /// plays, a touch clicks it; at the end of its video it is finished and dismissed.
    /// </summary>
    public class ObjectsManager : ObjectsManagerBase
    {
        /// <summary>Holds a VideoAdCtrl and its VideoPlayer.</summary>
        public GameObject interstitialScreen;
        /// <summary>Holds PlayStore and RotateStore.</summary>
        public GameObject playStoreScreen;
        /// <summary>Holds AdWebview.</summary>
        public GameObject webviewScreen;
        /// <summary>The copies shown now, or null.</summary>
        public GameObject interstitialShown { get; private set; }
        public GameObject playStoreShown { get; private set; }
        public GameObject webviewShown { get; private set; }
        /// <summary>The interstitial shown and not clicked yet.</summary>
        InterstitialVideo interstitial;

        static GameObject Show(GameObject template, GameObject shown)
        {
            Hide(shown);
            GameObject copy = Instantiate(template);
            copy.SetActive(true);
            return copy;
        }

        static GameObject Hide(GameObject shown)
        {
            if (shown != null)
            {
                Destroy(shown);
            }
            return null;
        }

        void Update()
        {
            if (interstitial != null && Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Began)
            {
                interstitialShown.GetComponent<VideoAdCtrlBase>().Click(GetComponent<CentralAdManager>().vrEnabled);
                interstitial.Click();
                interstitial = null;
            }
        }

        public override void DisplayInterstitialVideo(InterstitialVideo video, VastParser vast)
        {
            interstitialShown = Show(interstitialScreen, interstitialShown);
            VideoAdCtrlBase videoAdCtrl = interstitialShown.GetComponent<VideoAdCtrlBase>();
            videoAdCtrl.Load(vast);
            VideoPlayer videoPlayer = interstitialShown.GetComponent<VideoPlayer>();
            videoPlayer.url = video.videoFile;
            videoPlayer.loopPointReached += source =>
            {
                video.Finished();
                video.Dismissed();
            };
            interstitial = video;
            videoAdCtrl.Play();
            video.Displayed();
        }

        public override void HideInterstitialVideo()
        {
            interstitial = null;
            interstitialShown = Hide(interstitialShown);
        }

        public override void DisplayPlayStore(string url)
        {
            playStoreShown = Show(playStoreScreen, playStoreShown);
            playStoreShown.GetComponent<PlayStore>().initPlayStore(url);
        }

        public override void HidePlayStore()
        {
            playStoreShown = Hide(playStoreShown);
        }

        public override void DisplayAppStoreFromWebview(string url)
        {
            HideiOSWebview();
            DisplayPlayStore(url);
        }

        public override void HideiOSWebview()
        {
            webviewShown = Hide(webviewShown);
        }

        public override void DisplayiOSWebview(string url)
        {
            webviewShown = Show(webviewScreen, webviewShown);
            webviewShown.GetComponent<AdWebview>().Init(url);
        }
    }
}
