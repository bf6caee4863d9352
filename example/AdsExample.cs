// The game's part for 003: a scene with the ad manager and a still ad unit, run frame by frame against
// the ad server stand-in until the ad is shown, its impression tracked and a touch has clicked it.
using System;
using PridaDex;
using Stubs;
using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// Each of the four parts prints its findings with Console.WriteLine and keeps going even when a
/// wait times out, so a missing step shows up only as a false value or an empty list in the output.
/// </summary>
static class AdsExample
{
    public static void Run()
    {
        // The server is disposed only after RunStore returns, so all four parts send to the same
        // server and the requests it has received build up across them.
        using (StubServer server = new StubServer())
        {
            CentralAdManager manager = AdsScene.Build(server);
            CentralAdManager.SetAge(30);
            CentralAdManager.SetGender("female");
            // The unit stands at (0, 0, 5), 15 units in front of the camera that Build puts at (0,
            // 0, -10), and Unit turns it -90 degrees about x.
            AdsScript unit = AdsScene.Unit("StillAd", AdsScript.AdType.In_App_Still, new Vector3(0, 0, 5));

            // RunUntil stops after 600 frames of 0.05 s, which is 30 s of game time. Its result is
            // ignored here, so a timeout shows only in the lines printed next.
            AdsScene.RunUntil(() => unit.IsAdLoaded());
            // The paths Title, Action and AdContainer/AdImage are the children that AdsScene.Unit
            // created under the unit.
            Console.WriteLine("Ad shown: title '" + unit.transform.Find("Title").GetComponent<TextMesh>().text
                + "', action '" + unit.transform.Find("Action").GetComponent<TextMesh>().text
                + "', image " + unit.transform.Find("AdContainer/AdImage").GetComponent<Renderer>().material.mainTexture.width + " px wide");
            AdsScene.RunUntil(() => server.Received("/track/impression").Length > 0);
            Console.WriteLine("Impression tracked: " + (server.Received("/track/impression").Length > 0));

            // A single touch in the Began phase is added for exactly one 0.05 s frame and then
            // cleared. Code such as ObjectsManager.Update, which tests for touchCount == 1 and
            // TouchPhase.Began, therefore sees it on one frame only.
            Input.touches.Add(new Touch { phase = TouchPhase.Began, position = new Vector2(960, 540) });
            EngineHost.Frame(0.05f);
            Input.touches.Clear();
            AdsScene.RunUntil(() => server.Received("/track/click").Length > 0);
            Console.WriteLine("Click tracked: " + (server.Received("/track/click").Length > 0));
            // Build cleared Application.openedUrls, so this list holds only the URLs opened since
            // this scene was built.
            Console.WriteLine("Landing page opened: " + string.Join(", ", Application.openedUrls));
            RunVideo(server);
            RunInterstitial(server);
            RunStore(server);
        }
    }

    /// <summary>An in-app video unit: it plays while viewable, pauses when the camera turns away, and is quieter further off.</summary>
    static void RunVideo(StubServer server)
    {
        AdsScene.Build(server);
        AdsScript unit = AdsScene.Unit("VideoAd", AdsScript.AdType.In_App_Video, new Vector3(0, 0, 5));
        // Unit adds a VideoPlayer and a VideoAdCtrl to Background only for In_App_Video, so this
        // lookup finds a player.
        VideoPlayer player = unit.transform.Find("Background").GetComponent<VideoPlayer>();
        // By VideoAdCtrl.Play's rule, the first play of a loaded VAST also requests its impression
        // and start URLs.
        AdsScene.RunUntil(() => player.isPlaying);
        Console.WriteLine("Video playing " + player.url + " at volume " + player.GetDirectAudioVolume(0));
        // A yaw of 180 makes the camera at (0, 0, -10) look along -z, away from the unit at z 5.
        Camera.main.transform.eulerAngles = new Vector3(0, 180, 0);
        AdsScene.RunUntil(() => !player.isPlaying);
        Console.WriteLine("Camera turned away: video playing " + player.isPlaying);
        Camera.main.transform.eulerAngles = new Vector3(0, 0, 0);
        // The camera faces +z again, but from z -40 the unit is 45 units away instead of 15, so
        // this volume can be compared with the one printed first.
        Camera.main.transform.position = new Vector3(0, 0, -40);
        AdsScene.RunUntil(() => player.isPlaying);
        Console.WriteLine("Camera further off: video playing at volume " + player.GetDirectAudioVolume(0));
        Input.touches.Add(new Touch { phase = TouchPhase.Began, position = new Vector2(960, 540) });
        EngineHost.Frame(0.05f);
        Input.touches.Clear();
        // The video unit's click is counted under /track/video-click, a path apart from the still
        // ad's /track/click.
        AdsScene.RunUntil(() => server.Received("/track/video-click").Length > 0);
        Console.WriteLine("Video click tracked; landing page opened: " + string.Join(", ", Application.openedUrls));
    }

    /// <summary>
    /// An interstitial video made by the game: loaded, shown through ObjectsManager playing its downloaded file,
    /// touched (click tracked, landing page opened), then played to its end, which dismisses it.
    /// </summary>
    static void RunInterstitial(StubServer server)
    {
        ObjectsManager screens = AdsScene.Build(server).GetComponent<ObjectsManager>();
        EngineHost.Frame();
        bool loaded = false;
        InterstitialVideo video = new InterstitialVideo();
        // The callbacks are static on InterstitialVideo, so they apply to every instance. The
        // OnAdLoaded lambda sets the captured loaded flag, and RunUntil polls that flag.
        InterstitialVideo.OnAdLoaded = () => { loaded = true; Console.WriteLine("Interstitial loaded into " + video.videoFile); };
        InterstitialVideo.OnAdDisplayed = () => Console.WriteLine("Interstitial displayed");
        InterstitialVideo.OnAdClicked = () => Console.WriteLine("Interstitial clicked");
        InterstitialVideo.OnAdCompleted = () => Console.WriteLine("Interstitial completed");
        InterstitialVideo.OnAdDismissed = () => Console.WriteLine("Interstitial dismissed");
        video.loadAd("interstitial-1");
        AdsScene.RunUntil(() => loaded);
        // RunVideo has already sent a video click to this same server, so the count taken here is
        // the baseline that the wait below must exceed.
        int clicks = server.Received("/track/video-click").Length;
        video.displayAd();
        Console.WriteLine("Interstitial screen shown, playing " + screens.interstitialShown.GetComponent<VideoPlayer>().url);
        // While the interstitial field is set, ObjectsManager.Update treats this touch as a click.
        // It calls VideoAdCtrl.Click, which requests the click-tracking URL and opens the landing
        // page, then calls InterstitialVideo.Click and clears the field so that later touches do
        // nothing.
        Input.touches.Add(new Touch { phase = TouchPhase.Began, position = new Vector2(960, 540) });
        EngineHost.Frame(0.05f);
        Input.touches.Clear();
        AdsScene.RunUntil(() => server.Received("/track/video-click").Length > clicks);
        Console.WriteLine("Interstitial click tracked; landing page opened: " + string.Join(", ", Application.openedUrls));
        // At the end of the 15 s clip set in Build, loopPointReached runs two handlers:
        // VideoAdCtrl.Completed requests the complete URL, and DisplayInterstitialVideo's handler
        // calls Finished and Dismissed. The wait needs both the request and a cleared
        // interstitialShown.
        AdsScene.RunUntil(() => screens.interstitialShown == null && server.Received("/track/video-complete").Length > 0);
        Console.WriteLine("Interstitial played to its end: complete tracked, screen gone " + (screens.interstitialShown == null));
        Interstitial360Video video360 = new Interstitial360Video();
        video360.loadAd("interstitial-360");
        Console.WriteLine("360 interstitial (Android plugin only) loaded here: " + video360.isAdLoaded());
    }

    /// <summary>
    /// On Android in VR: a gaze click on an ad whose landing page redirects to a market:// link opens the
    /// store screen; its buttons turn the planes and install; then the web view zooms and closes.
    /// </summary>
    static void RunStore(StubServer server)
    {
        // The platform stays Android only for the store part and is set back to LinuxPlayer before
        // the web view is opened.
        Application.platform = RuntimePlatform.Android;
        CentralAdManager manager = AdsScene.Build(server);
        manager.vrEnabled = true;
        // This overrides the answer for the path that Build put in Utils.AD_FETCH_URL. Each ad
        // fetch now gets status 200 and a body whose image and lp both point at this server.
        server.Answers["/getad/v1/"] = (200, "{\"image\": \"" + server.BaseUrl + "img/600x500.png\", \"lp\": \"" + server.BaseUrl + "market\"}");
        Transform eye = Camera.main.transform;
        eye.position = new Vector3(0, 0, -40);
        AdsScene.Unit("StoreAd", AdsScript.AdType.In_App_Still, new Vector3(0, 0, -30));
        ObjectsManager screens = manager.GetComponent<ObjectsManager>();
        // No touch is given here; the frames run with the eye looking along +z, where the unit
        // lies 10 units ahead.
        AdsScene.RunUntil(() => screens.playStoreShown != null);
        GameObject store = screens.playStoreShown;
        // The five store planes stand on a 12-unit circle around the origin, so the eye moves to
        // the centre before it gazes at them.
        eye.position = Vector3.zero;
        Transform plane5 = store.transform.Find("Plane5");
        // Store gives Plane5 a single child, StarTrooper. The wait needs five children, with the
        // fifth carrying a texture.
        AdsScene.RunUntil(() => plane5.childCount == 5 && plane5.GetChild(4).GetComponent<Renderer>().material.mainTexture != null);
        Console.WriteLine("Store shown: " + store.transform.Find("Plane1/AppName").GetComponent<TextMesh>().text.Replace("\n", "") + "\n"
            + store.transform.Find("Plane1/DetailsText").GetComponent<TextMesh>().text + (plane5.childCount - 2) + " screenshots");
        // Gaze re-aims the eye on each 0.05 s frame for up to 2.5 s. It stops early once
        // GameObject.Find, which finds only active objects, no longer returns Option1.
        AdsScene.Gaze(eye, () => GameObject.Find("Option1"), 2.5f);
        // Store set Plane1 to a yaw of 72 * 0 + 90 = 90, so subtracting 90 prints how far Option1
        // has turned it.
        Console.WriteLine("After Option1 the first plane stands at " + (store.transform.Find("Plane1").eulerAngles.y - 90) + " degrees");
        AdsScene.Gaze(eye, () => GameObject.Find("InstallButton"), 2.2f);
        Console.WriteLine("Install: notification shown " + store.transform.Find("Plane1/InterestNotification/Notification1").GetComponent<Renderer>().enabled);
        // In ObjectsManager, only HidePlayStore sets playStoreShown back to null.
        AdsScene.RunUntil(() => screens.playStoreShown == null);
        Console.WriteLine("Store closed 5 s after install: " + (screens.playStoreShown == null));
        Application.platform = RuntimePlatform.LinuxPlayer;

        screens.DisplayiOSWebview(server.BaseUrl + "landing/page");
        GameObject webview = screens.webviewShown;
        // GarvavanCamera sits at local z -9 in the Webview template. The zoom shows as a change
        // from that value.
        Transform webEye = webview.transform.Find("GarvavanCamera");
        GameObject zoomIn = webview.transform.Find("WebviewButtons/ZoomIn").gameObject, close = webview.transform.Find("WebviewButtons/Close").gameObject;
        AdsScene.Gaze(webEye, () => zoomIn, 1.5f);
        Console.WriteLine("Web view zoomed in: camera at z " + webEye.localPosition.z);
        AdsScene.Gaze(webEye, () => close, 3f);
        // webview == null uses Unity's overloaded equality, which is true once the copy has been
        // destroyed. Both checks therefore observe HideiOSWebview's Destroy.
        Console.WriteLine("Web view closed: " + (screens.webviewShown == null && webview == null));
    }
}
