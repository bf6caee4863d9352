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
    /// <summary>A fresh scene whose ad requests go to the server stand-in; the camera looks along +z from (0, 0, -10).</summary>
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
        screens.interstitialScreen.AddComponent<VideoPlayer>();
        screens.interstitialScreen.AddComponent<VideoAdCtrl>();
        screens.interstitialScreen.SetActive(false);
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

    /// <summary>An ad unit facing the camera, with its frame, texts, image, icon and video click children.</summary>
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
        Child(background, "VideoClick");
        if (adType == AdsScript.AdType.In_App_Video)
        {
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
