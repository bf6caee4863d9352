using UnityEngine;

namespace PridaDex
{
    /// <summary>
    /// Shows and hides the ad screens of the scene on the ad manager object. Each screen is an
    /// object of the scene set in the inspector and kept hidden until it is shown.
    /// </summary>
    public class ObjectsManager : ObjectsManagerBase
    {
        /// <summary>Holds a VideoAdCtrl and its VideoPlayer.</summary>
        public GameObject interstitialScreen;
        /// <summary>Holds PlayStore and RotateStore.</summary>
        public GameObject playStoreScreen;
        /// <summary>Holds AdWebview.</summary>
        public GameObject webviewScreen;

        public override void DisplayInterstitialVideo(InterstitialVideo video, VastParser vast)
        {
            interstitialScreen.SetActive(true);
            VideoAdCtrlBase videoAdCtrl = interstitialScreen.GetComponent<VideoAdCtrlBase>();
            videoAdCtrl.Load(vast);
            videoAdCtrl.Play();
            video.Displayed();
        }

        public override void HideInterstitialVideo()
        {
            interstitialScreen.GetComponent<VideoAdCtrlBase>().Pause();
            interstitialScreen.SetActive(false);
        }

        public override void DisplayPlayStore(string url)
        {
            playStoreScreen.SetActive(true);
            playStoreScreen.GetComponent<PlayStore>().initPlayStore(url);
        }

        public override void HidePlayStore()
        {
            playStoreScreen.SetActive(false);
        }

        public override void DisplayAppStoreFromWebview(string url)
        {
            HideiOSWebview();
            DisplayPlayStore(url);
        }

        public override void HideiOSWebview()
        {
            webviewScreen.SetActive(false);
        }

        public override void DisplayiOSWebview(string url)
        {
            webviewScreen.SetActive(true);
            webviewScreen.GetComponent<AdWebview>().Init(url);
        }
    }
}
