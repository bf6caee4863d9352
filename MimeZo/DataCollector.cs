using UnityEngine;

namespace MimeZo
{
	/// <summary>
	/// The component a game puts in its first scene. On start it initialises the analytics session
	/// and sends what earlier runs stored; when the application pauses or quits it persists the
	/// collected events.
	/// </summary>
	public class DataCollector : MonoBehaviour
	{
		public enum LogLevel { Debug=1, Info=2, Warning=3, Error=4 };

		public string appId = "";
		public string appToken = "";
		public bool testMode = false;
		public LogLevel logLevel = LogLevel.Warning;

		void Start()
		{
			Utils.logLevel = logLevel;
			AnalyticsManager.Init(appId, appToken, testMode);
			AnalyticsManager.postDataToServer();
		}

		void OnApplicationPause(bool pauseStatus)
		{
			if (pauseStatus)
			{
				AnalyticsManager.writeToFile();
			}
		}

		void OnApplicationQuit()
		{
			AnalyticsManager.writeToFile();
		}
	}

	public class Utils
	{
		public static DataCollector.LogLevel logLevel = DataCollector.LogLevel.Warning;

		public static void SetLogs(string message, DataCollector.LogLevel level)
		{
			// Logs only when the level is at or above the configured threshold.
			if (Utils.logLevel <= level)
			{
				Debug.Log(message);
			}
		}
	}
}
