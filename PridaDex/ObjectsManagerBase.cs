/*
 * Base component with empty virtual hooks for showing and hiding an interstitial video, a store
 * page and an iOS web view. Calls that a subclass does not override do nothing.
 */
using UnityEngine;
using SimpleJSON;

namespace PridaDex
{
	public class ObjectsManagerBase : MonoBehaviour {

		public virtual void DisplayInterstitialVideo(InterstitialVideo video, VastParser vast){

		}

		public virtual void HideInterstitialVideo(){
			
		}

		public virtual void DisplayPlayStore(string url){		
		}

		public virtual void HidePlayStore(){

		}

		public virtual void DisplayAppStoreFromWebview(string url){
		}

		public virtual void HideiOSWebview(){

		}

		public virtual void DisplayiOSWebview(string url){

		}
	}
}
