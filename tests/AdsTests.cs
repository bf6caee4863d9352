/*
 * Runs ad units in scenes built by AdsScene against a StubServer and checks what the server
 * receives: ad requests parsed as JSON, impression and click tracking paths, and the landing pages
 * opened through Application. The server is static and shared by every test, so its log of
 * received requests keeps growing, and tests that read it either filter by unit id or compare
 * counts taken before and after. xUnit makes a new instance for each test, and the constructor
 * clears the canned answers and builds a new manager. Frames advance through AdsScene.RunUntil or
 * EngineHost.Frame. Static settings that a test changes are restored in finally blocks.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using PridaDex;
using SimpleJSON;
using Stubs;
using UnityEngine;
using Xunit;

public class AdsTests
{
    internal static readonly StubServer server = new StubServer { Print = false };
    CentralAdManager manager;

    public AdsTests()
    {
        // Without this, canned replies set by an earlier test would answer this test's requests.
        server.Answers.Clear();
        manager = AdsScene.Build(server);
    }

    static JSONNode[] AdRequests(string unitId)
    {
        // Keeps the /getad/ bodies whose adRequest.adUnitId matches the given id; a unit created
        // as Unit("A1plain") is looked up as "unit-A1plain".
        return server.Received("/getad/").Select(r => JSON.Parse(r.Body)).Where(j => (string)j["adRequest"]["adUnitId"] == unitId).ToArray();
    }

    static int Count(string path) { return server.Received(path).Length; }

    /// <summary>
    /// The path is resolved under the unit, inactive objects included; if the path is missing, the
    /// call on the null Transform throws instead of failing an assertion.
    /// </summary>
    static Renderer RendererOf(AdsScript unit, string path) { return unit.transform.Find(path).GetComponent<Renderer>(); }

    [Fact]
    public void TheRequestCarriesUserFieldsWhenSetAndDeviceFieldsOnDevice()
    {
        // Age 0 and an empty gender mean the first request is expected to carry no user object.
        CentralAdManager.SetAge(0);
        CentralAdManager.SetGender("");
        AdsScript plain = AdsScene.Unit("A1plain", AdsScript.AdType.In_App_Still, new Vector3(0, 0, 5));
        Assert.True(AdsScene.RunUntil(() => AdRequests("unit-A1plain").Length == 1));
        JSONNode request = AdRequests("unit-A1plain")[0];
        // A key missing from a SimpleJSON node reads as a node equal to null, so this checks that
        // no user section was sent.
        Assert.True(request["user"] == null);
        Assert.Equal("0", (string)request["test"]);
        // A still unit is expected to send ad type "NS", an aspect ratio of 1.2 at one decimal,
        // and the app identifier as the bundle id.
        Assert.Equal(new[] { "NS", "1.2", Application.identifier },
            new[] { (string)request["adRequest"]["adType"], request["adRequest"]["aspectRatio"].AsFloat.ToString("0.0"), (string)request["adRequest"]["bundleId"] });

        manager = AdsScene.Build(server);
        Application.platform = RuntimePlatform.Android;
        try
        {
            CentralAdManager.SetAge(30);
            CentralAdManager.SetIncome(500);
            CentralAdManager.SetIncomeCurrency("EUR");
            CentralAdManager.SetInterests("flying");
            AdsScene.Unit("A1user", AdsScript.AdType.Native, new Vector3(0, 0, 5));
            Assert.True(AdsScene.RunUntil(() => AdRequests("unit-A1user").Length == 1));
        }
        finally
        {
            // These settings are static, so they are restored even when an assertion above fails;
            // otherwise they would carry into other tests.
            Application.platform = RuntimePlatform.LinuxPlayer;
            CentralAdManager.SetAge(0);
            CentralAdManager.SetIncome(0);
            CentralAdManager.SetIncomeCurrency("");
            CentralAdManager.SetInterests("");
        }
        request = AdRequests("unit-A1user")[0];
        JSONNode user = request["user"]["data"];
        // Each user field is expected as text under user.data, and the native unit is expected to
        // send type "CN".
        Assert.Equal(new[] { "30", "500", "EUR", "flying" }, new[] { (string)user["age"], (string)user["income"], (string)user["incomeCurrency"], (string)user["interests"] });
        Assert.Equal("CN", (string)request["adRequest"]["adType"]);
        Assert.Equal("0", (string)request["device"]["w"]);
    }

    [Fact]
    public void InACommaDecimalLanguageTheRequestCarriesASouthernLocationAndTheRatioWithADot()
    {
        // The current default is kept so the finally block can put it back.
        CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture;
        // German writes -33.5 as "-33,5"; this default applies to every thread that has not set a
        // culture of its own.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
        Input.location.isEnabledByUser = true;
        Input.location.lastData = new LocationInfo { latitude = -33.5f, longitude = 151.25f, horizontalAccuracy = 12.5f };
        try
        {
            manager = AdsScene.Build(server);
            AdsScene.Unit("South", AdsScript.AdType.In_App_Still, new Vector3(0, 0, 5));
            // The raw body text is matched, so the wait does not depend on the body parsing as
            // JSON.
            Assert.True(AdsScene.RunUntil(() => server.Received("/getad/").Any(r => r.Body.Contains("unit-South"))));
        }
        finally
        {
            CultureInfo.DefaultThreadCurrentCulture = culture;
            Input.location.isEnabledByUser = false;
        }
        JSONNode request = AdRequests("unit-South")[0];
        JSONNode location = request["device"]["location"];
        Assert.Equal(new[] { -33.5f, 151.25f, 12.5f }, new[] { location["latitude"].AsFloat, location["longitude"].AsFloat, location["accuracy"].AsFloat });
        // The ratio is read back and formatted in the invariant culture, so "1.2" checks the sent
        // value rather than this thread's formatting.
        Assert.Equal("1.2", request["adRequest"]["aspectRatio"].AsFloat.ToString("0.0", CultureInfo.InvariantCulture));
    }

    [Fact]
    public void StillAndNativeUnitsShowTheirImageIconAndTexts()
    {
        AdsScript still = AdsScene.Unit("A2still", AdsScript.AdType.In_App_Still, new Vector3(-2, 0, 5));
        AdsScript native = AdsScene.Unit("A2native", AdsScript.AdType.Native, new Vector3(2, 0, 5));
        native.dimensionRatio = AdsScript.DimensionRatio.R256x135;
        // The wait also covers the icon's texture, because the checks below read its width.
        Assert.True(AdsScene.RunUntil(() => still.IsAdLoaded() && native.IsAdLoaded() && RendererOf(native, "AdContainer/AdIcon").material.mainTexture != null));

        Assert.Equal(600, RendererOf(still, "AdContainer/AdImage").material.mainTexture.width);
        Assert.Equal("Fly the Blue \n", still.transform.Find("Title").GetComponent<TextMesh>().text);
        Assert.Equal("Install ", still.transform.Find("Action").GetComponent<TextMesh>().text);
        Assert.False(still.transform.Find("Description").gameObject.activeSelf);
        Assert.Equal(64, RendererOf(native, "AdContainer/AdIcon").material.mainTexture.width);
        Assert.Equal("A flight game \nwith open \n", native.transform.Find("Description").GetComponent<TextMesh>().text);
        // With the 256x135 ratio the image is expected at 0.934 by 0.365 by 0.492, matched to the
        // exact float, and the request carries width over depth: 0.934 / 0.492 ≈ 1.898.
        Assert.Equal(new Vector3(0.934f, 0.365f, 0.492f), native.transform.Find("AdContainer/AdImage").localScale);
        Assert.Equal((0.934f / 0.492f).ToString("0.000"), AdRequests("unit-A2native")[0]["adRequest"]["aspectRatio"].AsFloat.ToString("0.000"));
    }

    [Fact]
    public void WithNoAdOrAServerErrorTheUnitAsksAgainAndSendsTheRequestId()
    {
        server.Answers["/getad/v1/"] = (500, "");
        AdsScene.Unit("ServerError", AdsScript.AdType.In_App_Still, new Vector3(0, 0, 5));
        Assert.True(AdsScene.RunUntil(() => AdRequests("unit-ServerError").Length == 1));
        // From here on, ad requests get a 200 carrying only a request id and no ad.
        server.Answers["/getad/v1/"] = (200, "{\"request_id\": \"r-77\"}");
        AdsScript unit = AdsScene.Unit("NoAd", AdsScript.AdType.In_App_Still, new Vector3(0, 0, 5));
        Assert.True(AdsScene.RunUntil(() => AdRequests("unit-NoAd").Length == 1));
        // Polls for up to about 13 seconds (1300 × 10 ms) for the second request without failing,
        // so the assertions below report what actually arrived.
        for (int i = 0; i < 1300 && AdRequests("unit-NoAd").Length < 2; i++) Thread.Sleep(10);
        JSONNode[] requests = AdRequests("unit-NoAd");
        Assert.True(requests[0]["request_id"] == null);
        // The retry is expected to echo the "r-77" request id from the no-ad answer.
        Assert.Equal("r-77", (string)requests[1]["request_id"]);
        Assert.False(unit.IsAdLoaded());
        // The unit that got the 500 must also have retried, and only once in the time taken.
        Assert.Equal(2, AdRequests("unit-ServerError").Length);
    }

    [Fact]
    public void AViewableUnitCountsOneImpressionWithTheTimeAndRefreshes()
    {
        AdsScript unit = AdsScene.Unit("Refreshing", AdsScript.AdType.In_App_Still, new Vector3(0, 0, 5));
        unit.refreshInterval = 1;
        int before = Count("/track/impression");
        // Waits for one more impression than the count taken before, since the shared log still
        // holds other tests' tracking.
        Assert.True(AdsScene.RunUntil(() => Count("/track/impression") > before));
        // The path must end in ts= followed by 13 digits, the length of the current Unix time in
        // milliseconds.
        Assert.Matches(new Regex(@"ts=\d{13}$"), server.Received("/track/impression").Last().Path);
        Texture first = RendererOf(unit, "AdContainer/AdImage").material.mainTexture;
        server.Answers["/getad/v1/"] = (200, "{\"image\": \"" + server.BaseUrl + "img/320x168.png\", \"title\": \"Second\"}");
        Assert.True(AdsScene.RunUntil(() => AdRequests("unit-Refreshing").Length == 2));
        // The refresh sends a second ad request but must not count a second impression.
        Assert.Equal(before + 1, Count("/track/impression"));
        Assert.True(AdsScene.RunUntil(() => unit.transform.Find("Title").GetComponent<TextMesh>().text.StartsWith("Second")));
        Assert.Equal(320, RendererOf(unit, "AdContainer/AdImage").material.mainTexture.width);
        // Object's == is true for a destroyed object, so the first texture is expected to be
        // destroyed once it is replaced.
        Assert.True(first == null);

        // This answer has no image, so the previous 320-wide image is expected to stay.
        server.Answers["/getad/v1/"] = (200, "{\"title\": \"Third image\"}");
        Assert.True(AdsScene.RunUntil(() => unit.transform.Find("Title").GetComponent<TextMesh>().text.StartsWith("Third")));
        Assert.Equal(320, RendererOf(unit, "AdContainer/AdImage").material.mainTexture.width);
    }

    [Fact]
    public void UnitsOutOfRangeOffScreenHiddenOrScaledUnevenlyGetNoImpression()
    {
        // Each unit is placed to fail one viewability condition: too far at z 120, off to the side
        // at x 40, behind the wall collider, or stretched to twice its height.
        AdsScript far = AdsScene.Unit("Far", AdsScript.AdType.In_App_Still, new Vector3(0, 0, 120));
        AdsScript aside = AdsScene.Unit("Aside", AdsScript.AdType.In_App_Still, new Vector3(40, 0, 5));
        AdsScript hidden = AdsScene.Unit("Hidden", AdsScript.AdType.In_App_Still, new Vector3(0, 0, 10));
        GameObject wall = new GameObject("Wall");
        wall.AddComponent<MeshCollider>();
        wall.transform.position = new Vector3(0, 0, 0);
        wall.transform.localScale = new Vector3(4, 4, 0.1f);
        AdsScript stretched = AdsScene.Unit("Stretched", AdsScript.AdType.In_App_Still, new Vector3(10, 0, 30));
        stretched.transform.localScale = new Vector3(1, 2, 1);
        int before = Count("/track/impression");
        Assert.True(AdsScene.RunUntil(() => far.IsAdLoaded() && aside.IsAdLoaded() && hidden.IsAdLoaded() && stretched.IsAdLoaded()));
        // After all four units load, frames run for more than two more seconds and the server gets
        // 100 ms more before the impression count is compared.
        float loaded = Time.realtimeSinceStartup;
        AdsScene.RunUntil(() => Time.realtimeSinceStartup > loaded + 2);
        Thread.Sleep(100);
        Assert.Equal(before, Count("/track/impression"));
    }

    [Fact]
    public void ATouchClicksOnceTracksAndOpensTheLandingPage()
    {
        AdsScript unit = AdsScene.Unit("Touched", AdsScript.AdType.In_App_Still, new Vector3(0, 0, 5));
        Assert.True(AdsScene.RunUntil(() => unit.IsAdLoaded()));
        int clicks = Count("/track/click");
        for (int i = 0; i < 2; i++)
        {
            // The touch begins at the centre of the camera's default 1920 × 1080 pixels, in line
            // with the unit at (0, 0, 5).
            Input.touches.Add(new Touch { phase = TouchPhase.Began, position = new Vector2(960, 540) });
            EngineHost.Frame(0.05f);
            // The touches are cleared after each frame, so the two frames see two separate began
            // touches; only one click may be tracked.
            Input.touches.Clear();
        }
        Assert.True(AdsScene.RunUntil(() => Count("/track/click") > clicks));
        // This gives a duplicate click time to reach the server before the count is checked.
        Thread.Sleep(200);
        Assert.Equal(clicks + 1, Count("/track/click"));
        Assert.Equal(new[] { server.BaseUrl + "landing" }, Application.openedUrls);
    }

    float GazeSecondsToClick(bool vr)
    {
        manager.vrEnabled = vr;
        AdsScript unit = AdsScene.Unit(vr ? "GazeVR" : "Gaze", AdsScript.AdType.In_App_Still, new Vector3(0, 0, 5));
        Transform camera = Camera.main.transform;
        // The camera is turned 90 degrees about Y while the ad loads so the unit is not looked at;
        // it is then turned back, and timing starts from that moment.
        camera.eulerAngles = new Vector3(0, 90, 0);
        Assert.True(AdsScene.RunUntil(() => unit.IsAdLoaded()));
        camera.eulerAngles = new Vector3(0, 0, 0);
        float start = Time.realtimeSinceStartup;
        // GameObject.Find returns only active objects, so the progress bar must already exist and
        // be active here.
        Renderer bar = GameObject.Find("ProgressNew").GetComponent<Renderer>();
        Assert.True(AdsScene.RunUntil(() => bar.enabled));
        Assert.Equal(camera, bar.transform.parent);
        // The _Cutoff value is expected strictly between empty and full, meaning progress has
        // started but not finished.
        Assert.InRange(bar.material.GetFloat("_Cutoff"), 0.002f, 0.99f);
        Assert.True(AdsScene.RunUntil(() => unit.adClicked));
        Assert.False(bar.enabled);
        return Time.realtimeSinceStartup - start;
    }

    [Fact]
    public void AGazeClicksAfterThreeSecondsWithTheProgressBar()
    {
        // The gaze takes three seconds, with half a second allowed for frame steps and polling.
        Assert.InRange(GazeSecondsToClick(false), 3f, 3.5f);
        Assert.Equal(new[] { server.BaseUrl + "landing" }, Application.openedUrls);
    }

    [Fact]
    public void InVrAGazeClicksAfterTwoSecondsAndResolvesRedirectsFirst()
    {
        int hops = Count("/landing/page");
        Assert.InRange(GazeSecondsToClick(true), 2f, 2.5f);
        // Exactly one request reaches /landing/page, the target /landing redirects to, which shows
        // the redirect was resolved before the page opened.
        Assert.Equal(hops + 1, Count("/landing/page"));
    }

    [Fact]
    public void DetectRedirectFollowsRedirectsAndGivesNothingAbove400()
    {
        Assert.Equal(server.BaseUrl + "landing/page", Utils.DetectRedirect(server.BaseUrl + "landing"));
        // This builds a chain: a 301 to an absolute URL, then a 303 to the relative "/temporary",
        // then a 307 back to /landing, which ends at landing/page.
        server.Answers["/moved"] = (301, server.BaseUrl + "see-other");
        server.Answers["/see-other"] = (303, "/temporary");
        server.Answers["/temporary"] = (307, server.BaseUrl + "landing");
        Assert.Equal(server.BaseUrl + "landing/page", Utils.DetectRedirect(server.BaseUrl + "moved"));
        server.Answers["/gone"] = (404, "");
        // A 404 gives an empty string, not the URL.
        Assert.Equal("", Utils.DetectRedirect(server.BaseUrl + "gone"));
    }

    [Fact]
    public void ParagraphStringWrapsWordsAndStopsAtTheLineLimit()
    {
        // Width 8 with at most 2 lines: "one two " fills the first line, so "three " starts the
        // second.
        Assert.Equal("one two \nthree ", Utils.ParagraphString("one two three", 8, 2));
        // Lines after the first start with "> ", and "three four" (10 characters) still fits the
        // width of 10.
        Assert.Equal("one two \n> three four \n> five ", Utils.ParagraphString("one two three four five", 10, 3, "> "));
        // With one line allowed, the first line is kept and "..." follows a newline in place of
        // the remaining words.
        Assert.Equal("one two \n...", Utils.ParagraphString("one two three four", 8, 1, "", "..."));
        // The newline in the input breaks the line even though "a b" would fit within 8.
        Assert.Equal("a \nb ", Utils.ParagraphString("a\nb", 8, 2));
    }
}
