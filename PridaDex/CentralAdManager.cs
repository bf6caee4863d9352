/*
 * Drives 3D ad units placed in a Unity scene. Units are registered with their impression and click
 * child objects, and every 0.2 s a coroutine checks each rendered unit for visibility. For those
 * units it sends impressions, plays or pauses at most one video unit, and runs gaze-to-click with
 * a progress bar. Touch clicks are checked every frame while VR is off. The same object posts ad
 * requests as JSON and runs a static queue of coroutines from Update, so other threads can hand
 * work to the main thread through Enqueue. Static setters store user targeting values on User.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.IO;

namespace PridaDex
{
    public class CentralAdManager : MonoBehaviour
    {
        public enum LogLevel { Debug=1, Info=2, Warning=3, Error=4 };
        /// <summary>
        /// Index in adUnitsInGame of the unit the gaze ray rests on, or -1 when there is none; a
        /// change of index restarts the click timer.
        /// </summary>
        private int underClickObject = -1;
        /// <summary>
        /// Index of the one video unit allowed to play, or -1 while no unit holds that slot.
        /// </summary>
        private int videoPlayerObject = -1;
        /// <summary>
        /// Both limits are multiplied by a unit's x–z scale diagonal, so larger units count as
        /// visible or clickable from farther away.
        /// </summary>
        private int MAX_IMPRESSION_DISTANCE = 70;
        private int MAX_CLICK_DISTANCE = 50;
        /// <summary>
        /// Element 0 is the child path of the impression object and element 1 that of the click
        /// object; both are looked up with Transform.Find.
        /// </summary>
        private string[] inAppStillName = { "Background", "Background" };
        private string[] inAppVideoName = { "Background", "Background/VideoClick" };
        private string[] nativeName = { "Background", "Background" };
        /// <summary>
        /// Set by the first Awake; the static Enqueue(Action) relies on it.
        /// </summary>
        private static CentralAdManager _instance;

        public LogLevel logLevel = LogLevel.Warning;
        private List<AdUnit> adUnitsInGame;
        private Camera mainGameCamera = null;
        private float clickBeginTime;
        public VastParser interstitialVast;
        private GameObject progressBarNew = null;

        public bool flagInterstitialDownload { get; set; }
        public bool flagInterstitialLoaded { get; set; }
        public object a;

        public bool test = false;
        public bool vrEnabled = false;

        private Device device;
        private String bundleId;

        void Awake()
        {
            // Keeps only the first manager: a later copy destroys its own GameObject and does not
            // register itself.
            if (_instance != null)
            {
                Destroy(gameObject); return;
            }
            _instance = this;
        }

        // Use this for initialization
        void Start()
        {
            init();
        }

        // Update is called once per frame
        void Update()
        {
            if (!vrEnabled)
            {
                checkTouch();
            }
            // Coroutines queued from any thread are started here on the main thread, under the
            // same lock Enqueue takes. StartCoroutine runs each one up to its first yield at once.
            lock (_executionQueue)
            {
                while (_executionQueue.Count > 0)
                {
                    StartCoroutine(_executionQueue.Dequeue());
                }
            }
        }

        /// <summary>
        /// Order matters: adUnitsInGame must exist before RegisterUnit is called, and the check
        /// loop starts only when a main camera exists, since CheckViewability uses it.
        /// </summary>
        public void init()
        {
            bundleId = Application.identifier;
            Utils.SetLogs("Bundle Identifier: " + bundleId, LogLevel.Debug);
            Utils.logLevel = this.logLevel;
            adUnitsInGame = new List<AdUnit>();
            device = Device.GetInstance();
            StartCoroutine(device.GetDeviceLocation());
            // The advertising ID coroutine runs only on Android; on iOS the Device constructor
            // fills the ID.
            if (Application.platform == RuntimePlatform.Android) StartCoroutine(device.GetAdvertisingId());
            videoPlayerObject = -1;
            Transform progressBarTransformNew = transform.Find("ProgressNew");
            progressBarNew = progressBarTransformNew.gameObject;
            // The progress bar starts hidden and parented to the manager.
            if (progressBarNew != null)
            {
                ShowStripes(false);
            }
            mainGameCamera = Camera.main;
            if (mainGameCamera == null)
            {
                Debug.LogError("No Main Camera Added in the scene.");
                Utils.SetLogs("No Main Camera Added in the scene.", LogLevel.Error);
            }
            else StartCoroutine(StartCheckEvents());

            flagInterstitialLoaded = false;
        }

        /// <summary>
        /// Rejects a unit whose world scale is not uniform: x must be within 0.1 of both y and z,
        /// so (1, 1, 1.05) passes and (1, 1, 1.2) is logged and refused. Otherwise the child
        /// objects are found by the names for its ad type and the unit is appended. For stills and
        /// native ads the impression and click object are the same child; for video the click
        /// object is the VideoClick child under it.
        /// </summary>
        public void RegisterUnit(GameObject go, AdsScript.AdType adType)
        {
            if (Math.Abs(go.transform.lossyScale[0] - go.transform.lossyScale[1]) > 0.1 || Math.Abs(go.transform.lossyScale[0] - go.transform.lossyScale[2]) > 0.1)
            {
                Utils.SetLogs("You Can't Change the ratio of Garvavan Ad Unit",LogLevel.Error);
                Debug.LogError("You Can't Change the ratio of Garvavan Ad Unit");
                return;
            }
            AdUnit tempAdUnit = new AdUnit();
            tempAdUnit.gameObject = go;
            string impressionObjectName = "";
            string clickObjectName = "";
            if (adType == AdsScript.AdType.In_App_Still)
            {
                impressionObjectName = inAppStillName[0];
                clickObjectName = inAppStillName[1];
            }
            else if (adType == AdsScript.AdType.In_App_Video)
            {
                impressionObjectName = inAppVideoName[0];
                clickObjectName = inAppVideoName[1];
            }
            else if (adType == AdsScript.AdType.Native)
            {
                impressionObjectName = nativeName[0];
                clickObjectName = nativeName[1];
            }
            Transform impressionObjectTrans = go.transform.Find(impressionObjectName);
            GameObject impressionObject = impressionObjectTrans.gameObject;
            tempAdUnit.impressionObject = impressionObject;
            Transform clickObjectTrans = go.transform.Find(clickObjectName);
            GameObject clickObject = clickObjectTrans.gameObject;
            tempAdUnit.clickObject = clickObject;
            // Corner points are taken once, here at registration.
            Vector3[] cornerPoints = Utils.CornerPoints(go);
            tempAdUnit.cornerPoints = cornerPoints;
            adUnitsInGame.Add(tempAdUnit);
        }

        IEnumerator StartCheckEvents()
        {
            // Waits in real time, so changing Time.timeScale does not slow the checks; CheckEvents
            // runs about five times a second.
            float timeNow = Time.realtimeSinceStartup;
            while (true)
            {
                timeNow = Time.realtimeSinceStartup;
                while (Time.realtimeSinceStartup - timeNow < 0.2f)
                {
                    yield return 0;
                }
                CheckEvents();
            }
        }

        void OnApplicationPause(bool bPause)
        {
            // On Android, when the app goes to the background, the static Java method
            // setNotification is run on the Android UI thread with the current activity.
            if (bPause)
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                    AndroidJavaClass jc = new AndroidJavaClass("com.dravozo.unitysdk.MainActivity");
                    obj_Activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                    {
                        jc.CallStatic("setNotification", obj_Activity);
                    }));
                }
            }
        }

        /// <summary>
        /// Blocking POST of the JSON body built by Utils to the ad fetch URL; it is meant to run
        /// off the main thread, as InterstitialVideo.loadAd does. Errors from the connection or
        /// from GetResponse are thrown to the caller, which must close the returned response.
        /// </summary>
        public HttpWebResponse RequestAd(string adType, string adUnitId, double aspectRatio, string requestId = "")
        {
            string inJson = Utils.GetAdRequestJson(adType, test, adUnitId, aspectRatio, requestId, bundleId);
            Debug.Log(inJson);
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(Utils.AD_FETCH_URL);
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";

            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                streamWriter.Write(inJson);
                streamWriter.Flush();
                streamWriter.Close();
            }
            var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

            return httpResponse;
        }

        /// <summary>
        /// For each rendered unit an Impression is sent on every tick it is viewable. Video units
        /// share one playing slot: the unit in videoPlayerObject, or any unit while the slot is
        /// free, gets Play while viewable and Pause when not, which frees the slot. With two
        /// visible videos the lower index takes the slot and the other is skipped until it is
        /// released. Gaze clicks are handled after the loop.
        /// </summary>
        void CheckEvents()
        {
            for (int index = 0; index < adUnitsInGame.Count; index++)
            {
                
                AdsScript adScript = adUnitsInGame[index].gameObject.GetComponent<AdsScript>();
                // Units with no AdsScript, or not yet rendered, are skipped.
                if (adScript == null || !adScript.adRendered) continue;
                if (CheckViewability(adUnitsInGame[index]))
                {
                    SendEvent(adUnitsInGame[index], "Impression");
                }
                if (adScript.adType == AdsScript.AdType.In_App_Video)
                {
                    if (videoPlayerObject == -1 || videoPlayerObject == index)
                    {
                        if (CheckViewability(adUnitsInGame[index]))
                        {
                            videoPlayerObject = index;
                            SendEvent(adUnitsInGame[index], "Play");
                        }
                        else {
                            videoPlayerObject = -1;
                            SendEvent(adUnitsInGame[index], "Pause");
                        }
                    }
                    
                }
            }

            PerformClicks();
        }

        void SendEvent(AdUnit adInstance, string EventName)
        {
            AdsScript adScript = adInstance.gameObject.GetComponent<AdsScript>();
            switch (EventName)
            {
                case "Impression":
                    adScript.Impression();
                    break;
                case "Clicked":
                    ShowStripes(false);
                    adScript.Click();
                    break;
                case "Play":
                    float cameraDistance = Vector3.Distance(mainGameCamera.transform.position, adInstance.gameObject.transform.position);
                    // Below 1 the logarithm would be zero or negative, so the volume step is
                    // skipped and the volume is left as it was.
                    if (cameraDistance >= 1f)
                    {
                        double impressionDist = Math.Sqrt(adInstance.impressionObject.transform.lossyScale[0] * adInstance.impressionObject.transform.lossyScale[0] + adInstance.impressionObject.transform.lossyScale[2] * adInstance.impressionObject.transform.lossyScale[2]);
                        // Volume falls with the log of camera distance. With an impression scale
                        // of 3 and 4 on x and z, the diagonal is 5 and the reference distance 70 ×
                        // 5 = 350. At 20 units the factor is 0.5 × ln 20 / ln 350 ≈ 0.26, giving
                        // volume 0.74; at 350 units it is 0.5. The cap keeps the volume at or
                        // above 0.05.
                        float multFactor = 0.5f * (Mathf.Log(cameraDistance) / Mathf.Log((float)(MAX_IMPRESSION_DISTANCE * impressionDist)));
                        if (multFactor > 0.95)
                        {
                            multFactor = 0.95f;
                        }
                        adScript.SetVolume(1 - multFactor);
                    }
                    adScript.Play();
                    break;
                case "Pause":
                    adScript.Pause();
                    break;
            }
        }

        void checkTouch()
        {

            // Only a single-finger touch in its first frame counts. The first unit whose click or
            // impression object is hit within MAX_CLICK_DISTANCE times its scale diagonal gets
            // Clicked, and later units are not checked. For example, a scale of 0.6 and 0.8 gives
            // a diagonal of 1 and a 50-unit reach.
            if (Input.touchCount == 1)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.GetTouch(0).position);
                    RaycastHit hit = new RaycastHit();

                    bool isHit = Physics.Raycast(ray, out hit);
                    if (isHit)
                    {
                        GameObject objectHit = hit.transform.gameObject;
                        for (int index = 0; index < adUnitsInGame.Count; index++)
                        {
                            double impressionDist = Math.Sqrt(adUnitsInGame[index].impressionObject.transform.lossyScale[0] * adUnitsInGame[index].impressionObject.transform.lossyScale[0] + adUnitsInGame[index].impressionObject.transform.lossyScale[2] * adUnitsInGame[index].impressionObject.transform.lossyScale[2]);
                            if ((objectHit == adUnitsInGame[index].clickObject || objectHit == adUnitsInGame[index].impressionObject)
                                && hit.distance < MAX_CLICK_DISTANCE * impressionDist)
                            {
                                SendEvent(adUnitsInGame[index], "Clicked");
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gaze click: a ray along the camera's forward axis must rest on the same unit's click
        /// object, within reach, on a unit that is rendered and not yet clicked. The first tick on
        /// a unit records its index and start time. Later ticks move the progress bar and fire
        /// Clicked once 2 s (VR) or 3 s (non-VR) have passed. Since this runs every 0.2 s, the
        /// click lands on the first tick past that time. Looking away, or at another unit, resets
        /// the timer.
        /// </summary>
        void PerformClicks()
        {
            RaycastHit hit = new RaycastHit();
            if (mainGameCamera == null)
            {
                mainGameCamera = Camera.main;
            }
            bool isHit = Physics.Raycast(mainGameCamera.transform.position, mainGameCamera.transform.forward, out hit);
            // Stays 0 unless a qualifying unit is hit; 0 hides the bar and clears underClickObject
            // at the end.
            int gazeOnUnit = 0;
            if (isHit)
            {
                GameObject objectHit = hit.transform.gameObject;
                int index;
                for (index = 0; index < adUnitsInGame.Count; index++)
                {
                    AdsScript adScript = adUnitsInGame[index].gameObject.GetComponent<AdsScript>();
                    double impressionDist = Math.Sqrt(adUnitsInGame[index].impressionObject.transform.lossyScale[0] * adUnitsInGame[index].impressionObject.transform.lossyScale[0] + adUnitsInGame[index].impressionObject.transform.lossyScale[2] * adUnitsInGame[index].impressionObject.transform.lossyScale[2]);
                    if (objectHit == adUnitsInGame[index].clickObject
                        && hit.distance < MAX_CLICK_DISTANCE * impressionDist
                        && !adScript.adClicked && adScript.adRendered)
                    {
                        gazeOnUnit = 1;
                        if (underClickObject != index)
                        {
                            underClickObject = index;
                            clickBeginTime = Time.realtimeSinceStartup;
                        }
                        else
                        {
                            AdjustProgressBar(hit);
                            float clickLoadingTime = 2f;
                            if (!vrEnabled) { clickLoadingTime = 3f; }
                            if (Time.realtimeSinceStartup - clickBeginTime > clickLoadingTime)
                            {
                                // Cleared before sending, so the next gaze starts a new timer.
                                underClickObject = -1;
                                SendEvent(adUnitsInGame[index], "Clicked");
                            }
                        }
                        break;
                    }
                }
                // The loop ran to the end without finding a qualifying unit.
                if (index == adUnitsInGame.Count)
                {
                    ShowStripes(false);
                }
            }
            else {
                ShowStripes(false);
            }

            if (gazeOnUnit == 0)
            {
                ShowStripes(false);
                underClickObject = -1;
            }
        }

        /// <summary>
        /// A unit is viewable only if all three hold: the camera is closer than 70 times its scale
        /// diagonal, the impression object's position is on screen, and a ray from the camera
        /// toward that position first hits the impression object itself. Anything in between blocks
        /// it, and the impression object needs a collider for the ray to hit it.
        /// </summary>
        bool CheckViewability(AdUnit adUnit)
        {
            float cameraDistance = Vector3.Distance(mainGameCamera.transform.position, adUnit.impressionObject.transform.position);
            double impDist = Math.Sqrt(adUnit.impressionObject.transform.lossyScale[0] * adUnit.impressionObject.transform.lossyScale[0] + adUnit.impressionObject.transform.lossyScale[2] * adUnit.impressionObject.transform.lossyScale[2]);
            if (cameraDistance < MAX_IMPRESSION_DISTANCE * impDist)
            {
                if (Utils.IsPointOnScreen(mainGameCamera, adUnit.impressionObject.transform.position))
                {
                    RaycastHit hit = new RaycastHit();

                    bool isHit = Physics.Raycast(mainGameCamera.transform.position,
                      adUnit.impressionObject.transform.position - mainGameCamera.transform.position, out hit);
                    if (isHit && hit.transform.gameObject == adUnit.impressionObject)
                    {//if line of sight between camera and unit
                        return true;
                    }
                    else return false;
                }
                else return false;
            }
            else return false;
        }
        /// <summary>
        /// Showing the bar parents it to the camera with a fixed local rotation so it follows the
        /// view; hiding it hands it back to the manager.
        /// </summary>
        void ShowStripes(bool show)
        {
            if (progressBarNew != null)
            {
                Renderer rendererNew = progressBarNew.GetComponent<Renderer>();
                rendererNew.enabled = show;
            }
            if (show)
            {
                progressBarNew.transform.parent = mainGameCamera.transform;
                progressBarNew.transform.localRotation = Quaternion.Euler(0, 270, 90);
            }
            else progressBarNew.transform.parent = transform;
        }
        /// <summary>
        /// Places the bar on the gaze ray at min(5, hit distance / 2) from the camera and scales it
        /// by 0.01 of that distance. A hit at 4 units puts it 2 units out at scale 0.02; a hit at
        /// 20 units puts it 5 units out at scale 0.05. The material's _Cutoff falls from 1 toward
        /// 0.002 as gaze time grows: after 1.5 s of a 3 s load it is 1 − 1.5/3 = 0.5.
        /// </summary>
        void AdjustProgressBar(RaycastHit objectHit)
        {
            ShowStripes(true);
            Vector3 camPos = mainGameCamera.transform.position;
            Vector3 barPosition = camPos + (objectHit.point - camPos) * Math.Min(5, objectHit.distance / 2) / objectHit.distance;
            progressBarNew.transform.position = barPosition;
            progressBarNew.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f) * Math.Min(5, objectHit.distance / 2);
            Renderer rendererNew = progressBarNew.GetComponent<Renderer>();
            if (rendererNew.enabled)
            {
                float currentTime = Time.realtimeSinceStartup - clickBeginTime;
                if (currentTime > 0 && currentTime < 2)
                {
                    float clickLoadingTime = 2f;
                    if (!vrEnabled) { clickLoadingTime = 3f; }
                    float perc = 1f - currentTime / clickLoadingTime;   
                    if (perc < 0.002f) perc = 0.002f;
                    rendererNew.material.SetFloat("_Cutoff", perc);
                }
                else {
                    // Before the timer starts, and from 2 s on, the cutoff is held at 0.002.
                    rendererNew.material.SetFloat("_Cutoff", 0.002f);
                }
            }
        }

        /// <summary>
        /// The setters store targeting values in static User fields and need no manager instance;
        /// all but SetIncomeCurrency log at Debug level.
        /// </summary>
        public static void SetGender(string gender)
        {
            Utils.SetLogs("User Gender set successfully",LogLevel.Debug);
            User.gender = gender;
        }
        public static void SetAge(int age)
        {
            Utils.SetLogs("User Age set successfully", LogLevel.Debug);
            User.age = age;
        }
        public static void SetEducation(string education)
        {
            Utils.SetLogs("User Education set successfully", LogLevel.Debug);
            User.education = education;
        }
        public static void SetEthnicity(string ethnicity)
        {
            Utils.SetLogs("User Ethnicity set successfully", LogLevel.Debug);
            User.ethnicity = ethnicity;
        }
        public static void SetLanguage(string language)
        {
            Utils.SetLogs("User Language set successfully", LogLevel.Debug);
            User.language = language;
        }
        public static void SetInterests(string interests)
        {
            Utils.SetLogs("User interests set successfully", LogLevel.Debug);
            User.interests = interests;
        }
        public static void SetIncome(int income)
        {
            Utils.SetLogs("User income set successfully", LogLevel.Debug);
            User.income = income; 
        }
        public static void SetIncomeCurrency(string incomeCurrency)
        {
            User.incomeCurrency = incomeCurrency;
        }

        /// <summary>
        /// Can be called from background threads; the lock guards the queue that Update drains.
        /// </summary>
        public static void Enqueue(IEnumerator action)
        {
            lock (_executionQueue)
            {
                _executionQueue.Enqueue(action);
            }
        }

        /// <summary>
        /// Wraps a plain action as a coroutine through the registered instance, so a manager must
        /// have passed Awake first. The action runs when Update starts the coroutine.
        /// </summary>
        public static void Enqueue(Action action)
        {
            Enqueue(_instance.ActionWrapper(action));
        }

        IEnumerator ActionWrapper(Action a)
        {
            a();
            yield return null;
        }
        /// <summary>
        /// Static, so work queued by any caller is drained by whichever manager instance runs
        /// Update.
        /// </summary>
        static readonly Queue<IEnumerator> _executionQueue = new Queue<IEnumerator>();
    }
}
