// The game's part for 003: a scene with the ad manager and a still ad unit, run frame by frame against
// the ad server stand-in until the ad is shown, its impression tracked and a touch has clicked it.
using System;
using PridaDex;
using Stubs;
using UnityEngine;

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
        }
    }
}
