/*
 * Collects device data for ad requests and formats it as a JSON fragment. A single Device is
 * created through GetInstance. On iOS the constructor reads the connection type, user agent and
 * advertising ID from native calls. On Android the first GetJavaObject call schedules creation of
 * a Java helper on the UI thread, which then fills the static fields through SetDevice. Coroutines
 * poll for the Android advertising ID and read one location fix, and GetJson turns whatever has
 * been gathered into a "device" member, leaving out empty values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace PridaDex
{
    public class Device
    {
        /// <summary>
        /// Every value is a static string, empty until read; GetJson leaves out empty ones.
        /// </summary>
        static string connectionType = "";
        static string osv = "";
        static string model = "";
        static string language = "";
        static string carrier = "";
        static string height = "";
        static string width = "";
        static string ua = "";
        static string density = "";
        /// <summary>
        /// -1 marks a location that was never read; GetJson writes a location once an accuracy, never
        /// negative, has been read.
        /// </summary>
        static float latitude = -1f;
        static float longitude = -1f;
        static float accuracy = -1f;
        /// <summary>
        /// Each key must be added at most once, since Dictionary.Add throws on a repeated key.
        /// </summary>
        static Dictionary<string, string> deviceId = new Dictionary<string, string>();

        static Device instance;
        /// <summary>
        /// Null until the UI-thread callback in GetJavaObject has run.
        /// </summary>
        AndroidJavaObject javaObj = null;

        private Device()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                connectionType = SdkLink._getConnectionType();
                ua = SdkLink._getUserAgent();
                deviceId.Add("ida", SdkLink._getPhoneAdId());
                deviceId.Add("limitAdTracking", "" + SdkLink._getPhoneLimitAdTracking());
            }
        }

        /// <summary>
        /// Runs on the Android UI thread right after the helper is created. Every value comes from
        /// a Java call; height and width are turned into strings, and ppi is written with '.' as
        /// the decimal mark.
        /// </summary>
        private void SetDevice()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                connectionType =  GetJavaObject().Call<string>("getConnectionType");
                osv = GetJavaObject().Call<string>("getOsv");
                model = GetJavaObject().Call<string>("getManufactureModel");
                language = GetJavaObject().Call<string>("getDisplayLanguage");
                carrier = GetJavaObject().Call<string>("getCarrier");
                height = "" + GetJavaObject().Call<int>("getH");
                width = "" + GetJavaObject().Call<int>("getW");
                ua = GetJavaObject().Call<string>("getUseragent");
                density = GetJavaObject().Call<float>("getPpi").ToString(CultureInfo.InvariantCulture);
            }
        }

        public static Device GetInstance()
        {
            if (instance == null)
            {
                instance = new Device();
            }
            return instance;
        }

        public static Dictionary<string, string> GetDeviceId()
        {
            return deviceId;
        }

        /// <summary>
        /// Adds gpid and limitAdTracking only when the helper exists and returns a non-empty ID;
        /// limitAdTracking is "1" when getsDeviceTracking returns true.
        /// </summary>
        void getAdvertisingIdPlugin()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                if (GetJavaObject() != null)
                {
                    string id = GetJavaObject().Call<string>("getDeviceId");
                    bool isDeviceTracking = GetJavaObject().Call<bool>("getsDeviceTracking");

                    if (id.Length > 0)
                    {
                        deviceId.Add("gpid", id);
                        if (isDeviceTracking)
                            deviceId.Add("limitAdTracking", "1");
                        else
                            deviceId.Add("limitAdTracking", "0");
                    }
                }
            }
        }

        /// <summary>
        /// Retries every 0.2 s until gpid is stored. While the helper is not yet created,
        /// GetJavaObject returns null and nothing is added, so the loop keeps polling; it also
        /// keeps polling while the returned ID is empty.
        /// </summary>
        public IEnumerator GetAdvertisingId()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                while (!deviceId.ContainsKey("gpid"))
                {
                    getAdvertisingIdPlugin();
                    float timeNow = Time.realtimeSinceStartup;
                    while (Time.realtimeSinceStartup - timeNow < 0.2f)
                    {
                        yield return 0;
                    }
                }
            }
        }

        public IEnumerator GetDeviceLocation()
        {
            // Ends at once when location services are off. Otherwise it waits up to 20 one-second
            // intervals for the service to start, stopping it on timeout, then reads one fix and
            // stops the service. On failure the fields keep -1.
            if (!Input.location.isEnabledByUser)
            { yield break; }

            // Start service before querying location
            Input.location.Start();

            // Wait until service initializes
            int maxWait = 20;
            while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0)
            {
                float timeNow = Time.realtimeSinceStartup;
                while (Time.realtimeSinceStartup - timeNow < 1f)
                {
                    yield return 0;
                }
                maxWait--;
            }

            // Service didn't initialize in 20 seconds
            if (maxWait < 1)
            { Input.location.Stop(); yield break; }

            // Connection has failed
            if (Input.location.status == LocationServiceStatus.Failed)
            { yield break; }

            // Access granted and location value could be retrieved
            latitude = Input.location.lastData.latitude;
            longitude = Input.location.lastData.longitude;
            accuracy = Input.location.lastData.horizontalAccuracy;

            // Stop service if there is no need to query location updates continuously
            Input.location.Stop();
        }

        /// <summary>
        /// Off Android it always returns null. On Android it returns null, and schedules another
        /// creation on the UI thread, on every call made before the callback has stored javaObj;
        /// only later calls return the helper.
        /// </summary>
        AndroidJavaObject GetJavaObject()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                if (javaObj == null)
                {
                    AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                    AndroidJavaClass jc = new AndroidJavaClass("com.dravozo.pridadex.Device");
                    obj_Activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                    {
                        javaObj = jc.CallStatic<AndroidJavaObject>("getInstance", obj_Activity);
                        SetDevice();
                    }));
                }
                else {
                    return javaObj;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a flat JSON object with every value quoted, e.g.
        /// {"gpid":"x","limitAdTracking":"0"}. Each pair is written with a trailing comma, and the
        /// last comma is cut before the closing brace. An empty dictionary gives an empty string,
        /// not {}.
        /// </summary>
        string dictionaryToJson(Dictionary<string, string> dictionary)
        {
            string json = "";
            string[] keyArr = dictionary.Keys.ToArray<string>();
            if (keyArr.Length!=0) { 
                json = "{";
            }
            for (int i = 0; i < keyArr.Length; i++)
            {
                json = json + "\"" + keyArr[i] + "\":\"" + dictionary[keyArr[i]] + "\",";
            }
            if (keyArr.Length != 0)
            {
                json = json.Substring(0, json.Length - 1);
                json += "}";
            }
            return json;
        }

        /// <summary>
        /// Returns a fragment, not a whole object: "device":{...} with no outer braces, ready to
        /// sit inside a larger JSON object, or an empty string when nothing is known. h, w and ppi
        /// are written as bare numbers and the rest as quoted strings.
        /// </summary>
        public string GetJson()
        {
            string json = "";
            if (connectionType.Length>0) {
                json = json + "\"" + "connectionType" + "\":\"" + connectionType + "\",";
            }
            if (osv.Length > 0)
            {
                json = json + "\"" + "osv" + "\":\"" + osv + "\",";
            }
            if (model.Length > 0)
            {
                json = json + "\"" + "model" + "\":\"" + model + "\",";
            }
            if (language.Length > 0)
            {
                json = json + "\"" + "language" + "\":\"" + language + "\",";
            }
            if (carrier.Length > 0)
            {
                json = json + "\"" + "carrier" + "\":\"" + carrier + "\",";
            }
            if (height.Length > 0)
            {
                json = json + "\"" + "h" + "\":" + height + ",";
            }
            if (width.Length > 0)
            {
                json = json + "\"" + "w" + "\":" + width + ",";
            }
            if (density.Length > 0)
            {
                json = json + "\"" + "ppi" + "\":" + density + ",";
            }
            if (ua.Length > 0)
            {
                json = json + "\"" + "ua" + "\":\"" + ua + "\",";
            }
            string deviceJson = dictionaryToJson(deviceId);
            if (deviceJson.Length > 0)
            {
                json = json + "\"" + "deviceId" + "\":" + deviceJson + ",";
            }
            if (accuracy >= 0)
            {
                // Floats are written with '.' whatever the device's language, as JSON numbers need.
                string location = "" + "\"" + "latitude" + "\":" + latitude.ToString(CultureInfo.InvariantCulture) + ",";
                location = location + "\"" + "longitude" + "\":" + longitude.ToString(CultureInfo.InvariantCulture) + ",";
                location = location + "\"" + "accuracy" + "\":" + accuracy.ToString(CultureInfo.InvariantCulture) + "";
                json = json + "\"" + "location" + "\":" + "{" + location + "" + "},";
            }
            // Drops the trailing comma left by the last member.
            if (json.Length > 0)
            {
                json = json.Substring(0, json.Length - 1);
            }
            if (json.Length > 0)
            {
                json = "\"" + "device" + "\":" + "{" + json + "" + "}";
            }
            return json;
        }
    }
}
