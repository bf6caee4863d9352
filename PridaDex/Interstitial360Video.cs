using UnityEngine;
using System;

namespace PridaDex
{
	public class Interstitial360Video
	{
		const string VR_MODE="VR";
		const string NORMAL_MODE="NM";

		public enum MEDIAPLAYER_STATE
		{
			LOADING,
			LOADED,
			PLAYING,
			CLOSED,
			CLICKED,
			COMPLETED,
			ERROR
		}

		public delegate void AdLoaded();
		public delegate void AdError(String msg);
		public delegate void AdDisplayed();
		public delegate void AdDismissed();
		public delegate void AdCompleted();
		public delegate void AdClicked();

		public static AdLoaded OnAdLoaded;
		public static AdError OnAdError;
		public static AdDisplayed OnAdDisplayed;
		public static AdDismissed OnAdDismissed;
		public static AdCompleted OnAdCompleted;
		public static AdClicked OnAdClicked;

		private CentralAdManager centralAdManager;
		AndroidJavaObject javaObj=null;

		public Interstitial360Video ()
		{
#if UNITY_ANDROID
			if (Application.platform == RuntimePlatform.Android) {
				GetJavaObject ();
			}
#endif
			GetCentralAdManager ();
		}

		private CentralAdManager GetCentralAdManager ()
		{
			if (centralAdManager == null) {
				GameObject adManager = GameObject.Find (Utils.OWNER_NAME + "AdManager");
				if (adManager == null) {
					Utils.SetLogs ("Ad manager object not found. Did you change the name?", CentralAdManager.LogLevel.Error);
					centralAdManager = null;
					return null;
				}
				centralAdManager = adManager.GetComponent<CentralAdManager> ();
				if (centralAdManager == null) {
					Utils.SetLogs ("CentralAdManager script not found. Did you removed the script?", CentralAdManager.LogLevel.Error);
					centralAdManager = null;
					return null;
				}

			}
			return centralAdManager;
		}

		private AndroidJavaObject GetJavaObject(){
			#if UNITY_ANDROID
			if (Application.platform == RuntimePlatform.Android && javaObj==null) {
				AndroidJavaClass unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
				AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");
				currentActivity.Call ("runOnUiThread", new AndroidJavaRunnable (() => {
					javaObj = new AndroidJavaObject ("com.vadrnet.pridadex.Interstitial", currentActivity);
					javaObj.Call ("setAdListeners", new AdCallbacks ());
				}));
			}
			#endif
			return javaObj;
		}

		public void loadAd (string adId)
		{	
			
			GetCentralAdManager ();

			if (centralAdManager == null) {
				return;
			}
#if UNITY_ANDROID
			if (Application.platform == RuntimePlatform.Android) {
				AndroidJavaClass unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
				AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");
				AndroidJavaObject obj = GetJavaObject ();
				string mode = VR_MODE;
				if (!centralAdManager.vrEnabled) {
					mode = NORMAL_MODE;
				}
				if (obj != null) {
					currentActivity.Call ("runOnUiThread", new AndroidJavaRunnable (() => {
						GetJavaObject ().Call ("loadAd", mode, adId, centralAdManager.test);
					}));
				} else {
					Utils.SetLogs ("PridaDex initializing. Please try loading add after some time.", CentralAdManager.LogLevel.Warning);
				}
			}
#endif
		}

		public void displayAd ()
		{
#if UNITY_ANDROID
			if (Application.platform == RuntimePlatform.Android) {
				AndroidJavaClass unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
				AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");
				AndroidJavaObject obj = GetJavaObject ();
				if (obj != null) {
					currentActivity.Call ("runOnUiThread", new AndroidJavaRunnable (() => {
						GetJavaObject ().Call ("displayAd");
					}));
				} else {
					Utils.SetLogs ("PridaDex initializing. Please try loading add after some time.", CentralAdManager.LogLevel.Warning);
				}
			} 
#endif
		}

		public bool isAdLoaded ()
		{
#if UNITY_ANDROID
			if (Application.platform == RuntimePlatform.Android) {
				AndroidJavaObject obj = GetJavaObject ();
				if (obj != null) {
					bool status = obj.Call<bool> ("isAdLoaded");
					return status;
				} 
			}
#endif
			return false;
		}

		class AdCallbacks : AndroidJavaProxy
		{

			public AdCallbacks():base("com.vadrnet.pridadex.AdEventListener")
			{

			}

			void onAdLoadError(string msg)
			{
				if (OnAdError != null) {
					OnAdError (msg);
				}


			}

			void onAdLoaded()
			{
				if (OnAdLoaded != null) {
					OnAdLoaded ();
				}

			}

			void onAdDisplayed()
			{
				if (OnAdDisplayed != null) {
					OnAdDisplayed ();
				}

			}

			void onAdDismissed()
			{
				if (OnAdDismissed != null) {
					OnAdDismissed ();
				}
			}

			void onAdCompleted()
			{
				if (OnAdCompleted != null) {
					OnAdCompleted ();
				}
			}

			void onAdClicked()
			{
				if (OnAdClicked != null) {
					OnAdClicked ();
				}

			}
		}
	}
}
