/*
 * Static helpers for Unity ad code. Some hand work to a native Java class on Android or to SdkLink
 * on iOS, some make outbound HTTP calls, and the rest assemble the ad request JSON, test viewport
 * visibility, wrap text and manage a video cache folder. Tracking hits go through MakeRequest,
 * which stamps the URL, then RequestToUrl, which sends it on a new thread so the caller never
 * waits. OpenUrl, SetLogs and RequestToUrl read the shared static fields at the end of the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using UnityEngine;
using System.IO;
using System.Globalization;

namespace PridaDex
{
    public class Utils
    {
        /// <summary>
        /// Converts GIF bytes to PNG bytes in native code: on Android a static getBitmap call on a
        /// Java class, on iOS SdkLink.GetPngFromGif. Every other platform, the editor included,
        /// gets null, so callers must handle null.
        /// </summary>
        public static byte[] ChangeGifToPng(byte[] inputGif)
        {
            byte[] outputPng;
            if (UnityEngine.Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaClass unity_main_activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject main_activity_object = unity_main_activity.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaClass java_class = new AndroidJavaClass("com.vadrnet.unitysdk.MainActivity");
                outputPng = java_class.CallStatic<byte[]>("getBitmap", inputGif);
                return outputPng;
            }
            else if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                outputPng = SdkLink.GetPngFromGif(inputGif);
                return outputPng;
            }
            return null;
        }

        /// <summary>
        /// Returns the world positions of the four corner markers under the ad unit's Background
        /// child, ordered BottomLeft, BottomRight, TopLeft, TopRight. Every descendant named
        /// InvisibleBox is searched, and a later match overwrites an earlier one. A corner that is
        /// never found stays Vector3.zero. Background must exist, because Find returns null and the
        /// next call would throw.
        /// </summary>
        public static Vector3[] CornerPoints(GameObject adUnit)
        {
            Vector3[] points = new Vector3[4];
            Transform[] transforms = adUnit.transform.Find("Background").GetComponentsInChildren<Transform>();
            foreach (Transform trans in transforms)
            {
                if (trans.gameObject.name == "InvisibleBox")
                {
                    Transform[] boxTransforms = trans.gameObject.GetComponentsInChildren<Transform>();
                    foreach (Transform boxTransform in boxTransforms)
                    {
                        if (boxTransform.gameObject.name == "BottomLeft")
                        {
                            points[0] = boxTransform.position;
                        }

                        if (boxTransform.gameObject.name == "BottomRight")
                        {
                            points[1] = boxTransform.position;
                        }

                        if (boxTransform.gameObject.name == "TopLeft")
                        {
                            points[2] = boxTransform.position;
                        }

                        if (boxTransform.gameObject.name == "TopRight")
                        {
                            points[3] = boxTransform.position;
                        }
                    }
                }
            }
            return points;
        }


        /// <summary>
        /// Follows 301, 302, 303 and 307 redirects by hand and returns the final URL. It returns ""
        /// when the final status is above 400, on a non-timeout network error or on a Location that
        /// is empty or not a URL, and returns the last URL reached on a timeout.
        /// </summary>
        public static string DetectRedirect(string url)
        {
            if (url.Contains("market://"))
            {
                return url;
            }

            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.AllowAutoRedirect = false;
                request.Timeout = 1200;
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                // Requests to 'market://' links fail, so they are returned as they are.
                while (response.StatusCode == HttpStatusCode.Redirect || response.StatusCode == HttpStatusCode.Moved
                    || response.StatusCode == HttpStatusCode.RedirectMethod || response.StatusCode == HttpStatusCode.TemporaryRedirect)
                {
                    // The root is taken from the URL just requested, before url is overwritten
                    // with the Location, so a relative Location resolves against the hop that
                    // returned it and not against the first URL.
                    var uriObject = new Uri(url);
                    // Root is scheme, host and port, so a relative Location stays on the same server.
                    string rootUrl = uriObject.GetLeftPart(UriPartial.Authority);
                    url = response.GetResponseHeader("Location");
                    response.Close();
                    // Only a Location starting with '/' is made absolute; any other value is
                    // requested as given.
                    if (url[0] == '/')
                    {
                        url = rootUrl + url;
                    }
                    if (url.Contains("market://"))
                    {
                        return url;
                    }

                    request = WebRequest.Create(url) as HttpWebRequest;
                    request.AllowAutoRedirect = false;
                    request.Timeout = 1200;
                    response = request.GetResponse() as HttpWebResponse;
                }

                HttpStatusCode status = response.StatusCode;
                response.Close();
                // GetResponse in .NET throws a WebException for most 4xx and 5xx replies, so those
                // usually end in the catch below rather than here.
                if (status > HttpStatusCode.BadRequest)
                {
                    return "";
                }

                return url;
            }
            catch (WebException webException)
            {
                Debug.Log(webException.Message);

                // By this point url already holds the hop that timed out, so that is the URL
                // returned.
                if (webException.Status == WebExceptionStatus.Timeout)
                {
                    return url;
                }

                return "";
            }
            catch (Exception exception)
            {
                Debug.Log(exception.Message);
                return "";
            }
        }

        /// <summary>
        /// Each call starts its own thread, so this returns at once and the requests may finish in
        /// any order.
        /// </summary>
        public static void MakeRequest(List<string> urlList)
        {
            for (int i = 0; i < urlList.Count; i++)
            {
                MakeRequest(urlList[i]);
            }
        }

        public static void MakeRequest(string url)
        {
            // Every $TS becomes the current Unix time in whole milliseconds; one second after the
            // epoch gives 1000.
            if (url.Contains("$TS"))
            {
                var time = (Int64)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalMilliseconds;
                url = url.Replace("$TS", time.ToString());
            }

            RequestToUrl(url);

        }

        /// <summary>
        /// Sends a GET on a new thread and returns without waiting. A 200 ends the thread; any
        /// other status waits one second and retries. Because count rises both per attempt and on
        /// the non-200 branch, there are at most three attempts (count goes 1 to 2, 3 to 4, 5 to
        /// 6). A WebException, which covers timeouts after timeOut ms and error statuses, is logged
        /// as a warning and ends the thread without a retry.
        /// </summary>
        private static void RequestToUrl(string url)
        {
            System.Threading.Thread thread = new System.Threading.Thread(delegate()
            {
                int count = 0;
                while (count < 5)
                {
                    try
                    {
                        count++;
                        HttpWebRequest request = HttpWebRequest.Create(url) as HttpWebRequest;
                        request.Method = "GET";
                        request.Timeout = timeOut;
                        HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            response.Close();
                            return;
                        }
                        else
                        {
                            count++;
                            response.Close();
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    catch (WebException webException)
                    {
                        Utils.SetLogs("Error in fetching ad: " + webException.Message, CentralAdManager.LogLevel.Warning);
                        return;
                    }
                }
            });

            thread.Start();
        }

        /// <summary>
        /// Builds the request body by concatenation: a test flag of "1" or "0", then request_id,
        /// the device and user fragments and the adRequest member, each only when non-empty. Device
        /// and user JSON are pasted in as members of the outer object, so they must be name-value
        /// fragments. Every part ends in a comma, and the last comma is cut before the closing
        /// brace. With test true, requestId "r1" and everything else empty, the result is
        /// {"test":"1","request_id": "r1"}. String arguments must be non-null.
        /// </summary>
        public static string GetAdRequestJson(string adType, Boolean test, string adUnitId, double aspectRatio, string requestId, string bundleId)
        {
            Device device = Device.GetInstance();
            string deviceJson = device.GetJson();

            string userJson = User.GetJson();

            string adRequestJson = makeAdRequestJson(adType, adUnitId, aspectRatio, bundleId);

            string jsonRequest = "{\"test\":";
            if (test)
                jsonRequest += "\"1\",";
            else
                jsonRequest += "\"0\",";

            if (requestId.Length > 0)
            {
                jsonRequest += "\"request_id\": \"" + requestId + "\",";
            }

            if (deviceJson.Length > 0)
            {
                jsonRequest += deviceJson + ",";
            }

            if (userJson.Length > 0)
            {
                jsonRequest += userJson + ",";
            }

            if (adRequestJson.Length > 0)
            {
                jsonRequest += adRequestJson + ",";
            }

            // Always true, since the string starts with the test flag.
            if (jsonRequest.Length > 0)
            {
                jsonRequest = jsonRequest.Substring(0, jsonRequest.Length - 1);
                jsonRequest += "}";
            }

            return jsonRequest;
        }

        /// <summary>
        /// Returns the "adRequest" member, holding adType, adUnitId and bundleId when non-empty and
        /// aspectRatio when above zero, each as a quoted string. With nothing to include it returns
        /// "", and the caller then leaves the member out. For example, adType "video" with ratio
        /// 1.5 and the other two empty gives "adRequest": {"adType":"video","aspectRatio":"1.5"}.
        /// </summary>
        private static string makeAdRequestJson(string adType, string adUnitId, double aspectRatio, string bundleId)
        {
            string json = "";

            if (adType.Length > 0)
            {
                json += "\"adType\":\"" + adType + "\",";
            }

            if (adUnitId.Length > 0)
            {
                json += "\"adUnitId\":\"" + adUnitId + "\",";
            }

            // The ratio is written with '.' whatever the device's language.
            if (aspectRatio > 0)
            {
                json += "\"aspectRatio\":\"" + aspectRatio.ToString(CultureInfo.InvariantCulture) + "\",";
            }

            if (bundleId.Length > 0)
            {
                json += "\"bundleId\":\"" + bundleId + "\",";
            }

            if (json.Length > 0)
            {
                json = json.Substring(0, json.Length - 1);
                json = "\"adRequest\": {" + json + "}";
            }

            return json;
        }

        /// <summary>
        /// True when the point is in view of any Camera on an active transform under cameraUsed,
        /// its own object included. WorldToViewportPoint must give z above zero, meaning the point
        /// is in front, and x and y inside the unit Rect. A viewport result of (0.5, 0.5, 3) counts
        /// as on screen; (0.5, 0.5, -2) lies behind the camera. cameraUsed is asked on its own only
        /// when no active transform carried a Camera.
        /// </summary>
        public static Boolean IsPointOnScreen(Camera cameraUsed, Vector3 point)
        {
            Transform[] cameraTransforms = cameraUsed.gameObject.GetComponentsInChildren<Transform>(false);
            Boolean cameraFound = false;
            if (cameraTransforms.Length > 0)
            {
                for (int i = 0; i < cameraTransforms.Length; i++)
                {
                    Transform trans = cameraTransforms[i];
                    Camera camera = trans.gameObject.GetComponent<Camera>();
                    if (camera != null)
                    {
                        Vector3 viewPos = camera.WorldToViewportPoint(point);
                        if ((viewPos.z > 0) && new Rect(0, 0, 1, 1).Contains(viewPos))
                        {
                            return true;
                        }
                        cameraFound = true;
                    }
                }
            }

            if (cameraFound == false)
            {
                Vector3 viewpoint = cameraUsed.WorldToViewportPoint(point);
                if ((viewpoint.z > 0) && new Rect(0, 0, 1, 1).Contains(viewpoint))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares the enum's underlying values: a message prints when its level is not below
        /// logLevel, so with the default Warning any lower-valued level is dropped.
        /// </summary>
        public static void SetLogs(String message, CentralAdManager.LogLevel level)
        {
            if (Utils.logLevel <= level)
            {
                Debug.Log(message);
            }
        }

        /// <summary>
        /// An empty url does nothing, and outside VR mode Application.OpenURL handles it. In VR
        /// mode on Android, store links go to DisplayPlayStore on the manager object. Other links
        /// go to the Java click method, as do store links when the manager or its
        /// ObjectsManagerBase component is missing. On iOS the manager's DisplayiOSWebview shows
        /// the page, or only a warning is logged. Other platforms in VR mode do nothing.
        /// </summary>
        public static void OpenUrl(string url, bool vrEnabled)
        {
            if (url.Length > 0)
            {
                if (!vrEnabled)
                {
                    Application.OpenURL(url);
                }
                else
                {
                    if (UnityEngine.Application.platform == RuntimePlatform.Android)
                    {
                        if (url.Contains("play.google.com") || url.Contains("market://"))
                        {
                            // The manager is found by its scene name, OWNER_NAME followed by
                            // "AdManager", so renaming that object sends store links to the Java
                            // path instead.
                            GameObject managerObject = GameObject.Find(OWNER_NAME + "AdManager");
                            if (managerObject == null)
                            {
                                Utils.SetLogs("Ad Manager not found. Did you changed the name?", CentralAdManager.LogLevel.Warning);
                            }
                            else
                            {
                                ObjectsManagerBase obm = managerObject.GetComponent<ObjectsManagerBase>();
                                if (obm != null)
                                {
                                    obm.DisplayPlayStore(url);
                                    return;
                                }
                            }
                        }

                        Debug.Log("Opening webview now");

                        AndroidJavaClass unity_main_activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                        AndroidJavaObject main_activity_object = unity_main_activity.GetStatic<AndroidJavaObject>("currentActivity");

                        AndroidJavaClass java_class = new AndroidJavaClass("com.vadrnet.unitysdk.MainActivity");

                        // Android view work must run on its UI thread, so the click is posted
                        // there with runOnUiThread rather than run on Unity's thread.
                        main_activity_object.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                            {
                                java_class.CallStatic("click", main_activity_object, url);
                            }));
                    }
                    else if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        GameObject managerObject = GameObject.Find(OWNER_NAME + "AdManager");
                        if (managerObject == null)
                        {
                            Utils.SetLogs("Ad Manager not found. Did you changed the name?", CentralAdManager.LogLevel.Warning);
                        }
                        else
                        {
                            ObjectsManagerBase obm = managerObject.GetComponent<ObjectsManagerBase>();
                            if (obm != null)
                            {
                                obm.DisplayiOSWebview(url);
                            }
                            else
                            {
                            }
                        }
                    }
                    else
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Word-wraps text into at most numberOfLines lines. Paragraphs split on '\n' and words on
        /// single spaces. A line breaks before a word when that word's length plus the current
        /// line, trailing spaces included, exceeds numberOfChars, and each break adds lineIndent.
        /// Once the lines run out, the text is cut and paraEnding is appended. For "aa bb cc" at 5
        /// chars: "aa ", then "aa bb " since 2+3 is not over 5, then cc makes 2+6 = 8, which breaks
        /// the line. With 2 lines the result is "aa bb \ncc "; with 1 line it is "aa bb \n" plus
        /// lineIndent plus paraEnding.
        /// </summary>
        public static String ParagraphString(string inputString, int numberOfChars, int numberOfLines, string lineIndent = "", string paraEnding = "")
        {
            int lineCount = 0;

            string paraString = "";

            string[] parasList = inputString.Split('\n');
            for (int i = 0; i < parasList.Length; i++)
            {
                string[] wordsList = parasList[i].Split(' ');

                string lineString = "";
                string printString = "";
                for (int j = 0; j < wordsList.Length; j++)
                {
                    if (lineCount < numberOfLines)
                    {
                        string word = wordsList[j];

                        if (word.Length + printString.Length > numberOfChars)
                        {
                            lineString += printString + "\n" + lineIndent;
                            lineCount++;
                            printString = "";
                        }
                        printString += word + " ";
                    }
                    else
                    {
                        break;
                    }
                }

                if (lineCount < numberOfLines)
                {
                    lineString += printString;
                    lineCount++;

                    if (i == parasList.Length - 1)
                        paraString += lineString;
                    else
                        paraString += lineString + "\n";
                }
                else
                {
                    paraString += lineString + paraEnding;
                    break;
                }
            }

            return paraString;
        }

        /// <summary>
        /// Returns the folder for downloaded videos. Android gets the path from the Java class, iOS
        /// uses a VrVideoAds folder in the SdkLink cache directory, and other platforms use
        /// VrVideoAds relative to the working directory. A missing folder is created. An existing
        /// folder holding more than five files is emptied entirely: six files are all deleted,
        /// while five are kept. Subfolders are left alone.
        /// </summary>
        public static string GetPath()
        {
            string path = "";

            if (UnityEngine.Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaClass unity_main_activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject main_activity_object = unity_main_activity.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaClass java_class = new AndroidJavaClass("com.vadrnet.unitysdk.MainActivity");
                path = java_class.CallStatic<string>("getVideoFilePath");
            }
            else if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                path = SdkLink._getChacheDirectoryString() + "/VrVideoAds/";
            }
            else
            {
                path = "VrVideoAds/";
            }

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            else
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                FileInfo[] files = dir.GetFiles();
                if (files.Length > 5)
                {
                    foreach (FileInfo file in files)
                    {
                        File.Delete(file.FullName);
                    }
                }
            }

            return path;
        }

        public static string OWNER = "vadrnet.com";
        /// <summary>
        /// OpenUrl looks up the manager object by this prefix plus "AdManager".
        /// </summary>
        public static string OWNER_NAME = "Garvavan";
        public static string AD_FETCH_URL = "http://vadrnet.com/getad/v1/";
        /// <summary>
        /// Threshold for SetLogs; messages ranked below it are dropped.
        /// </summary>
        public static CentralAdManager.LogLevel logLevel = CentralAdManager.LogLevel.Warning;
        /// <summary>
        /// Timeout in milliseconds for each RequestToUrl attempt.
        /// </summary>
        private static int timeOut = 10000;
    }
}
