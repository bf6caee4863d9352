/*
 * Exercises the video ad code against a stub HTTP server and a rebuilt ad scene. The tests cover
 * in-app video units that play only while viewable, with volume set by distance, and interstitial
 * videos that report their lifecycle through static callbacks. They also check that a VAST wrapper
 * chain is merged, and that a VAST offering only non-mp4 media gives no ad. Tracking pings are
 * always checked as increases over counts read just before each action, never as absolute totals.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PridaDex;
using Stubs;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

public class VideoAdsTests
{
    /// <summary>
    /// This is the same server instance as AdsTests uses, so requests recorded by other tests stay
    /// in its counts.
    /// </summary>
    static readonly StubServer server = AdsTests.server;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with no canned answers and a
    /// freshly built scene.
    /// </summary>
    public VideoAdsTests()
    {
        server.Answers.Clear();
        AdsScene.Build(server);
    }

    static int Count(string path) { return server.Received(path).Length; }

    /// <summary>
    /// Blocks on the server's default inline VAST so a test can edit its text before serving or
    /// parsing it.
    /// </summary>
    static string InLineVast() { return new System.Net.Http.HttpClient().GetStringAsync(server.BaseUrl + "vast/inline").Result; }

    [Fact]
    public void AVideoUnitPlaysWhileViewablePausesWhenNotAndAClickOpensTheLandingPage()
    {
        AdsScript unit = AdsScene.Unit("Video", AdsScript.AdType.In_App_Video, new Vector3(0, 0, 5));
        VideoPlayer player = unit.transform.Find("Background").GetComponent<VideoPlayer>();
        int impressions = Count("/track/video-impression"), clicks = Count("/track/video-click");
        int starts = Count("/track/video-start"), pauses = Count("/track/video-pause"), resumes = Count("/track/video-resume");
        Assert.True(AdsScene.RunUntil(() => player.isPlaying));
        Assert.Equal(server.BaseUrl + "video/skies.mp4", player.url);
        float near = player.GetDirectAudioVolume(0);
        Vector3 size = unit.transform.Find("Background").lossyScale;
        // The measured volume must match this expression, built from the background's x/z
        // diagonal, to three decimal places.
        Assert.Equal(1 - 0.5 * System.Math.Log(15) / System.Math.Log(70 * System.Math.Sqrt(size.x * size.x + size.z * size.z)), near, 3);

        // Turning the camera away makes the unit non-viewable, so playback must stop.
        Camera.main.transform.eulerAngles = new Vector3(0, 180, 0);
        Assert.True(AdsScene.RunUntil(() => !player.isPlaying));
        Camera.main.transform.eulerAngles = new Vector3(0, 0, 0);
        // Facing it again from 40 units back makes it viewable but farther away, so playback
        // resumes at a lower volume.
        Camera.main.transform.position = new Vector3(0, 0, -40);
        Assert.True(AdsScene.RunUntil(() => player.isPlaying));
        Assert.True(player.GetDirectAudioVolume(0) < near);
        Assert.True(AdsScene.RunUntil(() => Count("/track/video-impression") > impressions));
        // Losing and regaining view must not send a second impression.
        Assert.Equal(impressions + 1, Count("/track/video-impression"));
        Assert.True(AdsScene.RunUntil(() => Count("/track/video-resume") > resumes));
        // A single pause and resume must report exactly one start, one pause and one resume.
        Assert.Equal(new[] { starts + 1, pauses + 1, resumes + 1 }, new[] { Count("/track/video-start"), Count("/track/video-pause"), Count("/track/video-resume") });

        // A touch held for one 0.05 s frame at the screen centre hits the unit and counts as a
        // click.
        Input.touches.Add(new Touch { phase = TouchPhase.Began, position = new Vector2(960, 540) });
        EngineHost.Frame(0.05f);
        Input.touches.Clear();
        // The click must ping both the video's own click tracker and the wrapper's tracker before
        // the landing page opens.
        Assert.True(AdsScene.RunUntil(() => Count("/track/video-click") > clicks && Count("/track/wrapper-click") > 0));
        Assert.Equal(new[] { server.BaseUrl + "landing" }, Application.openedUrls);
    }

    [Fact]
    public void AnInterstitialLoadsOnTheMainThreadPlaysItsDownloadTakesAClickAndIsDismissedAtItsEnd()
    {
        var calls = new List<string>();
        int mainThread = Thread.CurrentThread.ManagedThreadId;
        // Each callback records whether it ran on the test thread, which is the one pumping
        // frames.
        InterstitialVideo.OnAdLoaded = () => calls.Add("loaded on main " + (Thread.CurrentThread.ManagedThreadId == mainThread));
        InterstitialVideo.OnAdDisplayed = () => calls.Add("displayed");
        InterstitialVideo.OnAdClicked = () => calls.Add("clicked");
        InterstitialVideo.OnAdCompleted = () => calls.Add("completed");
        InterstitialVideo.OnAdDismissed = () => calls.Add("dismissed");
        InterstitialVideo.OnAdError = message => calls.Add("error on main " + (Thread.CurrentThread.ManagedThreadId == mainThread));
        ObjectsManager screens = GameObject.Find("GarvavanAdManager").GetComponent<ObjectsManager>();
        EngineHost.Frame();
        int clicks = Count("/track/video-click"), completes = Count("/track/video-complete");
        string folder = Utils.GetPath();

        InterstitialVideo video = new InterstitialVideo();
        // Loading finishes asynchronously, so RunUntil pumps frames until the first callback
        // arrives.
        video.loadAd("interstitial-1");
        Assert.True(AdsScene.RunUntil(() => calls.Count > 0));
        Assert.True(video.isAdLoaded());
        video.displayAd();
        GameObject screen = screens.interstitialShown;
        VideoPlayer player = screen.GetComponent<VideoPlayer>();
        Assert.True(screen.activeSelf && player.isPlaying);
        // The creative is downloaded into the Utils.GetPath folder, and the stub serves
        // placeholder text as the video body.
        Assert.StartsWith(folder, player.url);
        Assert.Equal("blank video placeholder", File.ReadAllText(player.url));
        // Two taps must still yield only one click ping and one opened landing page.
        for (int i = 0; i < 2; i++)
        {
            Input.touches.Add(new Touch { phase = TouchPhase.Began, position = new Vector2(960, 540) });
            EngineHost.Frame(0.05f);
            Input.touches.Clear();
        }
        Assert.True(AdsScene.RunUntil(() => calls.Contains("dismissed") && Count("/track/video-complete") > completes));
        // Dismissal at the end of the video destroys the shown screen and clears the manager's
        // reference to it.
        Assert.True(screen == null && screens.interstitialShown == null);
        Assert.Equal(new[] { clicks + 1, completes + 1 }, new[] { Count("/track/video-click"), Count("/track/video-complete") });
        Assert.Equal(new[] { server.BaseUrl + "landing" }, Application.openedUrls);
        // After dismissal, calling display again must show nothing.
        video.displayAd();
        Assert.Null(screens.interstitialShown);
        Assert.Equal(new[] { "loaded on main True", "displayed", "clicked", "completed", "dismissed" }, calls);

        // The media URL now points to a path the stub answers with 404, so the download fails and
        // the sixth callback must be an error.
        string vast = InLineVast().Replace("video/skies.mp4", "gone.mp4");
        server.Answers["/getad/v1/"] = (200, vast);
        server.Answers["/gone.mp4"] = (404, "");
        video.loadAd("interstitial-2");
        Assert.True(AdsScene.RunUntil(() => calls.Count > 5));
        Assert.Equal("error on main True", calls[5]);
        Assert.False(video.isAdLoaded());
        // An empty VAST and an HTTP 500 must each produce exactly one error callback on the main
        // thread.
        server.Answers["/getad/v1/"] = (200, "<VAST></VAST>");
        video.loadAd("interstitial-3");
        Assert.True(AdsScene.RunUntil(() => calls.Count > 6));
        server.Answers["/getad/v1/"] = (500, "");
        video.loadAd("interstitial-4");
        Assert.True(AdsScene.RunUntil(() => calls.Count > 7));
        Assert.Equal(new[] { "error on main True", "error on main True" }, calls.Skip(6));

        Interstitial360Video video360 = new Interstitial360Video();
        video360.loadAd("interstitial-360");
        // Right after loadAd returns, the 360 interstitial reports that it is not yet loaded.
        Assert.False(video360.isAdLoaded());
    }

    /// <summary>
    /// Builds a wrapper that points to next. It has its own impression, click tracking and landing
    /// page, plus an mp4 that the parser must ignore.
    /// </summary>
    static string Wrapper(string next, string impression)
    {
        return "<VAST><Ad><Wrapper><VASTAdTagURI>" + next + "</VASTAdTagURI><Impression>" + impression + "</Impression><Creatives><Creative><Linear>"
            + "<VideoClicks><ClickThrough>wrapper-landing</ClickThrough><ClickTracking>wrapper-click</ClickTracking></VideoClicks>"
            + "<MediaFiles><MediaFile type=\"video/mp4\">wrapper.mp4</MediaFile></MediaFiles></Linear></Creative></Creatives></Wrapper></Ad></VAST>";
    }

    [Fact]
    public void VastParserTakesTrackingFromEveryLevelAndMediaOnlyFromTheInLine()
    {
        // The chain runs first wrapper, then second wrapper, then the inline ad. That gives three
        // impressions: one from each wrapper and one from the inline ad.
        server.Answers["/vast/second"] = (200, Wrapper(server.BaseUrl + "vast/inline", "second-impression"));
        VastParser vast = new VastParser();
        vast.parseVast(Wrapper(server.BaseUrl + "vast/second", "first-impression"));
        Assert.Equal(new[] { "first-impression", "second-impression" }, vast.impressionUrl.Take(2));
        Assert.Equal(3, vast.impressionUrl.Count);
        Assert.Equal(new[] { "wrapper-click", "wrapper-click" }, vast.inLineVideo.clickTrackingUrl.Take(2));
        Assert.Equal(server.BaseUrl + "landing", vast.inLineVideo.landingPage);
        Assert.Equal(server.BaseUrl + "video/skies.mp4", Assert.Single(vast.inLineVideo.media).videoPath);
        Assert.Equal("00:00:15", vast.inLineVideo.duration);

        // This wrapper points to itself, and the parser must stop after a fixed depth, gathering 7
        // impressions. No inline ad is reached, so there is no media.
        server.Answers["/vast/loop"] = (200, Wrapper(server.BaseUrl + "vast/loop", "loop"));
        VastParser loop = new VastParser();
        loop.parseVast(Wrapper(server.BaseUrl + "vast/loop", "loop"));
        Assert.Equal(7, loop.impressionUrl.Count);
        Assert.Empty(loop.inLineVideo.media);
    }

    [Fact]
    public void AVastWithOnlyNonMp4MediaIsNoAd()
    {
        // With every media file retyped as webm, nothing qualifies as playable.
        string webm = InLineVast().Replace("video/mp4", "video/webm");
        VastParser vast = new VastParser();
        vast.parseVast(webm);
        Assert.Empty(vast.inLineVideo.media);

        server.Answers["/getad/v1/"] = (200, webm);
        AdsScript unit = AdsScene.Unit("NoVideo", AdsScript.AdType.In_App_Video, new Vector3(0, 0, 5));
        Assert.True(AdsScene.RunUntil(() => server.Received("/getad/").Any(r => r.Body.Contains("unit-NoVideo"))));
        // The ad request for this unit has already been sent, so after a further second of real
        // time it must still not be loaded.
        float asked = Time.realtimeSinceStartup;
        AdsScene.RunUntil(() => Time.realtimeSinceStartup > asked + 1);
        Assert.False(unit.IsAdLoaded());
    }
}
