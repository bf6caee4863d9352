/*
 * Shows a native iOS web view as a texture on a 3D plane and lets the user drive it by gaze or by
 * tap. Init finds the camera, the plane corners and six buttons by child name, starts the native
 * view and launches the CheckButton coroutine. Update initializes on its first frame, refreshes
 * the texture and forwards mouse presses to HandleClick. Both input paths cast a ray straight
 * ahead from the camera: a tap acts at once, while a gaze must stay on one button for 1.3 seconds,
 * shown by the progress mesh. OpenAppStore and CheckIfApplication turn an ad link into an App
 * Store id and hand the link to the ad manager.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections;
using System;

namespace PridaDex
{
    public class AdWebview : MonoBehaviour
    {

        private Texture2D webViewTexture;
        Renderer garvavanRenderer;
        GameObject webviewPlane;

        /// <summary>
        /// A value of 1 means not yet initialized; Init sets it to 2, so Update's first branch runs
        /// only once.
        /// </summary>
        int frameCount = 1;
        bool isIphone = false;

		Camera mainCamera;
		/// <summary>
		/// World positions of the top-left, top-right and bottom-left markers, captured once in
		/// Init and used by HandleClick to map hits onto the page.
		/// </summary>
		Vector3[] cornerPoints = new Vector3[3];
		/// <summary>
		/// Index order is shared by every input path: 0 zoom out, 1 scroll down, 2 zoom in, 3 back,
		/// 4 scroll up, 5 close.
		/// </summary>
		GameObject[] webviewButtons = new GameObject[6];

		/// <summary>
		/// Index of the button the gaze is dwelling on, or -1 when there is none.
		/// </summary>
		float actionToPerform = 0;
		float actionBeginTime;
		float lastRaycastTime;

		/// <summary>
		/// Set after a dwell action fires, so that CheckButton pauses before it resumes watching.
		/// </summary>
		bool clicked = false;

		void Start () {
		}

		public void Init(string urlToLoad){

			if (Application.platform == RuntimePlatform.IPhonePlayer){
				isIphone = true;
			}

			frameCount = 2;
		
			// Children are looked up by exact name, so a missing child makes Init throw when it
			// reads .gameObject.
			mainCamera = this.gameObject.transform.Find("GarvavanCamera").gameObject.GetComponent<Camera>();
			lastRaycastTime = Time.realtimeSinceStartup;

			webviewPlane= this.gameObject.transform.Find("WebviewPlane").gameObject;
			cornerPoints[0] = webviewPlane.transform.Find("WWTL").gameObject.transform.position;
			cornerPoints[1] = webviewPlane.transform.Find("WWTR").gameObject.transform.position;
			cornerPoints[2] = webviewPlane.transform.Find("WWBL").gameObject.transform.position;

			webviewButtons[0] = this.gameObject.transform.Find("WebviewButtons").gameObject.transform.Find("ZoomOut").gameObject;
			webviewButtons[1] = this.gameObject.transform.Find("WebviewButtons").gameObject.transform.Find("ScrollDown").gameObject;
			webviewButtons[2] = this.gameObject.transform.Find("WebviewButtons").gameObject.transform.Find("ZoomIn").gameObject;
			webviewButtons[3] = this.gameObject.transform.Find("WebviewButtons").gameObject.transform.Find("Goback").gameObject;
			webviewButtons[4] = this.gameObject.transform.Find("WebviewButtons").gameObject.transform.Find("ScrollUp").gameObject;
			webviewButtons[5] = this.gameObject.transform.Find("WebviewButtons").gameObject.transform.Find("Close").gameObject;

			garvavanRenderer = webviewPlane.GetComponent<Renderer>();
			SetupWebview (urlToLoad);

			// Starts gaze polling only after the buttons and the camera are assigned, because
			// every tick raycasts against them.
			StartCoroutine (CheckButton());
		}
		
        void Update()
        {
            if (frameCount == 1)
            {
				Init ("http://www.google.com");
            }
            else if (frameCount % 3 == 0)
            {    // every third frame
                frameCount = 2;
                UpdateWebview();
            }
            else
            {
                frameCount++;
            }

			if (Input.GetMouseButtonDown(0)){
				HandleClick ();
			}
        }

		IEnumerator CheckButton(){
			while (true) {
				// Polls about every 0.1 s of real time, which is independent of the frame rate.
				while (Time.realtimeSinceStartup - lastRaycastTime < 0.1f){
					yield return 0;
				}
				if (clicked){
					hideProgress();
					// After a dwell action, waits about one second so the same button does not
					// fire again straight away.
					while (Time.realtimeSinceStartup - lastRaycastTime < 1f){
						yield return 0;
					}
					clicked = false;
				}
				CheckTimedButtonClicks();
				lastRaycastTime = Time.realtimeSinceStartup;
			}
		}


		void HandleClick(){

			RaycastHit hit;
			// Casts from the camera's centre along its facing direction, not from the mouse
			// position, so a tap selects whatever the view is centred on.
			bool didHit = Physics.Raycast(mainCamera.transform.position, mainCamera.transform.forward, out hit);

			if (didHit && hit.collider.gameObject.GetInstanceID () == webviewPlane.GetInstanceID ()){
				Vector3 locationHit = hit.point;
				// Vector3 converts implicitly to Vector2, so the projection uses only x and y. The
				// offset from the top-left corner is projected onto each edge and divided by that
				// edge's squared length, which gives a fraction from 0 to 1 across the plane.
				float xFraction = (Vector2.Dot(locationHit-cornerPoints[0], cornerPoints[1] - cornerPoints[0])) / (Vector2.SqrMagnitude(cornerPoints[1] - cornerPoints[0]));
				float yFraction = (Vector2.Dot(locationHit-cornerPoints[0], cornerPoints[2] - cornerPoints[0])) / (Vector2.SqrMagnitude(cornerPoints[2] - cornerPoints[0]));
				// Scales to the 512×512 texture, so a hit at the plane's centre sends (256, 256).
				ClickOnWebView((int)(xFraction * 512f), (int)(yFraction * 512f));
			}else if (didHit){
				int actionPerformed = -1;
				if (hit.collider.gameObject.GetInstanceID() == webviewButtons[0].GetInstanceID()){
					actionPerformed = 0;
				} else if (hit.collider.gameObject.GetInstanceID() == webviewButtons[1].GetInstanceID()){
					// Scroll buttons act directly instead of through an index; the amount is the
					// real time since the last gaze poll, and a negative amount scrolls up.
					ScrollWebview(Time.realtimeSinceStartup - lastRaycastTime);
				} else if (hit.collider.gameObject.GetInstanceID() == webviewButtons[2].GetInstanceID()){
					actionPerformed = 2;
				} else if (hit.collider.gameObject.GetInstanceID() == webviewButtons[3].GetInstanceID()){
					actionPerformed = 3;
				} else if (hit.collider.gameObject.GetInstanceID() == webviewButtons[4].GetInstanceID()){
					ScrollWebview(-(Time.realtimeSinceStartup - lastRaycastTime));
				} else if (hit.collider.gameObject.GetInstanceID() == webviewButtons[5].GetInstanceID()){
					actionPerformed = 5;
				}
				if (actionPerformed!= -1){
					// Clears any pending dwell so that a tap and a gaze do not both fire the same
					// action.
					actionToPerform = -1;
					PerformActionOnWebview(actionPerformed);
				}
			}
		}

		void CheckTimedButtonClicks(){

			RaycastHit hit;
			bool didHit = Physics.Raycast(mainCamera.transform.position, mainCamera.transform.forward, out hit);

			if (didHit){
				int actionPerformed = -1;
				if (hit.collider.gameObject.GetInstanceID() == webviewButtons[0].GetInstanceID()){
					actionPerformed = 0;
				} else if (hit.collider.gameObject.GetInstanceID() == webviewButtons[1].GetInstanceID()){
					ScrollWebview(Time.realtimeSinceStartup - lastRaycastTime);
				} else if (hit.collider.gameObject.GetInstanceID() == webviewButtons[2].GetInstanceID()){
					actionPerformed = 2;
				} else if (hit.collider.gameObject.GetInstanceID() == webviewButtons[3].GetInstanceID()){
					actionPerformed = 3;
				} else if (hit.collider.gameObject.GetInstanceID() == webviewButtons[4].GetInstanceID()){
					ScrollWebview(-(Time.realtimeSinceStartup - lastRaycastTime));
				} else if (hit.collider.gameObject.GetInstanceID() == webviewButtons[5].GetInstanceID()){
					actionPerformed = 5;
				}

				// The gaze is still on the same button; once it has stayed longer than 1.3 s, the
				// action fires and the dwell resets.
				if (actionToPerform == actionPerformed && actionPerformed!= -1){
					if (Time.realtimeSinceStartup - actionBeginTime > 1.3f){
						hideProgress();
						clicked = true;
						PerformActionOnWebview(actionPerformed);
						actionToPerform = -1;
					}
					// Runs on every matching tick, including the one that fired, and updates the
					// fill from actionBeginTime.
					showProgress();
				} else if (actionPerformed!= -1){
					// A new button restarts the dwell timer without any action.
					actionToPerform = actionPerformed;
					actionBeginTime = Time.realtimeSinceStartup;
				} else {
					actionToPerform = -1;
					hideProgress ();
				}
			} else {
				actionToPerform = -1;
				hideProgress ();
			}
		}

		/// <summary>
		/// Back and the native destroy calls exist only on iPhone; on other platforms, index 3 does
		/// nothing and close only hides the view.
		/// </summary>
		void PerformActionOnWebview(int actionIndex){
			hideProgress ();
			if (isIphone){
				if (actionIndex == 0){
					ZoomWebview(false);
				} else if (actionIndex == 2){
					ZoomWebview(true);
				} else if (actionIndex == 3){
					// When there is no history to go back to, Back closes the view as Close does.
					if (SdkLink._getWebviewCanGoBack () == 1) {
						SdkLink._webviewGoBack ();
					} else {
						SdkLink._destroyWebview ();
						CloseWebView ();
					}
				} else if (actionIndex == 5){
					SdkLink._destroyWebview ();
					CloseWebView();
				}
			} else {
				if (actionIndex == 0){
					ZoomWebview(false);
				} else if (actionIndex == 2){
					ZoomWebview(true);
				} else if (actionIndex == 5){
					CloseWebView();
				}
			}
		} 

		void ClickOnWebView(int x, int y) {
			if (isIphone)
				SdkLink._clickWebview (x, y);
		}

        void SetupWebview(string urlToLoad)
        {
            if (isIphone) {
				// The native side takes 1 for OpenGL ES and 0 for Metal; with any other graphics
				// API it is not started, but the texture is still set up.
				if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.OpenGLES2 || SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.OpenGLES3) {

					SdkLink._startWebview (1, urlToLoad);
				} else if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Metal) {

					SdkLink._startWebview (0, urlToLoad);
				}
				SdkLink._createTexture ();
				// Created with a null native pointer; UpdateWebview later points it at the native
				// texture.
				webViewTexture = Texture2D.CreateExternalTexture (512, 512, TextureFormat.ARGB32, false, false, IntPtr.Zero);
				// Mirrors the texture horizontally on the plane.
				garvavanRenderer.material.mainTextureScale = new Vector2 (-1, 1);
				garvavanRenderer.material.mainTexture = webViewTexture;
            }
        }

        void UpdateWebview()
        {
            // The native call returns the texture pointer that the external texture is rebound to.
            if (isIphone)
                webViewTexture.UpdateExternalTexture(SdkLink._updateTexture());
        }

        void ScrollWebview(float amountToScroll)
        {
            if (isIphone)
            {
				SdkLink._scrollWebview(0.0f, amountToScroll);
            }
        }

		void ZoomWebview(bool zoom){
			Vector3 localPos = mainCamera.transform.localPosition;
			// Moves the camera one unit along local z: zooming in moves only while z is below -6,
			// and zooming out only while z is above -12.
			if (zoom && localPos[2] < -6f){
				localPos [2] += 1f;
				mainCamera.transform.localPosition = localPos;
			} else if (!zoom && localPos[2] > -12f){
				localPos [2] -= 1f;
				mainCamera.transform.localPosition = localPos;
			}
		}
			

		public void OpenAppStore(string message){
			// The message is split on "___", and the part after the first separator is the ad
			// link.
			string[] dataParts = message.Split(new string[]{"___"}, StringSplitOptions.None);
			string connviewLink = dataParts[1];

			string appStoreId = "";
			if (connviewLink.Length > 0){
				// Path form: takes the text after the first "/id" up to '?', so "/id123?x=1" gives
				// "123".
				if (connviewLink.Contains("/id")) {
					Debug.Log ("Webview Debug: finding id for type /id");
					string[] split1 = connviewLink.Split (new string[]{ "/id" }, StringSplitOptions.None);
					string appStoreLink = split1 [1];
					Debug.Log ("Webview Debug: id found is: " + appStoreLink);
					string[] split2 = appStoreLink.Split (new char[]{ '?' });
					appStoreId = split2 [0];
					Debug.Log ("Webview Debug: appStoreId found is: " + appStoreId);
				} else {
					Debug.Log ("Webview Debug: finding id for type id=");
					Uri myUri = new Uri (connviewLink);
					// Uri.Query keeps its leading '?', so the text after it is the raw query
					// string.
					string query = myUri.Query.Split (new char[]{ '?' }) [1];
					Debug.Log ("Query: " + query);
					string[] vars = query.Split (new char[]{ '&' });
					for (int i = 0; i < vars.Length; i++) {
						string[] parameter = vars [i].Split (new char[]{ '=' });
						// The last "id=" parameter wins when there is more than one.
						if (parameter.Length > 1 && parameter [0] == "id") {
							appStoreId = parameter [1];
							Debug.Log ("Webview Debug: id found is: " + parameter [1]);
						}
					}
				}
			}

			// With no id found, the view is closed and no lookup is made.
			if (appStoreId != "") {
				Debug.Log ("appStoreId: " + appStoreId);
				StartCoroutine (CheckIfApplication (appStoreId, dataParts[1]));

			} else {
				CloseWebView ();
			}

		}

		private ObjectsManagerBase GetObjectsManager()
		{
			
			// The manager is found by GameObject name, so renaming the prefab breaks both
			// DisplayAppStore and CloseWebView.
			GameObject managerObject = GameObject.Find(Utils.OWNER_NAME + "AdManager");
			if (managerObject == null){
				Utils.SetLogs("AdManager not found. Did you change the prefab name", CentralAdManager.LogLevel.Warning);
				return null;
			}
			ObjectsManagerBase objManager = managerObject.GetComponent<ObjectsManagerBase>();
				
			if (objManager == null) {
				return null;
			}
			return objManager;
		}

		private void DisplayAppStore(string url)
		{
			ObjectsManagerBase objManager = GetObjectsManager();
			if (objManager != null){
				objManager.DisplayAppStoreFromWebview (url);
			}
		}

		private void CloseWebView()
		{
			ObjectsManagerBase objManager = GetObjectsManager();
			if (objManager != null){
				objManager.HideiOSWebview();
			}
		}

        IEnumerator CheckIfApplication(string appStoreId, string fullLink)
        {
            // Queries the public iTunes lookup endpoint for the id.
            string sURL = "https://itunes.apple.com/lookup?id=" + appStoreId;
            WWW wrGETURL = new WWW(sURL);
            yield return wrGETURL;
            if (!string.IsNullOrEmpty(wrGETURL.error))
            {
                Debug.Log("Some error in request");
            }
            else
            {
                string fullResponse = wrGETURL.text;


                JSONNode responseJson = JSON.Parse(fullResponse);
                // When the lookup finds nothing, or the first result has no "kind" key, a native
                // notification carrying the full link is set and the view is closed.
                if (responseJson["resultCount"].AsInt == 0)
                {
					SdkLink._setNotification("Open Appstore", "You were interested in an Ad. Click to open Appstore", "Open in appStore", fullLink);
					CloseWebView ();
                }
                else
                {
                    responseJson = responseJson["results"][0];

                    bool softwareFound = false;

					foreach (string key in responseJson.Keys) {
						if (key == "kind")
							softwareFound = true;
					}

                    if (!softwareFound)
                    {
						SdkLink._setNotification("Open Appstore", "You were interested in an Ad. Click to open in Appstore", "Open in appStore", fullLink);
						CloseWebView ();
                    }
                }
            }
            // Runs after every path, including a failed request, so the native view is always
            // destroyed and the link is always passed on.
            SdkLink._destroyWebview();
			DisplayAppStore (fullLink);
        }


		public void DeferredOpeningSomethinElse(string message){
		}
			

		public void hideProgress()
		{
			Transform trans = this.gameObject.transform.Find("GarvavanCamera").Find("Progress");

			Renderer render = trans.GetComponent<MeshRenderer>();
			if(render) {
				render.enabled = false;
				// A cutoff of 1 hides the fill fully, and showProgress lowers it again.
				render.material.SetFloat("_Cutoff", 1);
			}
		}
			

		public void showProgress(){
			Transform trans = this.gameObject.transform.Find("GarvavanCamera").Find("Progress");

			Renderer render = trans.GetComponent<MeshRenderer>();
			if(render) {
				render.enabled = true;
				// Counts down over the 1.3 s dwell: after 0.65 s it gives 0.5, and it is clamped
				// at 0.02 rather than 0.
				float result = 1f - ((Time.realtimeSinceStartup - actionBeginTime) / 1.3f);
				if (result < 0.02f){
					result = 0.02f;
				}
				render.material.SetFloat("_Cutoff", result);
			}
		}
    }
}
