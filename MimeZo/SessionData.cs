using UnityEngine;
using System;
using System.Collections.Generic;

namespace MimeZo
{
	/// <summary>
	/// The events of one session, bundled per scene. The token stays "" until a session is chosen.
	/// </summary>
	public class SessionData
	{
		public bool testMode = false;
		public string sessionToken = "";
		public long sessionStartTime = 0;
		public string location = "";
		public string connection = "";
		public List<SceneData> sceneData = new List<SceneData>();
	}

	public class SceneData
	{
		public string sceneName;
		public string sceneId;
		public string sceneToken;
		public long sceneStartTime;
		public List<EventClass> sceneEvents = new List<EventClass>();

		public SceneData(string sceneName, string sceneId, string sceneToken, long sceneStartTime)
		{
			this.sceneName = sceneName;
			this.sceneId = sceneId;
			this.sceneToken = sceneToken;
			this.sceneStartTime = sceneStartTime;
		}

		public void addEventToScene(EventClass singleEvent)
		{
			sceneEvents.Add(singleEvent);
		}
	}

	/// <summary>
	/// One event. eventTime is the event's Unix time in milliseconds, kept as text because it is
	/// written unquoted and read back as text. info and filters are never null.
	/// </summary>
	public class EventClass
	{
		public string eventName;
		public Vector3 position;
		public float gameTime;
		public string eventTime;
		public Dictionary<string, float> info;
		public Dictionary<string, string> filters;

		public EventClass(string eventName, Vector3 position, Dictionary<string, float> info, Dictionary<string, string> filters, float gameTime, string eventTime)
		{
			this.eventName = eventName;
			this.position = position;
			this.info = info ?? new Dictionary<string, float>();
			this.filters = filters ?? new Dictionary<string, string>();
			this.gameTime = gameTime;
			this.eventTime = eventTime;
		}

		public EventClass(string eventName, Vector3 position, Dictionary<string, float> info, Dictionary<string, string> filters, float gameTime)
			: this(eventName, position, info, filters, gameTime, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString())
		{
		}

		public EventClass(string eventName, Vector3 position, float gameTime)
			: this(eventName, position, null, null, gameTime)
		{
		}

		public EventClass(string eventName, Vector3 position, Dictionary<string, float> info, float gameTime)
			: this(eventName, position, info, null, gameTime)
		{
		}

		public EventClass(string eventName, Vector3 position, Dictionary<string, string> filters, float gameTime)
			: this(eventName, position, null, filters, gameTime)
		{
		}
	}

	/// <summary>
	/// Device fields sent with the analytics data, read from the engine once. token is the device's
	/// unique identifier, so it is never empty; appDeviceToken stays "" while nothing sets it.
	/// </summary>
	public class DeviceData
	{
		public static string os = "";
		public static string model = "";
		public static string language = "";
		public static string token = "";
		public static string appDeviceToken = "";

		static DeviceData instance;

		private DeviceData()
		{
			os = SystemInfo.operatingSystem;
			model = SystemInfo.deviceModel;
			language = Application.systemLanguage.ToString();
			token = SystemInfo.deviceUniqueIdentifier;
		}

		public static DeviceData GetInstance()
		{
			if (instance == null)
			{
				instance = new DeviceData();
			}
			return instance;
		}
	}
}
