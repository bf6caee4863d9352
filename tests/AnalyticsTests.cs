/*
 * Runs the analytics pipeline end to end against a stub HTTP server, with each test's session
 * data, player prefs file and JSON-lines files kept in its own temp directory. The constructor
 * resets the engine host, points the analytics URL at the shared server, and clears both the
 * server's state and the static session. Tests start the collector with StartGame, record scenes
 * and events, then write them with WriteAndWait and post them with PostAndWait. Files and requests
 * show up only after a delay, so every check polls through Until.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using MimeZo;
using SimpleJSON;
using Stubs;
using UnityEngine;
using Xunit;

public class AnalyticsTests
{
    /// <summary>
    /// One server serves every test in the class, so the constructor clears its canned answers and
    /// recorded requests before each test.
    /// </summary>
    static readonly StubServer server = new StubServer { Print = false };
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh directory and never
    /// sees files from another test.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "analytics-tests", Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Per the assertions, each write appends one JSON line to File1, and lines a failed post keeps
    /// end up in Backup.
    /// </summary>
    string File1 { get { return Path.Combine(dir, Config.FILE); } }
    string Backup { get { return Path.Combine(dir, Config.FILE_BACKUP); } }

    public AnalyticsTests()
    {
        EngineHost.Reset();
        Directory.CreateDirectory(dir);
        // The directory must exist before it becomes the data path, because writes and the player
        // prefs file go into it.
        Application.persistentDataPath = dir;
        // The path suffix matches the "/apiv1/registerData/" key that the error test uses to set
        // canned answers.
        Config.ANALYTICS_URL = server.BaseUrl + "apiv1/registerData/";
        server.Answers.Clear();
        // Requests is cleared under its own lock because the server can record into it while the
        // test runs.
        lock (server.Requests) server.Requests.Clear();
        // AnalyticsManager.data is static, so a fresh SessionData keeps one test's token and
        // scenes out of the next.
        AnalyticsManager.data = new SessionData();
    }

    /// <summary>
    /// Polls up to 500 times at 10 ms, about five seconds. It then asserts once more, so a timeout
    /// fails the test instead of returning quietly.
    /// </summary>
    internal static void Until(Func<bool> done)
    {
        for (int i = 0; i < 500 && !done(); i++) Thread.Sleep(10);
        Assert.True(done());
    }

    /// <summary>
    /// Session ages in the resume test are measured on this clock, so the 590 and 601 second
    /// offsets fall on either side of the 600-second limit only if the code under test counts the
    /// same way.
    /// </summary>
    static long SessionClock() { return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc)).TotalSeconds; }

    StubServer.Request[] Posts() { return server.Received("registerData"); }

    /// <summary>The game's first scene: DataCollector starts, and posts what earlier runs stored.</summary>
    void StartGame()
    {
        // The count is taken first because the collector posts stored data at start, and the test
        // waits for exactly one new post.
        int before = Posts().Length;
        DataCollector collector = new GameObject("Analytics").AddComponent<DataCollector>();
        // appId and appToken are set before EngineHost.Frame runs the component, and later posts
        // report AppId 7 from this value.
        collector.appId = "7";
        collector.appToken = "app-token";
        EngineHost.Frame();
        Until(() => Posts().Length == before + 1);
    }

    void WriteAndWait(int lines)
    {
        AnalyticsManager.writeToFile();
        // The wait is for the file's total line count, not new lines, so callers pass a running
        // count such as 1 and then 2.
        Until(() => File.Exists(File1) && File.ReadAllLines(File1).Length == lines);
    }

    JSONNode PostAndWait()
    {
        int before = Posts().Length;
        AnalyticsManager.postDataToServer();
        Until(() => Posts().Length == before + 1);
        // After the request arrives, the manager still handles the answer by keeping or deleting
        // files, so the pause lets that finish before file assertions run.
        Thread.Sleep(200);
        return JSON.Parse(Posts()[before].Body);
    }

    [Fact]
    public void StartResumesASessionUnder600SecondsOldAndRenewsAnOlderOne()
    {
        PlayerPrefs.SetString(Config.PLAYERPERF_KEY, "kept-session");
        // A start time 590 seconds old is resumed as it is. The second half stores one 601 seconds
        // old and expects a new token, saved both to prefs and to playerprefs.txt.
        long started = SessionClock() - 590;
        PlayerPrefs.SetString(Config.PLAYERPERF_TIME, started.ToString());
        StartGame();
        Assert.Equal("kept-session", AnalyticsManager.data.sessionToken);
        Assert.Equal(started, AnalyticsManager.data.sessionStartTime);

        // The in-memory session is cleared, but PLAYERPERF_KEY still holds "kept-session", so only
        // the age decides renewal.
        AnalyticsManager.data = new SessionData();
        PlayerPrefs.SetString(Config.PLAYERPERF_TIME, (SessionClock() - 601).ToString());
        StartGame();
        Assert.NotEqual("kept-session", AnalyticsManager.data.sessionToken);
        Assert.Equal(AnalyticsManager.data.sessionToken, PlayerPrefs.GetString(Config.PLAYERPERF_KEY));
        Assert.Contains(AnalyticsManager.data.sessionToken, File.ReadAllText(Path.Combine(dir, "playerprefs.txt")));
    }

    [Fact]
    public void EventsAreMirroredTimedFromTheSceneStartAndKeptPerScene()
    {
        StartGame();
        // The scene starts at engine time 1 and the events come at 3, so event a has gameTime 2,
        // measured from the scene start.
        EngineHost.Frame(1f);
        AnalyticsManager.startScene("5");
        EngineHost.Frame(2f);
        // x is mirrored: (3,1,2) is stored as (-3,1,2), and event e at x = -2 is stored at x = 2.
        AnalyticsManager.registerEvent("a", new Vector3(3, 1, 2));
        AnalyticsManager.registerEvent("b", new Vector3(1, 0, 0), new Dictionary<string, float> { { "hp", 4 } });
        AnalyticsManager.registerEvent("c", new Vector3(1, 0, 0), new Dictionary<string, string> { { "k", "v" } });
        AnalyticsManager.registerEvent("d", new Vector3(1, 0, 0), new Dictionary<string, float> { { "hp", 1 } }, new Dictionary<string, string> { { "k", "w" } });
        // The overloads with an explicit time keep 9 as gameTime instead of the scene clock.
        AnalyticsManager.registerEvent("e", new Vector3(-2, 0, 0), 9f);
        AnalyticsManager.registerEvent("f", new Vector3(0, 0, 0), 9f, new Dictionary<string, float> { { "x", 1 } });
        AnalyticsManager.registerEvent("g", new Vector3(0, 0, 0), 9f, new Dictionary<string, string> { { "y", "z" } });
        AnalyticsManager.registerEvent("h", new Vector3(0, 0, 0), 9f, new Dictionary<string, float>(), new Dictionary<string, string>());
        // The id from startEvent ends the event 1.5 s later and records info["Time"] = 1.5 along
        // with its filters. The second endEvent and the unknown id add nothing, so "timed" appears
        // once.
        string timed = AnalyticsManager.startEvent("timed", new Dictionary<string, string> { { "mode", "hard" } });
        EngineHost.Frame(1.5f);
        AnalyticsManager.endEvent(timed, new Vector3(4, 0, 0));
        AnalyticsManager.endEvent(timed);
        AnalyticsManager.endEvent("unknown-id");
        // An empty scene id opens no new scene: event i still lands in scene "5", and only one
        // scene exists.
        AnalyticsManager.startScene("");
        AnalyticsManager.registerEvent("i", new Vector3(0, 0, 0));

        SceneData scene = Assert.Single(AnalyticsManager.data.sceneData);
        Assert.Equal("5", scene.sceneId);
        Assert.Equal("abcdefghtimedi", string.Concat(scene.sceneEvents.Select(e => e.eventName)));
        EventClass a = scene.sceneEvents[0];
        Assert.Equal(new Vector3(-3, 1, 2), a.position);
        Assert.Equal(2f, a.gameTime, 3);
        // eventTime holds Unix milliseconds as a string, checked to within a minute of now.
        Assert.True(Math.Abs(long.Parse(a.eventTime) - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) < 60000);
        Assert.Equal(1f, scene.sceneEvents[3].info["hp"]);
        Assert.Equal("w", scene.sceneEvents[3].filters["k"]);
        Assert.Equal(new Vector3(2, 0, 0), scene.sceneEvents[4].position);
        Assert.Equal(9f, scene.sceneEvents[4].gameTime);
        // Events a to h take indexes 0 to 7, so the timed event is at 8.
        EventClass timedEvent = scene.sceneEvents[8];
        Assert.Equal(1.5f, timedEvent.info["Time"], 3);
        Assert.Equal("hard", timedEvent.filters["mode"]);
        Assert.Equal(-4, timedEvent.position.x);
    }

    [Fact]
    public void EachWriteAppendsOneJsonLineWithTheSessionAndDevice()
    {
        StartGame();
        AnalyticsManager.startScene("1");
        AnalyticsManager.registerEvent("a", new Vector3(1, 2, 3));
        WriteAndWait(1);
        AnalyticsManager.registerEvent("b", new Vector3(0, 0, 0));
        // Quitting the application triggers a second write, which appends the line for event b.
        EngineHost.SendMessage("OnApplicationQuit");
        Until(() => File.ReadAllLines(File1).Length == 2);

        string[] lines = File.ReadAllLines(File1);
        JSONNode first = JSON.Parse(lines[0]), second = JSON.Parse(lines[1]);
        Assert.Equal(AnalyticsManager.data.sessionToken, (string)first["Token"]);
        Assert.Equal((string)first["Token"], (string)second["Token"]);
        Assert.Equal(SystemInfo.deviceModel, (string)first["Extra"]["device"]);
        // Each event's position is written as "x,y,z" with x already mirrored.
        Assert.Equal("-1,2,3", (string)first["Scenes"][0]["Events"]["Position"][0]);
        Assert.Equal("b", (string)second["Scenes"][0]["Events"]["EventName"][0]);
        // After writing, the scenes are cleared from memory, so each line holds only what came
        // after the previous write.
        Assert.Empty(AnalyticsManager.data.sceneData);
    }

    [Fact]
    public void PostMergesBatchesOfOneSessionAndA200DeletesTheBackup()
    {
        StartGame();
        AnalyticsManager.startScene("1");
        AnalyticsManager.registerEvent("a", new Vector3(0, 0, 0));
        WriteAndWait(1);
        AnalyticsManager.startScene("2");
        AnalyticsManager.registerEvent("b", new Vector3(0, 0, 0), new Dictionary<string, float> { { "Time", 1.5f } });
        WriteAndWait(2);

        // Two lines of one session merge into one session with scenes "1" and "2". A 200 answer
        // then deletes both the data file and the backup.
        JSONNode post = PostAndWait();
        Assert.Equal(7, post["AppId"].AsInt);
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)post["DeviceToken"]);
        JSONNode session = post["Sessions"][0];
        Assert.Equal(1, post["Sessions"].Count);
        Assert.Equal(AnalyticsManager.data.sessionToken, (string)session["Token"]);
        Assert.Equal(AnalyticsManager.data.sessionStartTime.ToString(), (string)session["Time"]);
        Assert.Equal(new[] { "1", "2" }, new[] { (string)session["Scenes"][0]["SceneId"], (string)session["Scenes"][1]["SceneId"] });
        // The first value of an event's info dictionary is posted under Extra[0]["IV"].
        Assert.Equal(1.5f, session["Scenes"][1]["Events"]["Extra"][0]["IV"][0].AsFloat);
        Assert.False(File.Exists(File1) || File.Exists(Backup));
    }

    [Fact]
    public void WithNoDeviceTokenThePostIsStillJson()
    {
        StartGame();
        AnalyticsManager.startScene("1");
        AnalyticsManager.registerEvent("a", new Vector3(0, 0, 0));
        WriteAndWait(1);
        // DeviceData.token is static, so it is restored in finally even if an assertion fails.
        string token = DeviceData.token;
        DeviceData.token = "";
        try
        {
            JSONNode post = PostAndWait();
            Assert.Equal(7, post["AppId"].AsInt);
            Assert.Equal(1, post["Sessions"].Count);
        }
        finally { DeviceData.token = token; }
    }

    [Fact]
    public void InACommaDecimalLanguageNumbersAreWrittenAndReadWithADot()
    {
        CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture;
        // DefaultThreadCurrentCulture applies to threads that have not set their own culture, so
        // work started by the code under test would format with a comma decimal.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
        try
        {
            StartGame();
            AnalyticsManager.startScene("1");
            AnalyticsManager.registerEvent("a", new Vector3(1.5f, 2.25f, -3), new Dictionary<string, float> { { "hp", 0.5f } });
            WriteAndWait(1);
            JSONNode line = JSON.Parse(File.ReadAllLines(File1)[0]);
            Assert.Equal("-1.5,2.25,-3", (string)line["Scenes"][0]["Events"]["Position"][0]);
            Assert.Equal(0.5f, line["Scenes"][0]["Events"]["Extra"][0]["IV"][0].AsFloat);

            JSONNode events = PostAndWait()["Sessions"][0]["Scenes"][0]["Events"];
            Assert.Equal("-1.5,2.25,-3", (string)events["Position"][0]);
            // One GameTime entry shows that the written line was read back into one event.
            Assert.Equal(1, events["GameTime"].Count);
        }
        finally { CultureInfo.DefaultThreadCurrentCulture = culture; }
    }

    [Fact]
    public void AnErrorAnswerKeepsTheBackupUnlessItAsksForDelete()
    {
        StartGame();
        AnalyticsManager.startScene("1");
        AnalyticsManager.registerEvent("a", new Vector3(0, 0, 0));
        WriteAndWait(1);
        // A 500 answer with a message keeps the batch as one backup line, and the next post
        // resends that same session.
        server.Answers["/apiv1/registerData/"] = (500, "{\"message\": \"try later\"}");
        PostAndWait();
        Assert.Single(File.ReadAllLines(Backup));
        Assert.Equal(1, PostAndWait()["Sessions"].Count);
        Assert.Single(File.ReadAllLines(Backup));

        AnalyticsManager.registerEvent("b", new Vector3(0, 0, 0));
        WriteAndWait(1);
        // A 400 answer with a body that is not JSON still keeps the data: the old and new batches
        // post as two scenes, and the backup grows to two lines.
        server.Answers["/apiv1/registerData/"] = (400, "not json");
        Assert.Equal(2, PostAndWait()["Sessions"][0]["Scenes"].Count);
        Assert.Equal(2, File.ReadAllLines(Backup).Length);

        // Only an answer whose JSON asks for delete removes the backup, even though the status is
        // an error.
        server.Answers["/apiv1/registerData/"] = (400, "{\"delete\": true}");
        PostAndWait();
        Assert.False(File.Exists(Backup));
    }
}
