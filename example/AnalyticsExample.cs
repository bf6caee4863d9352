// The game's part for 002: a first scene with DataCollector, then the game's calls to AnalyticsManager,
// against the analytics server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MimeZo;
using Stubs;
using UnityEngine;

static class AnalyticsExample
{
    public static void Run()
    {
        using (StubServer server = new StubServer { Print = false })
        {
            // The URL and persistentDataPath are set before the collector exists, because its
            // Start posts on the first frame and writeToFile stores its data under
            // persistentDataPath.
            Config.ANALYTICS_URL = server.BaseUrl + "apiv1/registerData/";
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "analytics-example");
            Directory.CreateDirectory(Application.persistentDataPath);

            GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>().transform.position = new Vector3(3, 1, -10);
            DataCollector collector = new GameObject("Analytics").AddComponent<DataCollector>();
            collector.appId = "42";
            collector.appToken = "example-token";
            // This first frame runs DataCollector.Start, which sets Utils.logLevel, calls Init and
            // calls postDataToServer. Waiting for that request makes the post below the second
            // one.
            EngineHost.Frame();
            Until(() => server.Received("registerData").Length == 1);

            AnalyticsManager.startScene("1");
            EngineHost.Frame(0.5f);
            AnalyticsManager.registerEvent("jump", new Vector3(3, 1, 2));
            AnalyticsManager.registerEvent("coins", new Vector3(1, 0, 0), new Dictionary<string, float> { { "amount", 25 } });
            AnalyticsManager.registerEvent("shop", new Vector3(2, 0, 0), new Dictionary<string, string> { { "item", "sword" } });
            string level = AnalyticsManager.startEvent("level");
            // 1.5 s of game time passes between startEvent and endEvent. endEvent finds the event
            // by the string that startEvent returned.
            EngineHost.Frame(1.5f);
            AnalyticsManager.endEvent(level);

            // With pauseStatus true, DataCollector.OnApplicationPause calls writeToFile, so the
            // file at persistentDataPath plus Config.FILE is expected to fill.
            EngineHost.SendMessage("OnApplicationPause", true);
            string file = Path.Combine(Application.persistentDataPath, Config.FILE);
            Until(() => File.Exists(file) && new FileInfo(file).Length > 0);
            Console.WriteLine("Written to " + file + ":\n" + File.ReadAllText(file));
            AnalyticsManager.postDataToServer();
            Until(() => server.Received("registerData").Length == 2);
            Console.WriteLine("The analytics server received:\n" + server.Received("registerData")[1].Body);
        }
    }

    static void Until(Func<bool> done)
    {
        // This polls every 10 ms for up to about 5 s of real time without running frames, unlike
        // AdsScene.RunUntil, and a timeout passes silently.
        for (int i = 0; i < 500 && !done(); i++) Thread.Sleep(10);
    }
}
