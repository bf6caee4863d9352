/*
 * Drives one ad slot in the scene. On Start it lays out the child objects for the chosen ad type
 * and ratio, shows the default texture, and finds and registers with the central manager. A worker
 * thread requests an ad through the manager and parses the reply into either a VAST video or a
 * still/native ad. It then raises a flag that Update picks up on the main thread to load and
 * display the ad. Images download in coroutines. The first Impression of each ad sends tracking
 * and schedules a refetch after refreshInterval seconds, and Click sends tracking and opens the
 * landing page or hands off to the video controller.
 */
using UnityEngine;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.IO;

using Debug = UnityEngine.Debug;

namespace PridaDex
{
	public class AdsScript : MonoBehaviour
	{
		/// <summary>
		/// Values start at 1 because AdjustDimension subtracts one to index the two-element layout
		/// arrays: R6x5 selects element 0 and R256x135 element 1. A new value would need a third
		/// element in every such array.
		/// </summary>
		public enum DimensionRatio{
			R6x5=1,
			R256x135=2
		}

		public enum AdType
		{
			In_App_Still = 1,
			In_App_Video = 2,
			Native=3
		}
		public Texture defaultTexture;
		public Texture backgroundTexture;
		public string adUnitId;
		/// <summary>
		/// RefreshAd waits this many real-time seconds after the first impression before it fetches
		/// the next ad.
		/// </summary>
		public float refreshInterval=30; //in seconds
		public DimensionRatio dimensionRatio=DimensionRatio.R6x5;
		/// <summary>
		/// Set by the fetch thread once an ad has parsed, and cleared by Update, which then calls
		/// LoadAd. This hands the result to the main thread, where Unity objects may be used.
		/// </summary>
		private bool adFetched=false;

		public delegate void AdLoaded();
		/// <summary>
		/// Static, so it is shared by every instance. It fires whenever any slot renders and does
		/// not say which slot.
		/// </summary>
		public static AdLoaded OnAdLoaded;
		/// <summary>
		/// Limits Impression to one report and one scheduled refresh per fetched ad. The fetch
		/// thread clears it when a new ad parses.
		/// </summary>
		bool impressionCounted=false;

		public AdType adType=AdType.In_App_Still;

		//Ojects names to be used while creating prefab
		private string mainObjectName="AdContainer/AdImage";
		/// <summary>
		/// Used both as Find paths and, in LoadAdImage, as keys that decide whether a download
		/// fills imageTex or iconTex.
		/// </summary>
		private string iconObjectName = "AdContainer/AdIcon";
		private string actionName="Action";
		private string titleName="Title";
		private string descriptionName="Description";

		//Ad Response
		private string requestId="";
		private VastParser vast;
		private StillAd stillAd;
		private Texture2D  imageTex;
		private Texture2D iconTex;
		/// <summary>
		/// Width-to-depth ratio of the ad image, sent with each request. Start computes it.
		/// </summary>
		private double ratio;

		/// <summary>
		/// Names of descendants that ActivateObjects leaves active for each ad type; every other
		/// descendant is deactivated. Matching is by name at any depth. A child only shows if its
		/// parent is listed too, as AdImage is with AdContainer.
		/// </summary>
		private string[] inAppStillObj = new string[]{ 
			"Title", "Action", "Background", "InvisibleBox", "BottomLeft", "BottomRight", 
			"TopLeft", "TopRight", "AdContainer", "AdImage"
		};
		private string[] inAppVideoObj=new string[]{
			"Background","InvisibleBox","VideoClick", "Click", "BottomLeft", "BottomRight", "TopLeft", "TopRight"
		};
		private string[] nativeObj=new string[]{ 
			"Title", "Description","Action" ,"Background", "InvisibleBox", "BottomLeft", "BottomRight", "TopLeft", 
			"TopRight", "AdContainer", "AdImage", "AdIcon"
		};
		/// <summary>
		/// Shown by SetDefaultTexture before any ad arrives: the background and frame pieces only.
		/// </summary>
		private string[] defaultObj=new string[]{
			"Background", "InvisibleBox", "BottomLeft", "BottomRight", "TopLeft", "TopRight"
		};

		//Ad Dimension Parameters
		private string ratioImageName = "AdContainer/AdImage";
		private Vector3 backgroundPositionVideo = new Vector3(0f, -0.7f, 0f);
		private Vector3 backgroundScaleVideo = new Vector3(1f, 1f, 0.562f);

		/// <summary>
		/// Each layout array holds one entry per DimensionRatio, indexed by its value minus one.
		/// AdjustDimension writes them as local positions and scales.
		/// </summary>
		private Vector3[] backgroundPositionStill = new Vector3[] {
			new Vector3(0f, -1.41f, 0f),
			new Vector3(0f, 0.16f, 0f)
		};
		private Vector3[] backgroundScaleStill = new Vector3[] {
			new Vector3(1f, 1f, 1f),
			new Vector3(0.926f, 0.2f, 0.634f)
		};

		private Vector3[] adcontainerPositionStill = new Vector3[] {
			new Vector3(0f, -2.14f, -0.15f),
			new Vector3(0f, -0.54f, -0.15f)
		};
		private Vector3[] adcontainerScaleStill = new Vector3[] {
			new Vector3(1.05f, 1.05f, 1f),
			new Vector3(1f, 1f, 1f)
		};
		private Vector3[] adimagePositionStill = new Vector3[] {
			new Vector3(0f, 0f, 0f),
			new Vector3(0f, 0f, 0f)
		};
		private Vector3[] adimageScaleStill = new Vector3[] {
			new Vector3(0.93f, 0.155f, 0.775f),
			new Vector3(0.93f, 0.365f, 0.492f)
		};
		private Vector3 titlePositionStill=new Vector3(-4.34f, 3.16f, -0.05f);
		private Vector3 titleScaleStill=new Vector3(0.13f, 0.13f, 0.13f);
		private Vector3 actionPositionStill=new Vector3(2.48f, 3.02f, -0.05f);
		private Vector3 actionScaleStill=new Vector3(0.16f, 0.16f, 0.16f);

		private Vector3[] backgroundPositionNative = new Vector3[] {
			new Vector3(0f, -1.41f, 0f),
			new Vector3(0f, 0, 0f)
		};
		private Vector3[] backgroundScaleNative = new Vector3[] {
			new Vector3(1f, 1f, 1.3f),
			new Vector3(1f, 1f, 1f)
		};
		private Vector3[] adcontainerPositionNative = new Vector3[] {
			new Vector3(0f, -3.68f, -0.15f),
			new Vector3(0f, -2.24f, -0.15f)
		};
		private Vector3[] adcontainerScaleNative = new Vector3[] {
			new Vector3(1f, 1f, 1f),
			new Vector3(1f, 1f, 1f)
		};
		private Vector3[] adimagePositionNative = new Vector3[] {
			new Vector3(0f, 0f, 0f),
			new Vector3(0f, 0f, 0f)
		};
		private Vector3[] adimageScaleNative = new Vector3[] {
			new Vector3(0.93f, 0.155f, 0.775f),
			new Vector3(0.934f, 0.365f, 0.492f)
		};
		private Vector3[] adiconPositionNative=new Vector3[]{
			new Vector3(-3.49f, 7.3f, 0f),
			new Vector3(-3.6f, 6f, 0f)
		};
		private Vector3 adiconScaleNative=new Vector3(0.2f, 0.2f, 0.2f);

		private Vector3 titlePositionNative=new Vector3(-2.27f, 4.41f, -0.05f);
		private Vector3 titleScaleNative=new Vector3(0.109f, 0.108f, 0.1f);
		private Vector3 actionPositionNative=new Vector3(3.25f, 4.91f, -0.05f);
		private Vector3 actionScaleNative=new Vector3(0.109f, 0.108f, 0.1f);
		private Vector3 descriptionPositionNative=new Vector3(-4.55f, 2.35f, -0.05f);
		private Vector3 descriptionScaleNative=new Vector3(0.109f, 0.108f, 0.1f);

		GameObject adManager;
		VideoAdCtrlBase videoAdCtrl;
		CentralAdManager centralAdManager;

		/// <summary>
		/// adRendered gates Impression and Click. It also tells LoadAdImage and DisplayAd whether
		/// an earlier ad's textures are on screen.
		/// </summary>
		public bool adRendered{ get; set;}
		public bool adImpression{ get; set;}
		public bool adClicked{get;set;}
		// Use this for initialization
		void Start ()
		{
			// Layout is applied before the manager check, so the slot is arranged even when the
			// method returns early and no fetch starts.
			AdjustDimension ();
			adImpression = false;
			adRendered = false;
			adClicked = false;
			// A child named "Background" must exist. If it has no VideoAdCtrlBase, videoAdCtrl
			// stays null, and the video methods check for that.
			videoAdCtrl = transform.Find ("Background").GetComponent<VideoAdCtrlBase> ();
			SetDefaultTexture ();
			string managerName = Utils.OWNER_NAME+"AdManager";
			ratio=0;
			if (adManager == null) {
				adManager = GameObject.Find (managerName);
			}
			centralAdManager = adManager != null ? adManager.GetComponent<CentralAdManager> () : null;

			if (centralAdManager == null) {
				Utils.SetLogs (managerName + " object not present. Make sure to provide Ad Manager objects", CentralAdManager.LogLevel.Warning);
				return;
			}

			// Uses the scale AdjustDimension just applied. For R6x5, AdImage scale (0.93, 0.155,
			// 0.775) gives 0.93 / 0.775 = 1.2, i.e. 6:5. For still R256x135 it gives 0.93 / 0.492
			// ≈ 1.89.
			if (adType == AdType.In_App_Still || adType == AdType.Native) {
				Transform child = transform.Find (ratioImageName);
				ratio = child.transform.localScale[0] / child.transform.localScale[2];
			} else {
				ratio = 1.77;
			}

			// Both coroutines start in the same frame, so fetching does not wait for registration.
			StartCoroutine (RegisterAdUnit ());
			StartCoroutine (FetchAd ());
		}

		// Update is called once per frame
		void Update ()
		{
			if (adFetched) {
				// The flag is cleared before LoadAd so that one successful fetch triggers exactly
				// one load.
				adFetched = false;
				LoadAd ();
			}
		}

		private IEnumerator RegisterAdUnit ()
		{
			// Waits about 0.1 s of real time, unaffected by Time.timeScale, before registering
			// with the manager.
			float timeNow = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup - timeNow < 0.1f) {
				yield return 0;
			}
			centralAdManager.RegisterUnit (gameObject, adType);

		}


		private IEnumerator FetchAd ()
		{
			// If GetDeviceId is still empty, it waits one second once and then fetches whether or
			// not an id has appeared.
			adRendered = false;
			Device.GetInstance ();
			if (Device.GetDeviceId().Count == 0) {
				float timeNow = Time.realtimeSinceStartup;
				while (Time.realtimeSinceStartup - timeNow < 1f) {
					yield return 0;
				}
			}
			FetchAdThread ();
		}
		/// <summary>
		/// The request runs on a new thread so a blocking network call does not stall frames. There
		/// are at most two attempts, and each failure (an exception, a non-200 status, or a reply
		/// with no ad) sleeps 10 s. After two failures nothing here schedules another fetch.
		/// Impression will not either, because impressionCounted is still true from the last ad.
		/// </summary>
		private void FetchAdThread(){
			Utils.SetLogs("Fetching Ad for Object: "+gameObject.name, CentralAdManager.LogLevel.Debug);
			// Start a new thread
			Thread thread = new Thread(() => {
				int num_of_attempts=0;
				while(num_of_attempts<2){
					string type = "";
					// Chooses the request type code from adType and passes it to RequestAd
					// unchanged.
					if(adType==AdType.In_App_Still){
						type = "NS";
					} 
					else if(adType==AdType.Native){
						type = "CN";
					} else if(adType==AdType.In_App_Video){
						type = "NV";
					}
					HttpWebResponse webResponse;
					try {
						webResponse = centralAdManager.RequestAd(type, adUnitId, ratio, requestId);
					} catch (WebException e) {
						// An error status, which throws here, or no connection is a failed attempt too.
						Utils.SetLogs("Error in Fetching Ad AdUnitID: "+(this.adUnitId)+" "+e.Message, CentralAdManager.LogLevel.Warning);
						// Closing the error response releases its connection before the retry.
						if (e.Response != null) e.Response.Close();
						Thread.Sleep(10*1000);
						num_of_attempts++;
						continue;
					}
					
					// Only status 200 is read. Any other code takes the else branch and counts as
					// a failed attempt.
					if((int)webResponse.StatusCode == 200){
						var Reader = new StreamReader(webResponse.GetResponseStream());
						string response = Reader.ReadToEnd();
						if (!ConvertResponseToAd(response)) {
							Utils.SetLogs("Ad not received for Ad-Unit id: "+adUnitId, CentralAdManager.LogLevel.Info);
							webResponse.Close();
							Thread.Sleep(10*1000);
						} else {
							adFetched = true;
							// Clearing these lets the new ad report one impression and one click
							// of its own.
							this.impressionCounted = false;
							this.adClicked=false;
							webResponse.Close();
							break;
						}
						
					} else {
						Utils.SetLogs("Error in Fetching Ad AdUnitID: "+(this.adUnitId), CentralAdManager.LogLevel.Warning);
						webResponse.Close();
						Thread.Sleep(10*1000);
					}
					num_of_attempts++;
				}
			});
			// Run thread
			thread.Start();
		}

		/// <summary>
		/// Video replies succeed when the VAST has at least one media file. Other replies are
		/// treated as an ad when the raw text contains "image" anywhere. Otherwise the text is read
		/// only for a request_id to send on the next request, and the method returns false.
		/// </summary>
		private bool ConvertResponseToAd (string response)
		{
			if (adType == AdType.In_App_Video) {
				this.vast = new VastParser ();
				vast.parseVast (response);
				if(vast.inLineVideo.media.Count>0){
					return true;
				} else {
					return false;
				}
			} else {
				if (response.Contains ("image")) {
					this.stillAd = new StillAd ();
					stillAd.parseAd (response);
					return true;
				} else {
					JSONNode jsonNode = JSON.Parse (response);
					if (jsonNode ["request_id"] != null) {
						this.requestId = jsonNode ["request_id"];
					}
					return false;
				}
			}
		}


		/// <summary>
		/// The delay is real time. For example, with refreshInterval 30 the next request starts
		/// about 30 s after the first impression, plus 10 s for each failed attempt.
		/// </summary>
		private IEnumerator RefreshAd(){
			float timeNow = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup - timeNow < refreshInterval) {
				yield return 0;
			}
			FetchAdThread ();
		}

		/// <summary>
		/// Video renders at once by handing the VAST to the controller. Still and native ads start
		/// downloads plus CheckImage, which renders once imageTex is set.
		/// </summary>
		private void LoadAd(){
			if (adType == AdType.In_App_Video) {
				if (videoAdCtrl == null) {
					Utils.SetLogs("VideoAdCtrl Script not found.Did you removed it or change the object name?", CentralAdManager.LogLevel.Warning);
					return;
				}
				AdJustAdType();
				if(vast!=null)
					videoAdCtrl.Load (vast);
				adRendered = true;
				if (OnAdLoaded != null) {
					OnAdLoaded();
				}
			}
			if (adType == AdType.In_App_Still || adType == AdType.Native) {
				if(stillAd.imageLink.Length > 0){
					// imageTex is nulled first so CheckImage waits for the new download rather
					// than seeing the previous ad's texture.
					imageTex = null;
					StartCoroutine (LoadAdImage (stillAd.imageLink, mainObjectName));
				}
				if (adType == AdType.Native) {
					// DisplayAd does not wait for the icon. If the icon arrives after display,
					// LoadAdImage puts it on the renderer itself.
					StartCoroutine (LoadAdImage (stillAd.iconLink, iconObjectName));
				}
				StartCoroutine (CheckImage ());
			}
		}

		public bool IsAdLoaded(){
			return adRendered;
		}

		/// <summary>
		/// On a download error nothing changes, so a failed main image leaves imageTex null and
		/// CheckImage keeps polling. GIF bytes are converted to PNG. LoadImage then resizes the
		/// 200x200 placeholder texture to the decoded size.
		/// </summary>
		private IEnumerator LoadAdImage(string imageUrl, string objectName){
			WWW www  = new WWW(imageUrl);
			yield return www;			
			if(string.IsNullOrEmpty(www.error)){
				// The icon shown until now is released as the new one replaces it.
				if (objectName == iconObjectName && iconTex != null) {
					Destroy (iconTex);
				}
				if (imageUrl.Contains (".gif")) {
					byte[] image = Utils.ChangeGifToPng (www.bytes);
					Texture2D tex = new Texture2D (200, 200);
					tex.LoadImage (image);
					if (objectName == mainObjectName) {
						imageTex = tex;
					} else if (objectName == iconObjectName) {
						iconTex = tex;
						// adRendered is cleared only by FetchAd, not by a refresh. On a refresh,
						// the new icon therefore appears as soon as it downloads, possibly before
						// the new main image.
						if (adRendered) {
							this.transform.Find (iconObjectName).GetComponent<Renderer> ().material.mainTexture = iconTex;
						}
					}
				} else {
					if (objectName == mainObjectName) {
						imageTex = www.texture;
					} else if (objectName == iconObjectName) {
						iconTex = www.texture;
						if (adRendered) {
							this.transform.Find (iconObjectName).GetComponent<Renderer> ().material.mainTexture = iconTex;
						}
					}

				}
			}

		}
		/// <summary>
		/// Polls once per frame until LoadAdImage stores the main texture.
		/// </summary>
		private IEnumerator CheckImage(){   
			while (imageTex==null) {
				yield return 0;				
			}
			DisplayAd ();
		}

		private void DisplayAd(){
			Utils.SetLogs("Displaying ad now for object: "+gameObject.name, CentralAdManager.LogLevel.Debug);
			// On a refresh the image shown until now is released as the new one replaces it.
			if (adRendered && imageTex != null) {
				Texture shown = transform.Find (mainObjectName).GetComponent<Renderer> ().material.mainTexture;
				if (shown != imageTex) {
					Destroy (shown);
				}
			}
			adRendered = true;
			if (OnAdLoaded != null) {
				OnAdLoaded();
			}
			// Reactivates the children for this ad type and hides the rest, e.g. Description and
			// AdIcon for a still ad.
			AdJustAdType ();
			if (imageTex != null) {
				transform.Find (mainObjectName).GetComponent<Renderer> ().material.mainTexture = imageTex;
			}
			if (stillAd.title.Length > 0) {
				GameObject obj = transform.Find (titleName).gameObject;
				if (obj != null) {
					obj.GetComponent<TextMesh> ().text = Utils.ParagraphString(stillAd.title, 14, 1);
				}
			}
			if (stillAd.action.Length > 0) {
				GameObject obj = transform.Find (actionName).gameObject;
				if (obj != null) {
					obj.GetComponent<TextMesh> ().text = Utils.ParagraphString(stillAd.action, 8, 1);
				}
			}
			// Native ads also get the icon, if it has already downloaded, and the description
			// text.
			if (adType == AdType.Native) {

				if (iconTex != null) {
					transform.Find (iconObjectName).GetComponent<Renderer> ().material.mainTexture = iconTex;
				}
				if (stillAd.description.Length > 0) {
					GameObject obj = transform.Find (descriptionName).gameObject;
					if (obj != null) {
						obj.GetComponent<TextMesh> ().text = Utils.ParagraphString(stillAd.description, 14, 2);
					}
				}
			}
		}

		/// <summary>
		/// Video slots send no tracking here but still schedule the refresh, which refetches and
		/// reloads the video.
		/// </summary>
		public void Impression ()
		{
			if (!impressionCounted && adRendered) {
				impressionCounted = true;
				if (adType == AdType.In_App_Still || adType == AdType.Native) {
					Utils.MakeRequest (stillAd.impressionTracking);
				}
				StartCoroutine (RefreshAd ());
			}
		}

		/// <summary>
		/// Acts once per ad while rendered. Impression runs first, so a click reports an impression
		/// even if none was reported yet; if one was, the call does nothing. In VR mode the landing
		/// URL goes through DetectRedirect before opening.
		/// </summary>
		public void Click(){
			if (!adClicked && adRendered) {
				adClicked=true;
				if (adType == AdType.In_App_Still || adType == AdType.Native) {
					Impression ();
					Utils.MakeRequest (stillAd.clickTracking);
					string url = "";
					if (centralAdManager.vrEnabled) {
						url = Utils.DetectRedirect (stillAd.landingUrl);
					} else {
						url = stillAd.landingUrl;
					}
					Utils.OpenUrl (url, centralAdManager.vrEnabled);
				} else if (adType == AdType.In_App_Video) {
					if (videoAdCtrl == null) {
						Utils.SetLogs("VideoAdCtrl Script not found.Did you removed it or change the object name?", CentralAdManager.LogLevel.Warning);
						return;
					}
					videoAdCtrl.Click(centralAdManager.vrEnabled);
				}
			}
		}

		/// <summary>
		/// Play, Pause and SetVolume forward to the video controller and only log when it is
		/// absent.
		/// </summary>
		public void Play ()
		{
			if (videoAdCtrl == null) {
				Utils.SetLogs("VideoAdCtrl Script not found.Did you removed it or change the object name?", CentralAdManager.LogLevel.Warning);
				return;
			}
			videoAdCtrl.Play ();
		}

		public void Pause ()
		{
			if (videoAdCtrl == null) {
				Utils.SetLogs("VideoAdCtrl Script not found.Did you removed it or change the object name?", CentralAdManager.LogLevel.Warning);
				return;
			}

			videoAdCtrl.Pause ();
		}

		public void SetVolume (float volume)
		{
			if (videoAdCtrl == null) {
				Utils.SetLogs("VideoAdCtrl Script not found.Did you removed it or change the object name?", CentralAdManager.LogLevel.Warning);
				return;
			}
			videoAdCtrl.SetVolume (volume);
		}
		public void AdJustAdType(){
			if (adType == AdType.In_App_Still) {
				ActivateObjects (inAppStillObj);
			}
			if (adType == AdType.In_App_Video) {
				ActivateObjects (inAppVideoObj);
			}
			if (adType == AdType.Native) {
				ActivateObjects (nativeObj);
			}
			// Writes to sharedMaterial, which changes every renderer using that material.
			// SetDefaultTexture uses material, which gives this renderer its own instance.
			if (backgroundTexture != null && (adType != AdType.In_App_Video)) {
				var background = transform.Find ("Background").gameObject;
				background.GetComponent<Renderer> ().sharedMaterial.mainTexture = backgroundTexture;
			}
		}

		private void ActivateObjects(string[] objArray){
			// Passing true includes inactive children so that pieces hidden earlier can be shown
			// again.
			var componentsInChildren = gameObject.GetComponentsInChildren<Transform>(true); 
			for (int i = 0; i < componentsInChildren.Length; i++)
			{       
				// The root is skipped so the slot never deactivates itself.
				if (componentsInChildren[i] != transform)
				{
					int index = System.Array.IndexOf(objArray, componentsInChildren[i].name);
					if(index>-1){
						ShowObject(componentsInChildren[i], true);
					}else{
						ShowObject(componentsInChildren[i], false);
					}
				}

			}
		}

		private void ShowObject (Transform trans, bool flag) {
			trans.gameObject.SetActive(flag);
		}
		/// <summary>
		/// Every Find path for the chosen type must exist: Find returns null for a missing child,
		/// and setting localPosition on it then throws.
		/// </summary>
		public void AdjustDimension(){
			// For example, R256x135 gives index 2, so the arrays are read at element 1.
			int index = (int)dimensionRatio;
			if (adType == AdType.In_App_Video) {
				Transform background = gameObject.transform.Find("Background");
				background.localPosition = backgroundPositionVideo;
				background.localScale = backgroundScaleVideo;
			} else if(adType==AdType.In_App_Still){
				Transform background = gameObject.transform.Find("Background");
				background.localPosition = backgroundPositionStill[index-1];
				background.localScale = backgroundScaleStill[index-1];

				Transform title = gameObject.transform.Find("Title");
				title.localPosition = titlePositionStill;
				title.localScale = titleScaleStill;
				Transform action = gameObject.transform.Find("Action");
				action.localPosition = actionPositionStill;
				action.localScale = actionScaleStill;
				Transform adcontainer = gameObject.transform.Find("AdContainer");
				adcontainer.localPosition = adcontainerPositionStill[index-1];
				adcontainer.localScale = adcontainerScaleStill[index-1];
				Transform adimage = gameObject.transform.Find("AdContainer/AdImage");
				adimage.localPosition = adimagePositionStill[index-1];
				adimage.localScale = adimageScaleStill[index-1];
			} else if(adType==AdType.Native){
				Transform background = gameObject.transform.Find("Background");
				background.localPosition = backgroundPositionNative[index-1];
				background.localScale = backgroundScaleNative[index-1];

				Transform title = gameObject.transform.Find("Title");
				title.localPosition = titlePositionNative;
				title.localScale = titleScaleNative;
				Transform action = gameObject.transform.Find("Action");
				action.localPosition = actionPositionNative;
				action.localScale = actionScaleNative;
				Transform adcontainer = gameObject.transform.Find("AdContainer");
				adcontainer.localPosition = adcontainerPositionNative[index-1];
				adcontainer.localScale = adcontainerScaleNative[index-1];
				Transform adimage = gameObject.transform.Find("AdContainer/AdImage");
				adimage.localPosition = adimagePositionNative[index-1];
				adimage.localScale = adimageScaleNative[index-1];
				Transform adicon = gameObject.transform.Find("AdContainer/AdIcon");
				adicon.localPosition = adiconPositionNative[index-1];
				adicon.localScale = adiconScaleNative;
				Transform description = gameObject.transform.Find("Description");
				description.localPosition = descriptionPositionNative;
				description.localScale = descriptionScaleNative;
			}
		}

		/// <summary>
		/// When no default texture is set, this does nothing and the children keep their prefab
		/// states until an ad displays.
		/// </summary>
		private void SetDefaultTexture(){
			if (defaultTexture != null) {
				ActivateObjects (defaultObj);
				GameObject background = transform.Find ("Background").gameObject;
				background.GetComponent<Renderer> ().material.mainTexture = defaultTexture;
			} 
		}
	}
}
