/*
 * Loads and shows a full-screen video ad. loadAd sends a request on a background thread, parses
 * the VAST answer and downloads the first media file to local storage. When the download finishes
 * the ad counts as loaded, and OnAdLoaded is raised on the main thread through CentralAdManager's
 * queue. displayAd then passes the parsed VAST to the scene's ObjectsManagerBase. The public
 * Displayed, Click, Finished, Dismissed and Error methods raise static events, so every instance
 * reaches the same subscribers.
 */
using UnityEngine;
using System.Threading;
using System;
using System.Net;
using System.IO;
using System.ComponentModel;

namespace PridaDex
{
    public class InterstitialVideo
    {
        public delegate void AdLoaded();
        public delegate void AdError(string msg);
        public delegate void AdDisplayed();
        public delegate void AdDismissed();
        public delegate void AdCompleted();
        public delegate void AdClicked();
        
        private VastParser vast;
        public static string sceneToLoad;
        public static AdLoaded OnAdLoaded;
        public static AdError OnAdError;
        public static AdDisplayed OnAdDisplayed;
        public static AdDismissed OnAdDismissed;
        public static AdCompleted OnAdCompleted;
        public static AdClicked OnAdClicked;
        /// <summary>
        /// Found by name and cached by GetCentralAdManager; adManager is the GameObject it sits on.
        /// </summary>
        CentralAdManager centralAdManager;
        GameObject adManager;
        /// <summary>
        /// Set only when a media download finishes without error; cleared on each load, on a failed
        /// download and on display.
        /// </summary>
        bool adLoaded;
        /// <summary>The file the media is downloaded to; the screen plays it.</summary>
        public string videoFile { get; private set; }

        /// <summary>
        /// Looks up the manager with GameObject.Find, a Unity call that belongs on the main thread,
        /// so instances should be created there.
        /// </summary>
        public InterstitialVideo()
        {
            GetCentralAdManager();
            adLoaded = false;
            vast = new VastParser();
        }

        public void Error(string msg)
        {
            if (OnAdError != null)
            {
                OnAdError(msg);
            }
        }

        public void Click()
        {
            if (OnAdClicked != null)
            {
                OnAdClicked();
            }
        }

        public void Finished()
        {
            if (OnAdCompleted != null)
            {
                OnAdCompleted();
            }
        }

        public void Dismissed()
        {
            if (OnAdDismissed != null)
            {
                OnAdDismissed();
            }
            // Also asks the scene's ObjectsManagerBase to hide the video, if the manager object
            // carries one.
            ObjectsManagerBase objectsManager = adManager.GetComponent<ObjectsManagerBase>();
            if (objectsManager != null)
            {
                objectsManager.HideInterstitialVideo();
                Utils.SetLogs("Closing Interstitial Video", CentralAdManager.LogLevel.Debug);
            }
        }

        public void Displayed()
        {
            if (OnAdDisplayed != null)
            {
                OnAdDisplayed();
            }
        }

        /// <summary>
        /// Work runs on a background thread. OnAdLoaded and OnAdError are marshalled to the main
        /// thread through CentralAdManager.Enqueue.
        /// </summary>
        public void loadAd(string adUnitId)
        {
            // The manager is looked up on the calling thread before the worker starts; the worker
            // only uses the cached reference.
            GetCentralAdManager();
            if (centralAdManager == null)
            {
                return;
            }
            adLoaded = false;
            // Read before the thread starts and captured by the worker's closure.
            string path = Utils.GetPath();
            Thread loadAds = new Thread(() =>
            {
                Utils.SetLogs("Fetching interstitial ad", CentralAdManager.LogLevel.Debug);

                // A single attempt. A failed request, or an answer with no media, reports OnAdError.
                try
                {
                    for (int retry = 0; retry < 1; retry++)
                    {
                        // Blocks the worker thread until the server answers or the request throws.
                        HttpWebResponse httpResponse = centralAdManager.RequestAd("IV", adUnitId, 1.77, "");
                        string readResult = new StreamReader(httpResponse.GetResponseStream()).ReadToEnd();
                        httpResponse.Close();
                        vast = new VastParser();
                        vast.parseVast(readResult);
                        if (vast.inLineVideo.media.Count > 0)
                        {
                            // On success the worker ends here; OnAdLoaded comes later, from
                            // DownloadCompleted.
                            DownloadInterstitialAdAsync(path);
                            return;
                        }
                        else
                        {
                            Utils.SetLogs("Interstitial Ad not received", CentralAdManager.LogLevel.Warning);
                            CentralAdManager.Enqueue(() => Error("Interstitial Ad not received"));
                        }
                    }
                }
                catch (Exception e)
                {
                    Utils.SetLogs("Error in fetching Interstitial ad: " + e.Message, CentralAdManager.LogLevel.Warning);
                    CentralAdManager.Enqueue(() => Error(e.Message));
                }
            });
            loadAds.Start();
        }
        
        /// <summary>
        /// Caches the manager after the first successful lookup of Utils.OWNER_NAME + "AdManager".
        /// While either the object or its component is missing, it logs an error and returns null,
        /// and later calls search again.
        /// </summary>
        CentralAdManager GetCentralAdManager()
        {
            if (centralAdManager == null)
            {
                adManager = GameObject.Find(Utils.OWNER_NAME + "AdManager");
                if (adManager == null)
                {
                    Utils.SetLogs("Ad manager object not found. Did you change the name?", CentralAdManager.LogLevel.Error);
                    centralAdManager = null;
                    return null;
                }
                centralAdManager = adManager.GetComponent<CentralAdManager>();
                if (centralAdManager == null)
                {
                    Utils.SetLogs("CentralAdManager script not found. Did you removed the script?", CentralAdManager.LogLevel.Error);
                    centralAdManager = null;
                    return null;
                }
            }
            return centralAdManager;
        }

        public bool isAdLoaded()
        {
            return adLoaded;
        }

        /// <summary>
        /// Shows the ad only when a download has finished, and then clears vast, so each loaded ad
        /// can be displayed once.
        /// </summary>
        public void displayAd()
        {
            GetCentralAdManager();
            if (centralAdManager == null)
            {
                return;
            }
            if (adLoaded)
            {
                // Clearing adLoaded first means a second call does nothing until another load
                // completes.
                adLoaded = false;
                ObjectsManagerBase objectsManager = adManager.GetComponent<ObjectsManagerBase>();
                
                if (vast == null)
                {
                    return ;
                }
                // Without an ObjectsManagerBase on the manager object nothing is shown, but vast
                // is still cleared.
                if(objectsManager != null) objectsManager.DisplayInterstitialVideo(this, vast);
                vast = null;
            }
        }

        void DownloadInterstitialAdAsync(string path)
        {
            // Downloads only the first media file. The file name embeds Animator.StringToHash of
            // the URL, so the same URL always maps to the same file, and a repeat download writes
            // over it.
            if (vast != null && vast.inLineVideo.media.Count > 0)
            {
                string url = vast.inLineVideo.media[0].videoPath;
                // For example, a file name ad.v2.mp4 splits into ad, v2 and mp4.
                string[] parts = Path.GetFileName(new Uri(url).AbsolutePath).Split('.');
                // The text after the last '.' of the URL's file name becomes the file extension.
                string format = parts[parts.Length - 1];
                // Sets a process-wide callback on ServicePointManager that accepts a server
                // certificate only when there are no policy errors; it applies to every later
                // HTTPS request in the process.
                ServicePointManager.ServerCertificateValidationCallback = delegate (object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
                {
                    return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                };
                WebClient webClient = new WebClient();
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadCompleted);
                videoFile = path + "video" + Animator.StringToHash(url) + "." + format;
                webClient.DownloadFileAsync(new Uri(url), videoFile);
            }
            else
            {
                adLoaded = false;
            }
        }

        void adLoadSuccessful()
        {
            if (OnAdLoaded != null)
                OnAdLoaded();
        }

        /// <summary>
        /// The WebClient is disposed first in both outcomes. On error, OnAdError is queued only if
        /// there is a subscriber at that moment. On success, adLoaded is set before OnAdLoaded is
        /// queued, so isAdLoaded is already true when subscribers run.
        /// </summary>
        void DownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            if (e.Error != null)
            {
                Utils.SetLogs("Error in fetching Interstitial ad: "+e.Error.Message, CentralAdManager.LogLevel.Warning);
                adLoaded = false;
                if (OnAdError != null)
                {
                    CentralAdManager.Enqueue(() => Error(e.Error.Message));
                }
            }
            else
            {
                Utils.SetLogs("Interstitial Ad Ready", CentralAdManager.LogLevel.Info);
                adLoaded = true;
                CentralAdManager.Enqueue(() => adLoadSuccessful());
            }
        }
    }
}
