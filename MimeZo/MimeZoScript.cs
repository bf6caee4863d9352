/*
 * Records gameplay events in memory, grouped by session and then by scene, writes them as JSON
 * lines to a file under the persistent data path and posts them to an analytics server. Game code
 * calls Init, then startScene on each scene load, then registerEvent or startEvent/endEvent pairs,
 * and each event lands in the SceneData whose scene id and token match the current scene.
 * writeToFile, on a worker thread, swaps the live SessionData for an empty one and appends the old
 * one to the main file as a single line. postDataToServer, on another worker thread, moves the
 * main file's lines into the backup file, merges them by session token and sends them in one
 * request. It deletes the backup only when the server accepts the data or asks for deletion. The
 * live data object is shared between the main thread and both workers through dataLock, and the
 * main file through fileLock.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Net;
using System.IO;
using System.Threading;
using System.Globalization;

using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

namespace MimeZo
{
	/// <summary>
	/// 
	/// Collects the analytics events of every scene the Player passes through. 
	/// 
	/// Events of the current Session are bundled per scene, persisted to a local file and sent to the Analytics API. 
	/// 
	/// </summary>
	public static class AnalyticsManager
	{

	
		/// <summary>
		/// The live session filled by the main thread; writeToFile replaces the whole object, so
		/// code reads the field each time rather than keeping a reference to an older object.
		/// </summary>
		public static SessionData data = new SessionData();
		// Guards data against the writeToFile thread's swap, and the main file against a read and
		// delete by postDataToServer while a line is appended.
		private static readonly object dataLock = new object();
		/// <summary>
		/// Held around every append to the main file and around readFile's read and delete of it,
		/// so a line appended by writeToFile is not lost between that read and delete.
		/// </summary>
		private static readonly object fileLock = new object();
		private static string appToken = "";
		private static string appId = "";
		private static string versionNo = "";
		/// <summary>
		/// Scene id and token set by startScene; events are filed under the SceneData that matches
		/// both, and both stay empty until the first startScene call.
		/// </summary>
		private static string sceneId = "";
		/// <summary>
		/// Milliseconds since the Unix epoch at the last startScene call, written out as each
		/// scene's SceneTime.
		/// </summary>
		private static long sceneStartUnixTime;

		/// <summary>
		/// Open timed events keyed by the GUID that startEvent returns; created on first use, and
		/// each entry is removed when endEvent finds it.
		/// </summary>
		private static Dictionary<string, StartEndEvents> startEndEventsDict;

		/// <summary>
		/// One open timed event: its name, its optional filters and the Time.time at which it
		/// started.
		/// </summary>
		private class StartEndEvents
		{
			public string eventName { get; set;}
			public Dictionary<string, string> filters { get; set;}
			public float timeStart { get; set;}

			public StartEndEvents(string eventName, Dictionary<string, string> filters, float timeStart)
			{
				this.eventName = eventName;
				this.filters = filters;
				this.timeStart = timeStart;
			}

			public StartEndEvents(string eventName, float timeStart)
			{
				this.eventName = eventName;
				this.timeStart = timeStart;
			}
			/// <summary>
			/// Records the event with the elapsed seconds under the info key "Time"; for example a
			/// start at 10.0 and an end at 13.5 give Time = 3.5. The overload with filters is
			/// chosen only when the event was started with them.
			/// </summary>
			public void registerEnd(float timeEnd, Vector3 position)
			{
				Dictionary<string, float> info = new Dictionary<string, float>();
				info.Add("Time", timeEnd - timeStart);
				if(filters != null)
				{
					registerEvent(eventName, position, info, filters);
				}
				else
				{
					registerEvent(eventName, position, info);
				}
			}
		}



		public static bool flagInfoCollected = false;

		/// <summary>
		/// Time.timeSinceLevelLoad captured by startScene; registerEvent subtracts it so gameTime
		/// counts from that call.
		/// </summary>
		private static float sceneStartTime = 0f;
		private static string sceneToken = "";

		private static DeviceData device;





		/// <summary>
		/// Called when a new scene is loaded.
		/// 
		/// Parameter - SceneId as given on the dashboard
		/// </summary>
		public static void startScene(string inSceneId)
		{
			// An empty id is only logged; the previous scene's id, token and start times stay in
			// force, so later events keep going to that scene.
			if (inSceneId.Length > 0)
			{
				Utils.SetLogs("Starting New Scene with id: " + inSceneId, DataCollector.LogLevel.Debug);
				sceneId = inSceneId;
				sceneStartTime = Time.timeSinceLevelLoad;
				// A fresh token on every call means that calling startScene twice with the same id
				// yields two separate SceneData entries.
				sceneToken = Guid.NewGuid().ToString();


				var unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				sceneStartUnixTime = (long)(DateTime.UtcNow - unixEpoch).TotalMilliseconds;
			}
			else
			{
				Utils.SetLogs("Invalid scene id provided", DataCollector.LogLevel.Warning);
			}
		}

		/// <summary>
		/// Sets the credentials and version sent with every post, then sets up the session through
		/// getInfo. A second Init once a session token exists replaces appId, appToken and testMode
		/// but keeps the same session.
		/// </summary>
		public static void Init(string appId, string appToken, bool testMode)
		{
			Utils.SetLogs("Initializing Analytics SDK", DataCollector.LogLevel.Debug);
			if (appId.Length == 0)
				Utils.SetLogs("Analytics AppId is Empty.", DataCollector.LogLevel.Warning);
			if (appToken.Length == 0)
				Utils.SetLogs("Analytics Apptoken is Empty.", DataCollector.LogLevel.Warning);
			AnalyticsManager.appId = appId;
			AnalyticsManager.appToken = appToken;
			versionNo = Application.version;
			data.testMode = testMode;
			device = DeviceData.GetInstance();
			getInfo();
		}
		/// <summary>
		/// Starts a timed event and returns its GUID, which the caller passes to endEvent. The span
		/// is measured with Time.time, which startScene does not change, so a scene change in
		/// between does not shorten it.
		/// </summary>
		public static string startEvent(string eventName)
		{
			if(startEndEventsDict == null)
			{
				startEndEventsDict = new Dictionary<string, StartEndEvents>();
			}
			StartEndEvents timedEvent = new StartEndEvents(eventName, Time.time);
			string newId = Guid.NewGuid().ToString();
			startEndEventsDict.Add(newId, timedEvent);
			return newId;
		}
		public static string startEvent(string eventName, Dictionary<string, string> filters)
		{
			if(startEndEventsDict == null)
			{
				startEndEventsDict = new Dictionary<string, StartEndEvents>();
			}
			StartEndEvents timedEvent = new StartEndEvents(eventName, filters, Time.time);
			string newId = Guid.NewGuid().ToString();
			startEndEventsDict.Add(newId, timedEvent);
			return newId;
		}
		/// <summary>
		/// Closes the timed event, using the main camera's position as the event position, or the
		/// origin when there is no main camera.
		/// </summary>
		public static void endEvent(string eventId)
		{
			Vector3 position = new Vector3(0, 0, 0);
			if(Camera.main != null)
			{
				position = Camera.main.transform.position;
			}
			
			StartEndEvents startEventCall;
			// Removing the entry after recording means a second endEvent with the same id only
			// logs a warning.
			if(startEndEventsDict != null && startEndEventsDict.TryGetValue(eventId, out startEventCall))
			{
				startEventCall.registerEnd(Time.time, position);
				startEndEventsDict.Remove(eventId);
			}
			else
			{
				Utils.SetLogs("Cannot end the Event. Id not found.", DataCollector.LogLevel.Warning);
			}
		}
		/// <summary>
		/// Same as the overload above, but the caller supplies the position.
		/// </summary>
		public static void endEvent(string eventId, Vector3 position)
		{

			StartEndEvents startEventCall;
			if(startEndEventsDict != null && startEndEventsDict.TryGetValue(eventId, out startEventCall))
			{
				startEventCall.registerEnd(Time.time, position);
				startEndEventsDict.Remove(eventId);
			}
			else
			{
				Utils.SetLogs("Cannot end the Event. Id not found.", DataCollector.LogLevel.Warning);
			}
		}
		/// <summary>
		/// Stores x negated and gameTime relative to startScene; for example position (2, 3, 4) is
		/// stored as (-2, 3, 4), and an event 4.0 s after level load in a scene started at 1.5 s
		/// gets gameTime 2.5.
		/// </summary>
		public static void registerEvent(string eventName, Vector3 position)
		{
			float gameTime = Time.timeSinceLevelLoad - sceneStartTime;//to remove variance in Time at the start of a level
			Vector3 positionFlipped = new Vector3(-1 * position.x, position.y, position.z);
			EventClass singleEvent = new EventClass(eventName, positionFlipped, gameTime);
			registerEventHelper(singleEvent);
		}
		public static void registerEvent(string eventName, Vector3 position, Dictionary<string, float> info)
		{
			float gameTime = Time.timeSinceLevelLoad - sceneStartTime;//to remove variance in Time at the start of a level
			Vector3 positionFlipped = new Vector3(-1 * position.x, position.y, position.z);

            EventClass singleEvent = new EventClass(eventName, positionFlipped, info, gameTime);
			registerEventHelper(singleEvent);
		}
		public static void registerEvent(string eventName, Vector3 position, Dictionary<string, string> filters)
		{
			float gameTime = Time.timeSinceLevelLoad - sceneStartTime;//to remove variance in Time at the start of a level
			Vector3 positionFlipped = new Vector3(-1 * position.x, position.y, position.z);

			EventClass singleEvent = new EventClass(eventName, positionFlipped, filters, gameTime);
			registerEventHelper(singleEvent);
		}
		public static void registerEvent(string eventName, Vector3 position, Dictionary<string, float> info, Dictionary<string, string> filters)
		{
			float gameTime = Time.timeSinceLevelLoad - sceneStartTime;//to remove variance in Time at the start of a level
			Vector3 positionFlipped = new Vector3(-1 * position.x, position.y, position.z);

			EventClass singleEvent = new EventClass(eventName, positionFlipped, info, filters, gameTime);
			registerEventHelper(singleEvent);
		}
		/// <summary>
		/// Overloads that take sceneTime use the caller's value as the game time as it is, with no
		/// subtraction of the scene start; x is still negated.
		/// </summary>
		public static void registerEvent(string eventName, Vector3 position, float sceneTime)
		{
			Vector3 positionFlipped = new Vector3(-1 * position.x, position.y, position.z);
			EventClass singleEvent = new EventClass(eventName, positionFlipped, sceneTime);
			registerEventHelper(singleEvent);
		}
		public static void registerEvent(string eventName, Vector3 position, float sceneTime, Dictionary<string, float> info)
		{
			Vector3 positionFlipped = new Vector3(-1 * position.x, position.y, position.z);

			EventClass singleEvent = new EventClass(eventName, positionFlipped, info, sceneTime);
			registerEventHelper(singleEvent);
		}
		public static void registerEvent(string eventName, Vector3 position, float sceneTime, Dictionary<string, string> filters)
		{
			Vector3 positionFlipped = new Vector3(-1 * position.x, position.y, position.z);

			EventClass singleEvent = new EventClass(eventName, positionFlipped, filters, sceneTime);
			registerEventHelper(singleEvent);
		}
		public static void registerEvent(string eventName, Vector3 position, float sceneTime, Dictionary<string, float> info, Dictionary<string, string> filters)
		{
			Vector3 positionFlipped = new Vector3(-1 * position.x, position.y, position.z);

			EventClass singleEvent = new EventClass(eventName, positionFlipped, info, filters, sceneTime);
			registerEventHelper(singleEvent);

		}

		/// <summary>
		/// The search and the add both run under dataLock, so a concurrent writeToFile swap cannot
		/// split them across two SessionData objects.
		/// </summary>
		private static void registerEventHelper(EventClass singleEvent)
		{
			// Read outside the lock; the scene name is only used when a new SceneData has to be
			// created.
			Scene activeScene = SceneManager.GetActiveScene();

			lock (dataLock)
			{
				int index = 0;

				//Create a new scene with sceneId and sceneToken everytime the game starts and a new scene is loaded. 
				//New scenes are only created when the scene started and a new event is being added. This saves the server from having to handle the empty scene cases  	
				for(; index < data.sceneData.Count; index++){
					if(data.sceneData[index].sceneId == sceneId && data.sceneData[index].sceneToken == sceneToken)
					{
						data.sceneData[index].addEventToScene(singleEvent);
						break;
					}
				}


				// index reaches Count only when no entry matched, since the loop breaks on a
				// match. After a writeToFile swap the same scene token gets a new entry in the
				// fresh object, so one scene can be spread over several file lines.
				if (index == data.sceneData.Count)
				{
					SceneData newSceneData = new SceneData(activeScene.name, sceneId, sceneToken, sceneStartUnixTime);
					newSceneData.addEventToScene(singleEvent);
					data.sceneData.Add(newSceneData);
				}
			}
		}

		//gets session information
		private static void getInfo()
		{
			// Runs once per session in memory; once a token is set, later Init calls skip this
			// block.
			if (data.sessionToken.Length == 0)
			{
				string[] sessionIdAndTime = GetSessionID();//get sessionKey from Player Prefs if a new session is detected, create new.
				data.sessionToken = sessionIdAndTime[0];
				// GetSessionID produces the time as whole seconds, so it parses as a long.
				data.sessionStartTime = long.Parse(sessionIdAndTime[1]);//removing the decimal points

				// Only in the Unity editor; on devices, lines left from earlier runs stay in the
				// files and are sent by the next postDataToServer.
				if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.LinuxEditor)
				{
					//on each new session, delete the previous session's files
					string filename = Application.persistentDataPath + "/" + Config.FILE;
					File.Delete(filename);

					filename = Application.persistentDataPath + "/" + Config.FILE_BACKUP;
					File.Delete(filename);
				}
			}
		}
		/// <summary>
		/// Flushes the events gathered so far to the main file and can be called at any time after
		/// Init. The path is built on the calling thread before the worker starts.
		/// </summary>
		public static void writeToFile()
		{
			//Removes all participation data from the current instance of SessionData and replaces it with a new one.
			//All the removed data is removed from Memory and added to a local file. THIS IS THREADED TO PREVENT BLOCKING
			string fileName = Application.persistentDataPath + "/" + Config.FILE;
			Thread writeFileThread = new Thread(() =>
			{
				// Numbers are written with '.' whatever the device's language, as JSON and the
				// "x,y,z" positions need.
				Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
				SessionData tempData;
				// The swap happens under the lock, so events registered from here on go into the
				// fresh object; only the session token and the start time are carried over.
				lock (dataLock)
				{
					tempData = data;
					data = new SessionData();
					data.sessionStartTime = tempData.sessionStartTime;
					data.sessionToken = tempData.sessionToken;
				}

				
				// Each call appends exactly one line holding one whole session object, which is
				// the unit readFile parses line by line.
				string result = "{";
				result += convertToString(tempData);
				result += "}";
				try
				{
					lock (fileLock)
					{
						using (StreamWriter fileStream = new StreamWriter(fileName, true))
						{
							fileStream.WriteLine(result);
						}
					}
				}
				catch (Exception e)
				{
					// On a write error the scenes go back into the live data, after any registered
					// since the swap, so the next writeToFile retries them.
					lock (dataLock)
					{
						data.sceneData.AddRange(tempData.sceneData);
					}
					Utils.SetLogs("Error in persisting Analytics Data" + e.Message,DataCollector.LogLevel.Warning);
				}
			});
			writeFileThread.Start();


		}

		//Creates a JSON element from the current Session data
		private static string convertToString(SessionData tempData)
		{
			// Builds the body of one session object without its outer braces, which writeToFile
			// and postDataToServer each add. Every list gets a comma after each item and the last
			// comma is then cut off, so an empty list stays "[]" and an empty Extra stays "{}".
			string result = "\"Token\":" + "\"" + tempData.sessionToken + "\"" + ",\"Time\":" + tempData.sessionStartTime + ",";

			result += "\"Extra\":{";
			// Device fields come from DeviceData at the time of writing, not from the session
			// being written, and fields with empty values are left out.
			if (DeviceData.os.Length > 0)
			{
				result += "\"os\":\"" + DeviceData.os + "\",";
			}
			if (DeviceData.model.Length > 0)
			{
				result += "\"device\":\"" + DeviceData.model + "\",";
			}
			if (tempData.location.Length > 0)
			{
				result += "\"location\":\"" + tempData.location + "\",";
			}
			if (DeviceData.language.Length > 0)
			{
				result += "\"language\":\"" + DeviceData.language + "\",";
			}
			if (tempData.connection.Length > 0)
			{
				result += "\"connection\":\"" + tempData.connection + "\",";
			}
			if (result[result.Length - 1] == ',')
				result = result.Substring(0, result.Length - 1);
			result += "},";

			result += "\"Scenes\":[";
			// Events are stored column-wise: the i-th entries of EventName, Position, GameTime,
			// EventTime and Extra together describe one event. For example two events "a" at
			// (-1,0,2) and "b" at (3,1,0) give EventName ["a","b"] and Position
			// ["-1,0,2","3,1,0"].
			for (int sceneIndex = 0; sceneIndex < tempData.sceneData.Count; sceneIndex++)
			{

				result += "{" + "\"SceneId\":\"" + tempData.sceneData[sceneIndex].sceneId + "\",\"SceneName\":\"" + tempData.sceneData[sceneIndex].sceneName +"\""
					+ ",\"SceneToken\":\"" + tempData.sceneData[sceneIndex].sceneToken + "\",\"SceneTime\":" + tempData.sceneData[sceneIndex].sceneStartTime + ",\"Events\":{";

				string eventName = "\"EventName\":[";
				string eventPosition = "\"Position\":[";
				string eventGameTime = "\"GameTime\":[";
				string eventInfo = "\"Extra\":[";
				string eventTime = "\"EventTime\":[";

				for (int eventnum = 0; eventnum < tempData.sceneData[sceneIndex].sceneEvents.Count; eventnum++)
				{
					eventName += "\"" + tempData.sceneData[sceneIndex].sceneEvents[eventnum].eventName + "\",";
					// Position is a quoted "x,y,z" string, which convertFromString splits on its
					// commas.
					eventPosition += "\"" + tempData.sceneData[sceneIndex].sceneEvents[eventnum].position.x + "," + tempData.sceneData[sceneIndex].sceneEvents[eventnum].position.y + ","
						+ tempData.sceneData[sceneIndex].sceneEvents[eventnum].position.z + "\",";
					eventGameTime += tempData.sceneData[sceneIndex].sceneEvents[eventnum].gameTime + ",";
					eventTime += tempData.sceneData[sceneIndex].sceneEvents[eventnum].eventTime + ",";

					string[] eventFilterKeys = tempData.sceneData[sceneIndex].sceneEvents[eventnum].filters.Keys.ToArray();
					string[] eventInfoKeys = tempData.sceneData[sceneIndex].sceneEvents[eventnum].info.Keys.ToArray();

					string filterK = "\"FK\":[";
					string filterV = "\"FV\":[";
					string infoK = "\"IK\":[";
					string infoV = "\"IV\":[";

					// Each event's Extra entry is an object whose FK and FV hold filter keys and
					// values and whose IK and IV hold info keys and values, paired by index; one
					// filter k=v with no info gives "FK":["k"],"FV":["v"],"IK":[],"IV":[].
					eventInfo += "{";

					for (int filterKeyIndex = 0; filterKeyIndex < eventFilterKeys.Length; filterKeyIndex++)
					{
						filterK += "\"" + eventFilterKeys[filterKeyIndex] + "\",";
						filterV += "\"" + tempData.sceneData[sceneIndex].sceneEvents[eventnum].filters[eventFilterKeys[filterKeyIndex]] + "\",";

						// The trailing comma is trimmed only at the last key; with no keys the
						// loop never runs and the array stays empty.
						if (filterKeyIndex == eventFilterKeys.Length - 1)
						{
							if (filterK[filterK.Length - 1] == ',')
								filterK = filterK.Substring(0, filterK.Length - 1);
							if (filterV[filterV.Length - 1] == ',')
								filterV = filterV.Substring(0, filterV.Length - 1);
						}
					}

					for (int infoKeyIndex = 0; infoKeyIndex < eventInfoKeys.Length; infoKeyIndex++)
					{

						infoK += "\"" + eventInfoKeys[infoKeyIndex] + "\",";
						infoV += tempData.sceneData[sceneIndex].sceneEvents[eventnum].info[eventInfoKeys[infoKeyIndex]] + ",";

						if (infoKeyIndex == eventInfoKeys.Length - 1)
						{
							if (infoK[infoK.Length - 1] == ',')
								infoK = infoK.Substring(0, infoK.Length - 1);
							if (infoV[infoV.Length - 1] == ',')
								infoV = infoV.Substring(0, infoV.Length - 1);
						}
					}

					filterK += "],";
					filterV += "],";
					infoK += "],";
					infoV += "],";

					string extrastring = filterK + filterV + infoK + infoV;

					// Removes the comma left after the IV array before the object is closed.
					if (extrastring.Length > 0 && extrastring[extrastring.Length - 1] == ',')
					{
						extrastring = extrastring.Substring(0, extrastring.Length - 1);
					}

					eventInfo += extrastring + "},";

				}
				if (eventName[eventName.Length - 1] == ',')
					eventName = eventName.Substring(0, eventName.Length - 1);
				if (eventPosition[eventPosition.Length - 1] == ',')
					eventPosition = eventPosition.Substring(0, eventPosition.Length - 1);
				if (eventGameTime[eventGameTime.Length - 1] == ',')
					eventGameTime = eventGameTime.Substring(0, eventGameTime.Length - 1);
				if (eventTime[eventTime.Length - 1] == ',')
					eventTime = eventTime.Substring(0, eventTime.Length - 1);
				if (eventInfo[eventInfo.Length - 1] == ',')
					eventInfo = eventInfo.Substring(0, eventInfo.Length - 1);



				eventName += "],";
				eventPosition += "],";
				eventGameTime += "],";
				eventTime += "],";
				eventInfo += "]";

				result += eventName + eventPosition + eventGameTime + eventTime + eventInfo + "}";

				result += "},";
			}
			// Trims the comma after the last scene; with no scenes the last character is '[' and
			// nothing is removed.
			if (result[result.Length - 1] == ',')
				result = result.Substring(0, result.Length - 1);
			result += "]";

			return result;
		}
		//parses a single line of the file into a SessionData object
		private static SessionData convertFromString(String query)
		{
			// Reverses convertToString for one file line. Only location and connection are read
			// back from Extra; os, device and language are written again from the current
			// DeviceData when the session is resent. A malformed number throws, and readFile
			// catches that.
			SessionData tempData = new SessionData();
			JSONNode jobj = JSON.Parse(query);
			string token = jobj["Token"];

			// Time is written unquoted; like SceneTime it is read as text and parsed as a long.
			tempData.sessionStartTime = long.Parse((string)jobj["Time"]);

			tempData.sessionToken = token;

			if (jobj["Extra"] != null)
			{
				if (jobj["Extra"]["location"] != null)
				{
					tempData.location = jobj["Extra"]["location"];
				}
				if (jobj["Extra"]["connection"] != null)
				{
					tempData.connection = jobj["Extra"]["connection"];
				}
			}
			//scenes
			for (int sceneIndex = 0; sceneIndex < jobj["Scenes"].Count; sceneIndex++)
			{
				JSONNode scene = jobj["Scenes"][sceneIndex];
				string sceneId = scene["SceneId"];
				string sceneName = scene["SceneName"];
				string sceneToken = scene["SceneToken"];
				long sceneStartTime = long.Parse((string)scene["SceneTime"]);

				SceneData sceneData = new SceneData(sceneName, sceneId, sceneToken, sceneStartTime);

				//events
				JSONNode events = jobj["Scenes"][sceneIndex]["Events"];
				// The EventName count sets the number of events, and the other columns are read at
				// the same index.
				for (int eventIndex = 0; eventIndex < events["EventName"].Count; eventIndex++)
				{
					string EventName = events["EventName"][eventIndex];
					float GameTime = events["GameTime"][eventIndex].AsFloat;
					string EventTime = events["EventTime"][eventIndex];
					string Position = events["Position"][eventIndex];

					// The position text is split back into x, y and z; x stays negated as stored,
					// since no flip happens here.
					string[] positionArray = Position.Split(',');
					Vector3 newPosition = new Vector3(float.Parse(positionArray[0]), float.Parse(positionArray[1]), float.Parse(positionArray[2]));


					var FilterKeys = events["Extra"][eventIndex]["FK"];
					var FilterValues = events["Extra"][eventIndex]["FV"];
					var InfoKeys = events["Extra"][eventIndex]["IK"];
					var InfoValues = events["Extra"][eventIndex]["IV"];

					Dictionary<string, string> filters = new Dictionary<string, string>();
					Dictionary<string, float> info = new Dictionary<string, float>();

					for (int filterKeyIndex = 0; filterKeyIndex < FilterKeys.Count; filterKeyIndex++)
					{
						// Filter keys and values are paired by index; a key repeated within one
						// event throws from Dictionary.Add.
						filters.Add((string)FilterKeys[filterKeyIndex], (string)FilterValues[filterKeyIndex]);
					}

					for (int infoKeyIndex = 0; infoKeyIndex < InfoKeys.Count; infoKeyIndex++)
					{
						info.Add((string)InfoKeys[infoKeyIndex], InfoValues[infoKeyIndex].AsFloat);
					}

					// Unlike registerEvent, this passes the stored EventTime on to EventClass.
					sceneData.addEventToScene(new EventClass(EventName, newPosition, info, filters, GameTime, EventTime));

				}
				tempData.sceneData.Add(sceneData);
			}
			return tempData;
		}
		//gets the data from the file
		private static List<SessionData> readFile(string analyticsFile, string analyticsFileBack)
		{
			// Returns every pending session, one entry per session token; on an error the sessions
			// gathered so far are returned.
			List<SessionData> sessionData = new List<SessionData>();
			try
			{
				// The main file's lines, if it exists, are appended to the backup and the main file
				// is deleted. All parsing then reads the backup, which holds every line not yet
				// confirmed by the server.
				string[] datafile = new string[0];
				lock (fileLock)
				{
					if (File.Exists(analyticsFile))
						datafile = File.ReadAllLines(analyticsFile);
					//move all contents to analytics_back file
					try
					{

						// Opening the backup in append mode creates it if absent, so the later
						// read finds a file even on the first run. If this write fails, the main
						// file is not deleted and its lines are read again next time.
						using (var fileB = new StreamWriter(analyticsFileBack, true))
						{
							for (int i = 0; i < datafile.Length; i++)
							{
								fileB.WriteLine(datafile[i]);
							}
							//delete analytics file which now has 0 elements
							File.Delete(analyticsFile);
						}
					}
					catch (Exception e)
					{
						Utils.SetLogs("Error in saving persisted data to backup file: " + e.Message, DataCollector.LogLevel.Error);
					}
				}

				//get data from back file for analytics
				datafile = File.ReadAllLines(analyticsFileBack);

				// The backup is read outside fileLock, since writeToFile only appends to the main
				// file. A line that fails to parse throws to the outer catch, which returns the
				// sessions gathered from the lines before it.
				for (int i = 0; i < datafile.Length; i++)
				{
					SessionData tempData = convertFromString(datafile[i]);

					int index = 0;
					for (; index < sessionData.Count; index++)
					{
						// Lines with the same session token merge into one entry: their scene
						// lists are concatenated, and the first line's start time, location and
						// connection are kept. Scenes are not merged by scene token.
						if (sessionData[index].sessionToken == tempData.sessionToken)
						{
							sessionData[index].sceneData.AddRange(tempData.sceneData);
							break;
						}
					}
					if (index == sessionData.Count)
					{
						sessionData.Add(tempData);
					}
				}
				return sessionData;
			}
			catch(Exception e){
				Utils.SetLogs("Error in reading persisted data: " + e.Message, DataCollector.LogLevel.Error);
				return sessionData;
			}
		}
		//get sessionKey from Player Prefs if a new session is detected, create new.
		public static string[] GetSessionID()
		{
			// Returns the session GUID and its start time in seconds, both as strings. The stored
			// session is reused while at most 600 seconds have passed since it started, and the
			// stored time is not updated on reuse, so the window runs from the session start. For
			// example a stored time of 1000 with now 1500 reuses it, while now 1700 creates a new
			// GUID with time 1700 and saves both to PlayerPrefs.
			var sessionTimeBase = new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);
			long timeNow = (long)(DateTime.UtcNow - sessionTimeBase).TotalSeconds;

			string sessionKey = "";
			string sessionTime = "";
			long oldSessionTime = 0;

			// A missing key or a missing time both start a new session, just as an expired one
			// does.
			if (PlayerPrefs.HasKey(Config.PLAYERPERF_KEY))
			{
				if (PlayerPrefs.HasKey(Config.PLAYERPERF_TIME))
				{
					oldSessionTime = long.Parse(PlayerPrefs.GetString(Config.PLAYERPERF_TIME));
					//if time has not been exceeded
					if (timeNow - oldSessionTime <= 600)
					{
						sessionKey = PlayerPrefs.GetString(Config.PLAYERPERF_KEY);
						sessionTime = oldSessionTime + "";
					}
					//else create new session ID and replace old one
					else
					{
						sessionTime = timeNow + "";
						sessionKey = Guid.NewGuid().ToString();

						PlayerPrefs.SetString(Config.PLAYERPERF_KEY, sessionKey);
						PlayerPrefs.SetString(Config.PLAYERPERF_TIME, "" + timeNow);
						PlayerPrefs.Save();
					}
				}
				else
				{
					sessionTime = timeNow + "";
					sessionKey = Guid.NewGuid().ToString();

					PlayerPrefs.SetString(Config.PLAYERPERF_KEY, sessionKey);
					PlayerPrefs.SetString(Config.PLAYERPERF_TIME, "" + timeNow);
					PlayerPrefs.Save();
				}
			}
			else
			{
				sessionTime = timeNow + "";
				sessionKey = Guid.NewGuid().ToString();

				PlayerPrefs.SetString(Config.PLAYERPERF_KEY, sessionKey);
				PlayerPrefs.SetString(Config.PLAYERPERF_TIME, "" + timeNow);
				PlayerPrefs.Save();
			}
			return new string[] { sessionKey, sessionTime };
		}

		/// <summary>
		/// Sends all pending data in one POST on a worker thread. Every call resends everything in
		/// the backup file, and the backup is deleted only on a 200 reply or when an error reply
		/// asks for it, so data from a failed send goes out again on the next call.
		/// </summary>
		public static void postDataToServer()
		{
			string analyticsFile = Application.persistentDataPath + "/" + Config.FILE;
			string analyticsFileBack = Application.persistentDataPath + "/" + Config.FILE_BACKUP;

			//read the appFile and move it to the backup if it exists
			Thread postDataToServerThread = new Thread(() =>
			{
				// As in writeToFile, numbers are read and written with '.'.
				Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

				List<SessionData> sessionData = readFile(analyticsFile, analyticsFileBack);

				// AppId is inserted without quotes, so the value set in Init appears in the JSON
				// as a raw value.
				string result = "{\"AppId\":" + AnalyticsManager.appId;
				// Each field starts with its own comma, so either token may be absent.
				if (DeviceData.token.Length > 0)
				{
					result += ",\"DeviceToken\":\"" + DeviceData.token + "\"";
				}
				if(DeviceData.appDeviceToken.Length > 0)
				{
					result += ",\"AppDeviceToken\":\"" + DeviceData.appDeviceToken + "\"";
				}
				result += ",\"Version\":\"" + versionNo + "\",\"AppToken\":\"" + appToken + "\", \"Sessions\":[";
				// Each session gets its own braces here; with no pending data the request still
				// goes out with an empty Sessions array.
				for (int sessionIndex = 0; sessionIndex < sessionData.Count; sessionIndex++)
				{
					result += "{" + convertToString(sessionData[sessionIndex]) + "},";
				}
				if (result[result.Length - 1] == ',')
					result = result.Substring(0, result.Length - 1);
				result += "]}";
				try
				{

					var request = (HttpWebRequest)WebRequest.Create(Config.ANALYTICS_URL);
					request.Method = "POST";
					request.ContentType = "application/json";
					using (var streamWriter = new StreamWriter(request.GetRequestStream()))
					{
						streamWriter.Write(result);
						streamWriter.Flush();
						streamWriter.Close();
					}

					// HttpWebRequest throws a WebException for error status codes, so those
					// replies reach the catch below.
					var response = (HttpWebResponse)request.GetResponse();
					if (response.StatusCode == HttpStatusCode.OK)
					{
						Utils.SetLogs("Analytics Data Successfully send",DataCollector.LogLevel.Debug);
						response.Close();
						File.Delete(analyticsFileBack);
						
					}
					else
					{
						//there is a response from the server, but it did not revieve the packet
						//do not delete the file in this case if it exists
						response.Close();
					}

				}
				catch (WebException e){
						// The server may ask for the file to be deleted; the error message is logged 
					if (e.Response == null)
					{
						// Without a response, as when the host cannot be reached, the backup file
						// stays for the next call.
						Utils.SetLogs("Error in sending Analytics Data to server: " + e.Message, DataCollector.LogLevel.Warning);
						return;
					}
					using (Stream stream = e.Response.GetResponseStream())
					using (StreamReader sr = new StreamReader(stream))
					{

						String tempRes = sr.ReadToEnd();
						JSONNode jobj = JSON.Parse(tempRes);
						if(jobj == null)
							Utils.SetLogs("Error in sending Analytics Data to server: " + e.Message, DataCollector.LogLevel.Warning);
						else
						{
							// A delete field that is missing or not true leaves the backup in
							// place; a message field, when present, replaces the exception text in
							// the log.
							if (jobj["delete"] != null && jobj["delete"].AsBool )
							{
								File.Delete(analyticsFileBack);
							}
							if(jobj["message"] != null)
								Utils.SetLogs("Error in sending Analytics Data to server: " + (string)jobj["message"], DataCollector.LogLevel.Warning);
							else	
								Utils.SetLogs("Error in sending Analytics Data to server: " + e.Message, DataCollector.LogLevel.Warning);
						}
					}	
				}
				catch (Exception e){
					Utils.SetLogs("Error in sending Analytics Data to server: " + e.Message, DataCollector.LogLevel.Warning);
					}


			});
			postDataToServerThread.Start();
		}

	}

	/// <summary>
	/// Static settings: the POST address, the names of the main and backup files under
	/// Application.persistentDataPath, and the PlayerPrefs keys for the session id and its start
	/// time.
	/// </summary>
	public class Config
	{
		public static string OWNER = "analytics.example";
		public static string OWNER_NAME = "Garvavan";
		public static string ANALYTICS_URL = "https://analytics.example/apiv1/registerData/";

		public static string FILE = OWNER_NAME + "_analytics";
		public static string FILE_BACKUP = OWNER_NAME + "_analytics_back";
		public static string PLAYERPERF_KEY = OWNER_NAME + "SessionId";
		public static string PLAYERPERF_TIME = OWNER_NAME + "SessionTime";
	}
}
