/*
 * Holds one still or native ad read from a JSON reply: image, icon and landing links, display
 * texts, and lists of impression and click tracking URLs. The constructor starts every string
 * empty and every list empty, so callers can test Length without null checks.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Web;
using SimpleJSON;

namespace PridaDex
{
	class StillAd
	{
		public List<string> clickTracking { get; set;}
		public List<string> impressionTracking { get; set;}
		public string landingUrl { get; set;}
		public string imageLink { get; set;}
		public bool adChanged { get; set;}

		public string title { get;set;}
		public string action { get;set;}
		public string description { get;set;}
		public string iconLink { get; set;}

		public StillAd(){
			this.clickTracking = new List<string> ();
			this.impressionTracking = new List<string> ();
			this.landingUrl = "";
			this.imageLink = "";
			this.title = "";
			this.action  = "";
			this.description = "";
			this.iconLink = "";
			this.adChanged = false;
		}

		/// <summary>
		/// Each string field is set from its key, or to empty when the key is absent, so parsing a
		/// second reply overwrites every string.
		/// </summary>
		public void parseAd(string adString){
			JSONNode jsonNode = JSON.Parse (adString);
			if (jsonNode ["image"] != null)
				imageLink = jsonNode ["image"];
			else
				imageLink = "";
			if (jsonNode ["lp"] != null)
				landingUrl = jsonNode ["lp"];
			else
				landingUrl = "";
			if (jsonNode ["title"] != null)
				title = jsonNode ["title"];
			else
				title = "";
			if (jsonNode ["action"] != null)
				action = jsonNode ["action"];
			else
				action = "";
			if (jsonNode ["description"] != null)
				description = jsonNode ["description"];
			else
				description = "";
			if (jsonNode ["icon"] != null)
				iconLink = jsonNode ["icon"];
			else
				iconLink = "";
			// The tracking lists are appended to, not cleared. AdsScript creates a new StillAd for
			// each reply, so the lists hold only that reply's URLs.
			if (jsonNode ["impressionTracking"] != null) {
				JSONNode node = jsonNode ["impressionTracking"];
				for (int i = 0; i < node.Count; i++) {
					impressionTracking.Add (node [i]);
				}
			}
			if (jsonNode ["clickTracking"] != null) {
				JSONNode node = jsonNode ["clickTracking"];
				for (int i = 0; i < node.Count; i++) {
					clickTracking.Add (node [i]);
				}
			}
			adChanged = true;

		}
	}

}
