/*
 * Runs a gaze-driven store view made of five planes placed on a circle around the camera. Each
 * frame, Update measures the real time since the last frame, then ClickOption casts a ray along
 * the main camera's view. When the ray stays on the same button for more than 2 seconds, that
 * button acts: it either rotates the circle through the Rotate coroutine, sends an install
 * notification, or closes the store through the ad manager. Timing uses Time.realtimeSinceStartup
 * throughout, so Time.timeScale has no effect on it. Start must fill the plane and button arrays
 * before Update reads them.
 */
using UnityEngine;

namespace PridaDex {

public class RotateStore : MonoBehaviour {
	/// <summary>
	/// Guards StartOfPlayStore so it runs only once.
	/// </summary>
	bool firstFrame = true;
	GameObject[] planes;
	GameObject[] frontScreenButtons;
	/// <summary>
	/// Real seconds between the last two frames; Rotate turns this into its step size.
	/// </summary>
	float pausedDeltaTime = 0f;
	float lastFrameRealTime = 0f;
	/// <summary>
	/// Index into frontScreenButtons of the button the gaze rested on last frame, or -1 when there
	/// is none.
	/// </summary>
	int optionHit = -1;
	PlayStore manageAd;
	/// <summary>
	/// Degrees still left to turn, shared with Rotate; the sign gives the direction.
	/// </summary>
	float angleToRotate;
	/// <summary>
	/// Stays 0 until the install button fires; after that it holds the real time of that moment.
	/// </summary>
	float clickTime = 0f;
	/// <summary>
	/// Real time at which the gaze first landed on optionHit.
	/// </summary>
	float hitTime;
	CentralAdManager centralAdManager;
	void Start () {
		if (firstFrame) {
			firstFrame = false;
			StartOfPlayStore ();
		}
	}

	void Update () {
		pausedDeltaTime = Time.realtimeSinceStartup - lastFrameRealTime;
		lastFrameRealTime = Time.realtimeSinceStartup;

		ClickOption ();
		// Closes the store 5 real seconds after install. For example, an install at 10.0 s closes
		// the store on the first frame after 15.0 s.
		if(lastFrameRealTime - clickTime > 5 && clickTime != 0 ) {
			CloseStore();
		}
	}

	void CloseStore() {
		// The manager is found by name, so a renamed prefab only logs a warning.
		GameObject managerObject = GameObject.Find (Utils.OWNER_NAME + "AdManager");
		if(managerObject == null) {
			Utils.SetLogs("AdManager not found. Did you change the prefab name", CentralAdManager.LogLevel.Warning);
		}
		else {
			ObjectsManagerBase manager = managerObject.GetComponent<ObjectsManagerBase>();
			if(manager == null) {
				return;
			}
			manager.HidePlayStore();
		}
	}

	void StartOfPlayStore() {
		lastFrameRealTime = Time.realtimeSinceStartup;
		// Plane1 to Plane5 must be direct children of this object, because a failed Find throws on
		// .gameObject.
		planes = new GameObject[5];
		planes [0] = transform.Find ("Plane1").gameObject;
		planes [1] = transform.Find ("Plane2").gameObject;
		planes [2] = transform.Find ("Plane3").gameObject;
		planes [3] = transform.Find ("Plane4").gameObject;
		planes [4] = transform.Find ("Plane5").gameObject;

		// Index 0 is install and 1 to 5 are Option1 to Option5. Indices 6 to 13 are the Option6
		// and Option7 pairs inside planes 2 to 5. ClickOption maps each index to an action, so
		// this order must match it.
		frontScreenButtons = new GameObject[14];
		frontScreenButtons [0] = GameObject.Find ("InstallButton").gameObject; 
		frontScreenButtons [1] = GameObject.Find ("Option1").gameObject; 
		frontScreenButtons [2] = GameObject.Find ("Option2").gameObject; 
		frontScreenButtons [3] = GameObject.Find ("Option3").gameObject; 
		frontScreenButtons [4] = GameObject.Find ("Option4").gameObject; 
		frontScreenButtons [5] = GameObject.Find ("Option5").gameObject;
		frontScreenButtons [6] = planes [1].transform.Find ("MainGameButtons").gameObject.transform.Find ("Option6").gameObject; 
		frontScreenButtons [7] = planes [1].transform.Find ("MainGameButtons").gameObject.transform.Find ("Option7").gameObject;
		frontScreenButtons [8] = planes [2].transform.Find ("MainGameButtons").gameObject.transform.Find ("Option6").gameObject; 
		frontScreenButtons [9] = planes [2].transform.Find ("MainGameButtons").gameObject.transform.Find ("Option7").gameObject;
		frontScreenButtons [10] = planes [3].transform.Find ("MainGameButtons").gameObject.transform.Find ("Option6").gameObject; 
		frontScreenButtons [11] = planes [3].transform.Find ("MainGameButtons").gameObject.transform.Find ("Option7").gameObject;
		frontScreenButtons [12] = planes [4].transform.Find ("MainGameButtons").gameObject.transform.Find ("Option6").gameObject; 
		frontScreenButtons [13] = planes [4].transform.Find ("MainGameButtons").gameObject.transform.Find ("Option7").gameObject;
		manageAd = (PlayStore)gameObject.GetComponent(typeof(PlayStore));
	}

	void RotateBy(float rotateAmount) {
		angleToRotate = rotateAmount;
		// The new amount replaces any remaining angle, which the coroutine reads each frame.
		StartCoroutine ("Rotate");
	}

	System.Collections.IEnumerator Rotate() {
		manageAd.isViewRotating = true;
		manageAd.canRotateScreenshots = false;
		// Each frame turns at 216 degrees per real second, capped at what is left. With dt 0.02 a
		// step is 4.32; if 3 degrees remain the step is 3, so the loop ends at exactly 0.
		while (angleToRotate != 0f) {
			float tempRotationAngle = 0f;
			if(angleToRotate > 0f) {
				if(pausedDeltaTime * 216 > angleToRotate)
					tempRotationAngle = angleToRotate;
				else
					tempRotationAngle = pausedDeltaTime * 216;
			} else if(angleToRotate < 0f) {
				if(pausedDeltaTime * 216 > -angleToRotate)
					tempRotationAngle = angleToRotate;
				else
					tempRotationAngle = -pausedDeltaTime * 216;
			}

			for(int i=0;i<5;i++) {
				Vector3 tempPosition = planes[i].transform.position;
				Vector3 tempAngle = planes[i].transform.eulerAngles;
				// A plane's yaw minus 90 gives its angle on the circle of radius 12 in x/z, with y
				// unchanged. A yaw of 90 gives angle 0 and position (0, y, 12). The yaw is then
				// reset to face the same way relative to the centre.
				float initialAngle = tempAngle[1] - 90f;
				float newAngle = initialAngle + tempRotationAngle;
				tempPosition[0] = 12 * Mathf.Sin(newAngle * Mathf.PI / 180);
				tempPosition[2] = 12 * Mathf.Cos(newAngle * Mathf.PI / 180);

				tempAngle[1] = newAngle + 90;
				planes[i].transform.position = tempPosition;
				planes[i].transform.eulerAngles = tempAngle;
			}

			angleToRotate -= tempRotationAngle;
			yield return null;
		}
		// Cleared only after the whole angle has been used up.
		manageAd.isViewRotating = false;
	}

	void ClickOption() {
		// Caches the central manager on first use, found by the same name as in CloseStore.
		if (centralAdManager == null) {
			GameObject managerObject = GameObject.Find (Utils.OWNER_NAME + "AdManager");
			centralAdManager = managerObject.GetComponent<CentralAdManager> ();
		}

		RaycastHit hit = new RaycastHit();
		// The ray starts at the camera, follows its forward direction and reaches at most 40
		// units.
		bool hitted = Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out hit, 40);
		if (hitted) {
			for (int i=0; i<frontScreenButtons.Length; i++) {
				// Compares transforms, so the collider hit must sit on the button's own transform.
				if(frontScreenButtons[i].transform.GetInstanceID() == hit.transform.GetInstanceID()) {
					if(optionHit == i) {
						Transform progress = transform.Find("Main Camera").Find("Progress"); 
						MeshRenderer rend = progress.GetComponent<MeshRenderer>();
						if(rend){
							rend.enabled = true;
							// The cutoff falls from 1 to 0 over 2 seconds of dwell; 0.5 s gives
							// 0.75. A floor of 0.002 stops it there.
							float cutoff = 1 - (lastFrameRealTime - hitTime) / 2;
							if(cutoff < 0.002f){
								cutoff = 0.002f;
							}
							rend.material.SetFloat("_Cutoff", cutoff);
						}
						// Resetting here means each action fires once, and a new 2-second dwell is
						// needed to fire it again.
						if(lastFrameRealTime - hitTime > 2) {
							hitTime = 0;
							optionHit = -1;
							if(i == 0) {
								// Disables the install collider so it can't fire twice; clickTime
								// is set only the first time and starts the 5-second close.
								frontScreenButtons[0].transform.GetComponent<MeshCollider>().enabled = false;
								if(clickTime == 0f) clickTime = Time.realtimeSinceStartup;
								Transform notificationList = transform.Find("Plane1").Find("InterestNotification");
								// Shows any hidden renderers under Plane1's InterestNotification.
								for (int j=0; j<notificationList.childCount; j++) {
									MeshRenderer rend1 = notificationList.GetChild (j).GetComponent<MeshRenderer> ();
									if (rend1 != null && rend1.enabled == false) {
										rend1.enabled = true;
									}
								}
								// iOS goes through SdkLink; Android reaches an activity proxy
								// through the Java bridge. Other platforms only get the visual
								// changes.
								if(Application.platform == RuntimePlatform.IPhonePlayer) {
									SdkLink._setNotification ("Install " + manageAd.title + " Now!", manageAd.description, "Install", manageAd.appStoreFullLink);
								} else if(Application.platform == RuntimePlatform.Android) {
									AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
									AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
									AndroidJavaClass proxyClass = new AndroidJavaClass("com.vadrnet.unitysdk.MainActivity");
									AndroidJavaObject proxyObject = proxyClass.CallStatic<AndroidJavaObject>("instance");
									PlayStore script = transform.GetComponent<PlayStore>();
									proxyObject.Call("addToNotificationList", script.title, script.packageName, script.description, script.playStoreUrl);
								}
							}
							else if(i == 1)
								RotateBy(72);
							else if(i == 2)
								RotateBy(144);
							else if(i == 3)
								RotateBy(-144);
							else if(i == 4)
								RotateBy(-72);
							else if(i == 5)
								CloseStore();
							else if(i == 6)
								CloseStore();
							else if(i == 7)
								RotateBy(-72);
							else if(i == 8)
								CloseStore();
							else if(i == 9)
								RotateBy(-144);
							else if(i == 10)
								CloseStore();
							else if(i == 11)
								RotateBy(144);
							else if(i == 12)
								CloseStore();
							else if(i == 13)
								RotateBy(72);
						}
					} else {
						// A newly gazed button hides the progress renderer and restarts the dwell
						// timer.
						Transform progress = transform.Find("Main Camera").Find("Progress"); 
						MeshRenderer rend = progress.GetComponent<MeshRenderer>();
						if(rend){
							rend.enabled = false;
							rend.material.SetFloat("_Cutoff", 1f);
						}
						hitTime = lastFrameRealTime;
						optionHit = i;
					}
					// Only the first matching button is handled.
					break;
				}
			}
		} else {
			// With nothing hit, the progress renderer is hidden and any dwell is dropped.
			Transform progress = transform.Find("Main Camera").Find("Progress"); 
			MeshRenderer rend = progress.GetComponent<MeshRenderer>();
			if(rend){
				rend.enabled = false;
				rend.material.SetFloat("_Cutoff", 1f);
			}
			optionHit = -1;
		}
	}
}
}
