// What a scene holds for 003, built as the game's scene would hold it: the ad manager object, a main
// camera and ad units with the children AdsScript and CentralAdManager look up.
using System;
using System.Threading;
using PridaDex;
using Stubs;
using UnityEngine;
using UnityEngine.Video;

public static class AdsScene
{
    /// <summary>
    /// A fresh scene whose ad requests go to the server stand-in; the camera looks along +z from (0, 0, -10).
    /// The screens are hidden templates that ObjectsManager copies; the interstitial's clip lasts 15 s.
    /// </summary>
    public static CentralAdManager Build(StubServer server)
    {
        EngineHost.Reset();
        Application.openedUrls.Clear();
        Utils.AD_FETCH_URL = server.BaseUrl + "getad/v1/";
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -10);
        GameObject manager = new GameObject(Utils.OWNER_NAME + "AdManager");
        Child(manager, "ProgressNew").AddComponent<MeshRenderer>();
        ObjectsManager screens = manager.AddComponent<ObjectsManager>();
        screens.interstitialScreen = new GameObject("InterstitialScreen");
        screens.interstitialScreen.AddComponent<VideoPlayer>().length = 15;
        screens.interstitialScreen.AddComponent<VideoAdCtrl>();
        screens.interstitialScreen.SetActive(false);
        screens.playStoreScreen = Store(server);
        screens.webviewScreen = Webview();
        return manager.AddComponent<CentralAdManager>();
    }

    public static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.transform.localPosition = Vector3.zero;
        child.transform.localRotation = Quaternion.identity;
        return child;
    }

    /// <summary>A child at a local position and scale, with a renderer (shown or not), a collider and a text as asked.</summary>
    static GameObject Part(GameObject parent, string name, float x, float y, float z, Vector3 scale, bool shown, bool collider = false, bool text = false)
    {
        GameObject part = Child(parent, name);
        part.transform.localPosition = new Vector3(x, y, z);
        part.transform.localScale = scale;
        part.AddComponent<MeshRenderer>().enabled = shown;
        if (collider) part.AddComponent<MeshCollider>().enabled = shown;
        if (text) part.AddComponent<TextMesh>();
        return part;
    }

    /// <summary>
    /// The VR store screen, hidden: five planes on a 12-unit circle around the origin, each facing it, with
    /// the buttons, texts, stars, reviews and the screenshot template PlayStore and RotateStore look up.
    /// </summary>
    static GameObject Store(StubServer server)
    {
        GameObject store = new GameObject("PlayStore");
        Vector3 button = new Vector3(0.2f, 0.8f, 1.5f), small = new Vector3(0.1f, 0.5f, 0.5f);
        Part(Child(store, "Main Camera"), "Progress", 0, 0, 0, small, false);
        for (int i = 0; i < 5; i++)
        {
            GameObject plane = Child(store, "Plane" + (i + 1));
            plane.transform.position = new Vector3(12 * Mathf.Sin(72 * i * Mathf.PI / 180), 0, 12 * Mathf.Cos(72 * i * Mathf.PI / 180));
            plane.transform.eulerAngles = new Vector3(0, 72 * i + 90, 0);
            GameObject buttons = Child(plane, "MainGameButtons");
            Part(buttons, "Option6", -0.5f, -3, -2, button, i != 3, true);
            Part(buttons, "Option7", -0.5f, -3, 2, button, i != 3, true);
        }
        GameObject front = store.transform.Find("Plane1").gameObject, tab = Child(front, "DiscoverTab");
        for (int i = 1; i <= 5; i++) Part(tab, "Option" + i, -0.5f, 2, 2 * i - 6, button, true, true);
        Part(front, "InstallButton", -0.5f, -1, 3, button, true, true);
        GameObject notifications = Child(front, "InterestNotification");
        for (int i = 1; i <= 2; i++) Part(notifications, "Notification" + i, -0.6f, 0, 0, small, false);
        GameObject stars = Child(front, "Stars");
        for (int i = 0; i <= 10; i++) Part(stars, "Star" + i, -0.5f, 0, -4, small, false);
        Part(front, "AppIcon", -0.5f, 0, -2, small, true);
        Part(front, "AppName", -0.5f, 1, -1, small, true, false, true);
        Part(front, "DetailsText", -0.5f, 0, 0, small, true, false, true);
        Part(store.transform.Find("Plane2").gameObject, "DescriptionText", -0.5f, 0, 0, small, true, false, true);
        GameObject reviews = store.transform.Find("Plane4").gameObject;
        Part(reviews, "Reviews", -0.5f, 3, 0, small, false);
        Part(reviews, "HighlightLine", -0.5f, 2.5f, 0, small, false);
        for (int i = 1; i <= 4; i++)
        {
            GameObject review = Child(reviews, "Review" + i);
            Part(review, "ReviewIcon", -0.5f, 2 - i, -3, small, false);
            Part(review, "ReviewerName", -0.5f, 2 - i, -2, small, false, false, true);
            Part(review, "ReviewHeading", -0.5f, 2 - i, 0, small, false, false, true);
        }
        Part(store.transform.Find("Plane5").gameObject, "StarTrooper", -1, 0, 0, new Vector3(0.1f, 3, 4), false, true);
        store.AddComponent<PlayStore>().hitUrl = server.BaseUrl + "getappdata/details/";
        store.AddComponent<RotateStore>();
        store.SetActive(false);
        return store;
    }

    /// <summary>The in-VR web view screen, hidden: its camera, page plane with corners, and gaze buttons.</summary>
    static GameObject Webview()
    {
        GameObject screen = new GameObject("Webview");
        screen.transform.position = new Vector3(0, 100, 0);
        GameObject camera = Child(screen, "GarvavanCamera");
        camera.AddComponent<Camera>();
        camera.transform.localPosition = new Vector3(0, 0, -9);
        Part(camera, "Progress", 0, 0, 1, new Vector3(0.1f, 0.1f, 0.01f), false);
        GameObject page = Part(screen, "WebviewPlane", 0, 1, 0, new Vector3(6, 6, 0.1f), true, true);
        Part(page, "WWTL", -0.5f, 0.5f, 0, new Vector3(1, 1, 1), false);
        Part(page, "WWTR", 0.5f, 0.5f, 0, new Vector3(1, 1, 1), false);
        Part(page, "WWBL", -0.5f, -0.5f, 0, new Vector3(1, 1, 1), false);
        GameObject buttons = Child(screen, "WebviewButtons");
        string[] names = { "ZoomOut", "ScrollDown", "ZoomIn", "Goback", "ScrollUp", "Close" };
        for (int i = 0; i < names.Length; i++) Part(buttons, names[i], 2 * i - 5, -3, 0, new Vector3(1.5f, 1, 0.1f), true, true);
        screen.AddComponent<AdWebview>();
        screen.SetActive(false);
        return screen;
    }

    /// <summary>Turns an eye (a camera's transform) to look at an object.</summary>
    public static void Aim(Transform eye, GameObject target)
    {
        Vector3 d = target.transform.position - eye.position;
        eye.eulerAngles = new Vector3((float)(-Math.Asin(d.y / d.magnitude) * 180 / Math.PI), (float)(Math.Atan2(d.x, d.z) * 180 / Math.PI), 0);
    }

    /// <summary>Runs frames for some seconds of game time with the eye kept on the target while it is there, as a player's gaze.</summary>
    public static void Gaze(Transform eye, Func<GameObject> target, float seconds)
    {
        for (float t = 0; t < seconds && target() != null; t += 0.05f)
        {
            Aim(eye, target());
            EngineHost.Frame(0.05f);
            Thread.Sleep(2);
        }
    }

    /// <summary>An ad unit facing the camera, with its frame, texts, image, icon and video click children (for video, a button at a corner).</summary>
    public static AdsScript Unit(string name, AdsScript.AdType adType, Vector3 position)
    {
        GameObject unit = new GameObject(name);
        unit.transform.position = position;
        unit.transform.eulerAngles = new Vector3(-90, 0, 0);
        GameObject background = Child(unit, "Background");
        background.AddComponent<MeshRenderer>();
        background.AddComponent<MeshCollider>();
        GameObject box = Child(background, "InvisibleBox");
        foreach (string corner in new[] { "BottomLeft", "BottomRight", "TopLeft", "TopRight" })
            Child(box, corner).transform.localPosition = new Vector3(corner.EndsWith("Left") ? -0.5f : 0.5f, 0, corner.StartsWith("Top") ? 0.5f : -0.5f);
        GameObject videoClick = Child(background, "VideoClick");
        if (adType == AdsScript.AdType.In_App_Video)
        {
            videoClick.transform.localPosition = new Vector3(0.35f, 0.55f, -0.35f);
            videoClick.transform.localScale = new Vector3(0.2f, 0.1f, 0.2f);
            videoClick.AddComponent<MeshCollider>();
            background.AddComponent<VideoPlayer>();
            background.AddComponent<VideoAdCtrl>();
        }
        foreach (string text in new[] { "Title", "Action", "Description" }) Child(unit, text).AddComponent<TextMesh>();
        GameObject container = Child(unit, "AdContainer");
        Child(container, "AdImage").AddComponent<MeshRenderer>();
        Child(container, "AdIcon").AddComponent<MeshRenderer>();
        AdsScript ads = unit.AddComponent<AdsScript>();
        ads.adType = adType;
        ads.adUnitId = "unit-" + name;
        return ads;
    }

    /// <summary>Runs frames of 50 ms, letting the network threads work between them, until done or 30 s of game time.</summary>
    public static bool RunUntil(Func<bool> done)
    {
        for (int i = 0; i < 600 && !done(); i++)
        {
            EngineHost.Frame(0.05f);
            Thread.Sleep(5);
        }
        return done();
    }
}
