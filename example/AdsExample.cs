// The game's part for 003: a scene with the ad manager and a still ad unit, run frame by frame against
// the ad server stand-in until the ad is shown, its impression tracked and a touch has clicked it.
using System;
using PridaDex;
using Stubs;
using UnityEngine;
using UnityEngine.Video;

static class AdsExample
{
    public static void Run()
    {
        using (StubServer server = new StubServer())
        {
            CentralAdManager manager = AdsScene.Build(server);
            CentralAdManager.SetAge(30);
            CentralAdManager.SetGender("female");
            AdsScript unit = AdsScene.Unit("StillAd", AdsScript.AdType.In_App_Still, new Vector3(0, 0, 5));

            AdsScene.RunUntil(() => unit.IsAdLoaded());
            Console.WriteLine("Ad shown: title '" + unit.transform.Find("Title").GetComponent<TextMesh>().text
                + "', action '" + unit.transform.Find("Action").GetComponent<TextMesh>().text
                + "', image " + unit.transform.Find("AdContainer/AdImage").GetComponent<Renderer>().material.mainTexture.width + " px wide");
            AdsScene.RunUntil(() => server.Received("/track/impression").Length > 0);
            Console.WriteLine("Impression tracked: " + (server.Received("/track/impression").Length > 0));

            Input.touches.Add(new Touch { phase = TouchPhase.Began, position = new Vector2(960, 540) });
            EngineHost.Frame(0.05f);
            Input.touches.Clear();
            AdsScene.RunUntil(() => server.Received("/track/click").Length > 0);
            Console.WriteLine("Click tracked: " + (server.Received("/track/click").Length > 0));
            Console.WriteLine("Landing page opened: " + string.Join(", ", Application.openedUrls));
            RunVideo(server);
            RunInterstitial(server);
        }
    }

    /// <summary>An in-app video unit: it plays while viewable, pauses when the camera turns away, and is quieter further off.</summary>
    static void RunVideo(StubServer server)
    {
        AdsScene.Build(server);
        AdsScript unit = AdsScene.Unit("VideoAd", AdsScript.AdType.In_App_Video, new Vector3(0, 0, 5));
        VideoPlayer player = unit.transform.Find("Background").GetComponent<VideoPlayer>();
        AdsScene.RunUntil(() => player.isPlaying);
        Console.WriteLine("Video playing " + player.url + " at volume " + player.GetDirectAudioVolume(0));
        Camera.main.transform.eulerAngles = new Vector3(0, 180, 0);
        AdsScene.RunUntil(() => !player.isPlaying);
        Console.WriteLine("Camera turned away: video playing " + player.isPlaying);
        Camera.main.transform.eulerAngles = new Vector3(0, 0, 0);
        Camera.main.transform.position = new Vector3(0, 0, -40);
        AdsScene.RunUntil(() => player.isPlaying);
        Console.WriteLine("Camera further off: video playing at volume " + player.GetDirectAudioVolume(0));
        Input.touches.Add(new Touch { phase = TouchPhase.Began, position = new Vector2(960, 540) });
        EngineHost.Frame(0.05f);
        Input.touches.Clear();
        AdsScene.RunUntil(() => server.Received("/track/video-click").Length > 0);
        Console.WriteLine("Video click tracked; landing page opened: " + string.Join(", ", Application.openedUrls));
    }

    /// <summary>An interstitial video made by the game: loaded, shown through ObjectsManager, dismissed.</summary>
    static void RunInterstitial(StubServer server)
    {
        AdsScene.Build(server);
        EngineHost.Frame();
        bool loaded = false;
        InterstitialVideo.OnAdLoaded = () => { loaded = true; Console.WriteLine("Interstitial loaded into " + Utils.GetPath()); };
        InterstitialVideo.OnAdDisplayed = () => Console.WriteLine("Interstitial displayed");
        InterstitialVideo.OnAdDismissed = () => Console.WriteLine("Interstitial dismissed");
        InterstitialVideo video = new InterstitialVideo();
        video.loadAd("interstitial-1");
        AdsScene.RunUntil(() => loaded);
        video.displayAd();
        GameObject screen = GameObject.Find("InterstitialScreen");
        Console.WriteLine("Interstitial screen shown, video playing " + screen.GetComponent<VideoPlayer>().isPlaying);
        video.Dismissed();
        Console.WriteLine("Interstitial screen shown after dismiss: " + screen.activeSelf);
        Interstitial360Video video360 = new Interstitial360Video();
        video360.loadAd("interstitial-360");
        Console.WriteLine("360 interstitial (Android plugin only) loaded here: " + video360.isAdLoaded());
    }
}
