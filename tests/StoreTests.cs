/*
 * Drives the ad SDK's VR store screen and web view in a scene built by AdsScene, against the stub
 * server shared with AdsTests. OpenStore sets the platform to Android only while opening the
 * store, waits for the details, screenshots and reviews to download, then sets the platform back.
 * Tests read text, renderer visibility and transforms by child path, and press buttons by gazing
 * at them with AdsScene.Gaze for a given number of seconds. Canned answers are cleared per test,
 * but request history is not, so counts are taken as differences.
 */
using System.Linq;
using PridaDex;
using Stubs;
using UnityEngine;
using Xunit;

public class StoreTests
{
    /// <summary>
    /// The same server instance as AdsTests. That only works because the assembly runs tests one at
    /// a time.
    /// </summary>
    static readonly StubServer server = AdsTests.server;
    readonly ObjectsManager screens;

    public StoreTests()
    {
        server.Answers.Clear();
        screens = AdsScene.Build(server).GetComponent<ObjectsManager>();
    }

    /// <summary>
    /// transform.Find returns null for a path that is missing, so these helpers throw instead of
    /// returning false.
    /// </summary>
    static GameObject Find(GameObject root, string path) { return root.transform.Find(path).gameObject; }
    static string Text(GameObject root, string path) { return Find(root, path).GetComponent<TextMesh>().text; }
    static bool Shown(GameObject root, string path) { return Find(root, path).GetComponent<Renderer>().enabled; }

    /// <summary>Opens the store on Android and waits for its details, screenshots and reviews.</summary>
    GameObject OpenStore(System.Action open)
    {
        Application.platform = RuntimePlatform.Android;
        try
        {
            // The platform is restored in finally, so a failed wait cannot leave later tests
            // running as Android.
            open();
            Assert.True(AdsScene.RunUntil(() => screens.playStoreShown != null));
            // The gaze starts straight ahead, so while a slow download keeps the screen loading, the
            // last gaze cannot press a button of the fresh copy.
            Camera.main.transform.position = Vector3.zero;
            Camera.main.transform.eulerAngles = Vector3.zero;
            GameObject store = screens.playStoreShown;
            // The fifth screenshot's texture is then awaited without an assert, so a slow image
            // does not fail the test.
            Assert.True(AdsScene.RunUntil(() => Find(store, "Plane5").transform.childCount == 5 && Shown(store, "Plane4/Review4/ReviewIcon")
                && Find(store, "Plane4/Review4/ReviewIcon").GetComponent<Renderer>().material.mainTexture != null));
            AdsScene.RunUntil(() => Find(store, "Plane5").transform.GetChild(4).GetComponent<Renderer>().material.mainTexture != null);
            return store;
        }
        finally { Application.platform = RuntimePlatform.LinuxPlayer; }
    }

    /// <summary>A gaze click in VR on Android on a still ad whose landing page redirects to a market:// link.</summary>
    GameObject OpenStoreFromAnAd()
    {
        return OpenStore(() =>
        {
            GameObject.Find("GarvavanAdManager").GetComponent<CentralAdManager>().vrEnabled = true;
            server.Answers["/getad/v1/"] = (200, "{\"image\": \"" + server.BaseUrl + "img/600x500.png\", \"lp\": \"" + server.BaseUrl + "market\"}");
            // The camera stands 10 units in front of the ad at z = -30, so the gaze lands on it.
            Camera.main.transform.position = new Vector3(0, 0, -40);
            AdsScene.Unit("StoreAd", AdsScript.AdType.In_App_Still, new Vector3(0, 0, -30));
        });
    }

    [Fact]
    public void AStoreLinkOpensTheStoreScreenWithTheAppsDetails()
    {
        // Request history is kept across tests, so the four review icons are counted as a
        // difference.
        int icons = server.Received("/img/48x48.png").Length;
        GameObject store = OpenStoreFromAnAd();
        Assert.Contains("/getappdata/details/com.example.skies", server.Received("/getappdata/").Last().Path);
        Assert.Equal("Fly the Blue Skies: \nOpen World Flight \nAdventure ", Text(store, "Plane1/AppName"));
        Assert.StartsWith("Take off from any airfield and fly where you like. \nDaily missions,", Text(store, "Plane2/DescriptionText"));
        Assert.Equal("Developer: Blue Skies Studio \nPrice: Free\nDownloads: 1,000,000+\nRating: 4.3 from 1234 users\nMaturity rating: Everyone\n", Text(store, "Plane1/DetailsText"));
        // Of star objects 0 to 10, only Star9 is shown for the 4.3 rating.
        Assert.Equal(new[] { 9 }, Enumerable.Range(0, 11).Where(i => Shown(store, "Plane1/Stars/Star" + i)));
        Assert.Equal(512, Find(store, "Plane1/AppIcon").GetComponent<Renderer>().material.mainTexture.width);

        Transform[] quads = Enumerable.Range(2, 3).Select(i => Find(store, "Plane5").transform.GetChild(i)).ToArray();
        // Screenshot quads are children 2 to 4, scaled from a height of 4 by aspect ratio:
        // 1080x1920 gives about 7.11, 1920x1080 gives 2.25, and square gives 4. They sit at z =
        // -5, 0 and 5.
        Assert.Equal(new[] { 4 * 1920 / 1080f, 4 * 1080 / 1920f, 4f }, quads.Select(q => q.localScale.z));
        Assert.Equal(new[] { -5.0, 0, 5 }, quads.Select(q => System.Math.Round(q.localPosition.z, 3)));
        Assert.True(quads.All(q => q.GetComponent<Collider>().enabled && q.GetComponent<Renderer>().enabled));
        Assert.Equal(3, new[] { "/img/1080x1920.png", "/img/1920x1080.png", "/img/1080x1080.png" }.Count(p => server.Received(p).Length > 0));

        Assert.Equal("Ana\nMaria", Text(store, "Plane4/Review1/ReviewerName"));
        Assert.Equal("Best flight game I have \nplayed \nRated: 5 stars", Text(store, "Plane4/Review1/ReviewHeading"));
        // A review with an empty title still gets its rating line.
        Assert.Equal("  \nRated: 4 stars", Text(store, "Plane4/Review3/ReviewHeading"));
        Assert.Equal("Jo", Text(store, "Plane4/Review4/ReviewerName"));
        Assert.True(Shown(store, "Plane4/Reviews") && Shown(store, "Plane4/MainGameButtons/Option7"));
        Assert.Equal(icons + 4, server.Received("/img/48x48.png").Length);

        Transform plane5 = Find(store, "Plane5").transform, quad = plane5.GetChild(2);
        Application.platform = RuntimePlatform.Android;
        try { store.GetComponent<PlayStore>().initPlayStore("market://details?id=com.example.skies"); }
        finally { Application.platform = RuntimePlatform.LinuxPlayer; }
        // Calling initPlayStore again rebuilds the carousel: the wait ends once a child is
        // replaced, and the count stays at five.
        Assert.True(AdsScene.RunUntil(() => plane5.childCount != 5 || plane5.GetChild(2) != quad));
        Assert.Equal(5, plane5.childCount);
    }

    [Fact]
    public void TheGazeOnASideScreenshotMovesTheCarouselUntilItIsInFront()
    {
        GameObject store = OpenStoreFromAnAd();
        Transform plane5 = Find(store, "Plane5").transform;
        Transform eye = Camera.main.transform;
        // A 0.2 s glance at child 3 is too short to matter. Three seconds on child 4 brings it to
        // the front at z near 0 and pushes child 3 to -5.
        AdsScene.Gaze(eye, () => plane5.GetChild(3).gameObject, 0.2f);
        AdsScene.Gaze(eye, () => plane5.GetChild(4).gameObject, 3f);
        Assert.InRange(plane5.GetChild(4).localPosition.z, -0.15f, 0f);
        Assert.InRange(plane5.GetChild(3).localPosition.z, -5.15f, -5f);
        // Child 2's height follows -5 - |z|, for example y = -10 at z = 5.
        Assert.Equal(-5 - System.Math.Abs(plane5.GetChild(2).localPosition.z), plane5.GetChild(2).localPosition.y, 3);
    }

    [Fact]
    public void GazeButtonsTurnThePlanesCloseTheStoreAndInstall()
    {
        GameObject store = OpenStoreFromAnAd();
        Transform eye = Camera.main.transform;
        Transform[] planes = Enumerable.Range(1, 5).Select(i => store.transform.Find("Plane" + i)).ToArray();
        // After 1.9 s on Option2, the progress ring shows a small cutoff but Plane1 is still at 90
        // degrees. One more second turns it by 144.
        AdsScene.Gaze(eye, () => GameObject.Find("Option2"), 1.9f);
        Assert.True(Shown(store, "Main Camera/Progress"));
        Assert.InRange(Find(store, "Main Camera/Progress").GetComponent<Renderer>().material.GetFloat("_Cutoff"), 0.002f, 0.1f);
        Assert.Equal(90f, planes[0].eulerAngles.y, 2);
        AdsScene.Gaze(eye, () => GameObject.Find("Option2"), 1f);
        Assert.Equal(144f + 90f, planes[0].eulerAngles.y, 2);
        foreach (Transform plane in planes)
        {
            // Every plane stays on a circle of radius 12, at the angle given by its y rotation
            // minus 90.
            float angle = (plane.eulerAngles.y - 90) * Mathf.PI / 180;
            Assert.Equal(12 * Mathf.Sin(angle), plane.position.x, 2);
            Assert.Equal(12 * Mathf.Cos(angle), plane.position.z, 2);
        }

        float titleX = Find(store, "Plane1/AppName").transform.localPosition.x;
        // Run twice, to show that installing closes the store and a reopened store has the same
        // title position and five screenshots, with nothing left over from before.
        for (int showing = 1; showing <= 2; showing++)
        {
            AdsScene.Gaze(eye, () => GameObject.Find("InstallButton"), 2.2f);
            Assert.True(Shown(store, "Plane1/InterestNotification/Notification1") && Shown(store, "Plane1/InterestNotification/Notification2"));
            Assert.False(Find(store, "Plane1/InstallButton").GetComponent<MeshCollider>().enabled);
            Assert.True(store.activeSelf);
            // Unity's == null is true for destroyed objects, so this waits for the screen to be
            // destroyed and forgotten.
            Assert.True(AdsScene.RunUntil(() => store == null && screens.playStoreShown == null));

            store = OpenStore(() => screens.DisplayPlayStore("market://details?id=com.example.skies"));
            Assert.Equal(titleX, Find(store, "Plane1/AppName").transform.localPosition.x);
            Assert.Equal(5, Find(store, "Plane5").transform.childCount);
        }
    }

    [Fact]
    public void TheWebViewZoomsBetweenItsLimitsAndClosesOnAGaze()
    {
        screens.DisplayiOSWebview(server.BaseUrl + "landing/page");
        GameObject webview = screens.webviewShown;
        Transform eye = webview.transform.Find("GarvavanCamera");
        GameObject buttons = Find(webview, "WebviewButtons"), close = Find(buttons, "Close");
        AdsScene.Gaze(eye, () => Find(buttons, "ZoomIn"), 1.5f);
        // Zooming in moves the eye from its start toward -6 and stops there. Zooming out stops at
        // -12. Closing needs a gaze longer than one second.
        Assert.Equal(-8f, eye.localPosition.z);
        AdsScene.Gaze(eye, () => Find(buttons, "ZoomIn"), 10f);
        Assert.Equal(-6f, eye.localPosition.z);
        AdsScene.Gaze(eye, () => Find(buttons, "ZoomOut"), 20f);
        Assert.Equal(-12f, eye.localPosition.z);
        AdsScene.Gaze(eye, () => close, 1f);
        Assert.True(webview.activeSelf);
        AdsScene.Gaze(eye, () => close, 3f);
        Assert.True(webview == null && screens.webviewShown == null);
    }

    [Fact]
    public void DetectRedirectStopsAtAMarketLocation()
    {
        string url = Utils.DetectRedirect(server.BaseUrl + "market");
        Assert.StartsWith("market://details", url);
        Assert.EndsWith("?id=com.example.skies", url);
    }
}
