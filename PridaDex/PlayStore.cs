using UnityEngine;
using SimpleJSON;
using System;
using System.Collections;

namespace PridaDex
{
	public class PlayStore : MonoBehaviour
	{
		string appStoreId;
		string contentRating;
		string developer;
		float rating;
		string ratingNumbers;
		string downloads;
		string logoLink;
		string[] screenshots;
		string price;
		string fileSize;
		string[] reviewerName;
		string[] reviewRating;
		string[] reviewTitle;
		string[] reviewDescription;
		string[] reviewIconLink;
		int numberOfImages;
		int numberOfReviews;
		int imageAtFront;
		Camera mainSceneCamera;
		Texture2D[] textureArray;
		GameObject starTrooper;
		GameObject[] screenshotObjects;
		GameObject appIcon;
		GameObject descriptionObject;
		GameObject additionalInfo;
		TextMesh titleMesh;

		// This is the title of the app as retrieved from the server
		public string title { get; set; }
		public string appStoreFullLink { get; set; }
		// This is the description of the app as retrieved from the server
		public string description { get; set; }
		public string packageName { get; set; }
		public string playStoreUrl { get; set; }

		// These values are only updated when the screenshots are touched
		// This rotates the screenshot carousel counter clockwise or sets the carousel to scroll to the right
		public bool canRotateScreenshots { get; set; }
		// This flag tells the carousel to stop rotating or to stop wanting to center on a screenshot
		public bool isViewRotating { get; set; }

		/* ------------------------- Native Platform Constraints ------------------------- */
		// The star rating object that is currently enabled
		GameObject activeStarRating = null;
		/* ------------------------- End Native Platform Constraints ------------------------- */

		/* ------------------------- Server App Retrieval ------------------------- */
		// The link to the server app to retrieve
		public string hitUrl = "http://store-data.example/getappdata/details/";
		/* ------------------------- End Server App Retrieval ------------------------- */

		/* ------------------------- Screenshot rotation ------------------------- */
		// This is the time, since canRotateScreenshots was set to true, to rotate the screenshots untouched
		float rotationOnTime = 0f;

		// This is the virtual time that has passed since the last frame
		float lastFrameRealTime = 0f;

		// This flag tells the screenshots not to rotate on the first frame
		bool firstFrame = true;
		/* ------------------------- End Screenshot rotation ------------------------- */

		// Update is called once per frame
		void Update ()
		{
			// Get the realtime of the frame
			lastFrameRealTime = Time.realtimeSinceStartup;

			// Used to not run the screenshot rotation in the first frame
			if(firstFrame)
			{
				// The first frame is skipped before any raycast. It runs before the camera is
				// fetched in initPlayStore, if that call has not happened yet.
				firstFrame = false;
				return;
			}

			// Check the point that the MainSceneCamera is facing at the screenshots
			RaycastHit hitInfo;
			// The ray reaches only 40 units, so screenshots further away than that never count as
			// looked at.
			bool hit = Physics.Raycast(mainSceneCamera.transform.position, mainSceneCamera.transform.forward, out hitInfo, 40f);

			// Get the index of the screenshot the camera's faciong
			int hitIndex = -1;

			if(hit)
			{
				// Stop facing the screenshots to start the five second timer to unrotate the screenshots
				// Or relock the screenshots after the five second waiting period has passed
				for(int i = 0; i < numberOfImages; i++) {
					// Instance IDs are compared to find out which screenshot quad, if any, the ray
					// struck. Hits on other colliders leave hitIndex at -1.
					if (hitInfo.transform.GetInstanceID() == screenshotObjects[i].transform.GetInstanceID())
					{
						hitIndex = i;
						break;
					}
				}

				// Check if the main scene camera is facing towards any of the screenshots
				if (hitIndex == -1)
				{
					// Check if the image not facing the camera timer has been set
					if (rotationOnTime == 0)
					{
						// Set the timer, in real time, of when an image in the carousel is not being faced
						rotationOnTime = lastFrameRealTime;
					}
					// If the difference between the virtual time since the last frame and the real time the image turned<br>
					// Meaning the time that the screenshot carousel has to wait to stop waiting for the MainSceneCamera to face a screenshot
					// Is it greater than five seconds
					// If so we can revert the screenshot carousel to the front facing screenshot
					else if(lastFrameRealTime - rotationOnTime > 5f)
					{
						canRotateScreenshots = false;
						rotationOnTime = 0;
					}
				}
				else
				{
					// The screenshot carousel can be reverted to the front facing screenshot
					// Since we cannot stop the screenshot carousel in this situation
					rotationOnTime = 0;
				}

				// To prevent any rotation from the values given by the server component
				// This is to prevent it from rotating when it has to show the user's hands and the user completed<br>
				// The rotation command
				if (!isViewRotating)
				{
					// Check to see if the front facing screenshot is facing the camera to allow rotation of the screenshots
					if (!canRotateScreenshots & hitIndex == imageAtFront)
					{
						// We can then allow to carousel to rotate
						canRotateScreenshots = true;
					}

					// We then check whether we can update the screenshot rotation and accept input from the user
					// That the screenshot carousel is allowed to rotate
					else if (canRotateScreenshots)
					{
						// If the index going to the right
						if (imageAtFront < hitIndex)
						{
							MoveLeft(0.15f);
						}
							// If the image index is the best of the given images
							// and the front image is greater in index than the one that the screenshot is facing
						else if (hitIndex != -1 & imageAtFront > hitIndex)
						{
							MoveRight(0.15f);
						}
							//If the front image index is facing the main scene camera and the angle is large enough
							//Allow the monitors to rotate during those times to show the user's hands is the oculus<br>
							//Unity view
						else if (imageAtFront == hitIndex)
						{
							// Get the x coordinate of the front image
							float xCoord = screenshotObjects[imageAtFront].transform.localPosition[2];
							// Check if the front image is passed the user's view on the left of the main scene camera
							if(xCoord < -1f)
							{
								MoveRight(0.15f);
							}
							// Check if the front image is passed the user's view on the right of the main scene camera
							else if(xCoord > 1f)
							{
								MoveLeft(0.15f);
							}
						}
					}
				}
			}

			// This runs every frame, hit or not. Any time the timer has been reset to zero it
			// restarts here, so rotation turns off five real seconds after the last reset.
			if (rotationOnTime == 0)
			{
				rotationOnTime = lastFrameRealTime;
			}
			// Check if the last image frontface face was five seconds, in  realtime seconds
			else if(lastFrameRealTime - rotationOnTime > 5f)
			{
				canRotateScreenshots = false;
				rotationOnTime = 0;
			}



		}

		/* ------------------------- Screenshot Functions ------------------------- */
		/* Coroutine to fetch the <size> number of screenshots in the form of Texture2D
     * These are then applied to the corresponding quads
     */
		IEnumerator FetchTexture()
		{
			// Go through the set of screenshots to retrieve them from the links the server provides
			for (int i = 0; i < numberOfImages; i++) {
				// Retrieve a temporary WWW object to retrieve the texture from the image link
				WWW www = new WWW (screenshots [i]);
				//yield to retrieve the actual texture
				yield return www;
				//store the texture for later access in a texture array; each read of www.texture
				//makes a new texture, so it is read once
				textureArray [i] = www.texture;
				//scale the image according to their ratio to prevent stretching
				int width = textureArray [i].width;
				int height = textureArray [i].height;
				Vector3 scale = screenshotObjects [i].transform.localScale;
				// Scales depth by the texture's aspect ratio so the quad keeps the image's
				// proportions, e.g. a 1080x1920 image multiplies the z scale by 1920/1080, about
				// 1.78. A zero width would divide by zero.
				scale [2] = scale [2] * height / width;
				screenshotObjects [i].transform.localScale = scale;
				Vector3 position = screenshotObjects [i].transform.position;
				screenshotObjects [i].transform.position = position;
				//set the shader and the next texture in the Renderer component of their respective
				//quad
				Renderer r = screenshotObjects [i].GetComponent<Renderer> ();
				r.material.mainTexture = textureArray [i];
				www.Dispose ();
			}
		}
		/* ------------------------- End Screenshot Functions ------------------------- */

		/* ------------------------- Global Server Functions ------------------------- */

		public void initPlayStore (string urlApp)
		{
			isViewRotating = false;
			canRotateScreenshots = false;

			mainSceneCamera = Camera.main;
			// GameObject.Find returns null for missing or inactive objects, and the .gameObject
			// call on it then throws. These scene objects must exist and be active before this
			// method is called.
			starTrooper = GameObject.Find ("StarTrooper").gameObject;
			appIcon = GameObject.Find ("AppIcon").gameObject;
			titleMesh = (TextMesh)GameObject.Find ("AppName").gameObject.GetComponent (typeof(TextMesh));
			descriptionObject = GameObject.Find ("DescriptionText").gameObject;
			additionalInfo = GameObject.Find ("DetailsText").gameObject;

			if (Application.platform == RuntimePlatform.Android)
			{
				if (urlApp.Length > 0) {
					// Get the appId from the url passed in by the user

					Uri uri = new Uri (urlApp);

					// Uri.Query starts with '?', so element 1 is the text after it. With no query
					// string, index 1 is out of range and throws.
					string query = uri.Query.Split ('?') [1];

					string[] list = query.Split ('&');

					string packageName = "";

					for (int i = 0; i < list.Length; i++) {
						string[] queryValues = list [i].Split ('=');
						// Only pairs that have a value are taken. If "id" appears more than once,
						// the last one wins.
						if (queryValues.Length > 1 && queryValues [0] == "id") {
							packageName = queryValues [1];
						}
					}

					// Assign AppStore / PlayStore Urls
					this.playStoreUrl = urlApp;
					this.packageName = packageName;

					// Call the server's API with the appId
					StartCoroutine (GetPlaystoreAppDetails ());
				}
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				if (urlApp.Length > 0) {
					if (urlApp.Contains ("/id")) {
						Debug.Log ("Webview Debug: contains /id");
					} else {
						Debug.Log ("Webview Debug: does not contains /id");
					}
					Debug.Log ("Webview Debug: Within playstore with url: " + urlApp);
					// Get the appId from the url passed in by the user

					appStoreFullLink = urlApp;

					if (urlApp.Contains ("/id")) {

						Debug.Log ("Webview Debug: finding id for type /id");

						// Everything after the first "/id" is kept. The query is then stripped, so
						// ".../id123?x=1" gives "123".
						string[] strArray = urlApp.Split(new string[] { "/id" }, StringSplitOptions.None);

						string idAndQuery = strArray [1];

						Debug.Log ("Webview Debug: id found is: " + idAndQuery);

						appStoreId = idAndQuery.Split ('?') [0];
					}
					else {

						Debug.Log ("Webview Debug: finding id for type id=");

						Uri uri = new Uri (urlApp);

						string query = uri.Query.Split ('?') [1];

						Debug.Log ("Query: " + query);

						string[] list = query.Split ('&');

						for (int i = 0; i < list.Length; i++) {
							string[] queryValues = list [i].Split ('=');
							if (queryValues.Length > 1 && queryValues [0] == "id") {
								appStoreId = queryValues [1];

								Debug.Log ("Webview Debug: id found is: " + queryValues [1]);
							}
						}
					}

					Debug.Log ("Webview Debug: App id found is : " + appStoreId);

					GameObject buttons = transform.Find ("Plane1").gameObject.transform.Find ("DiscoverTab").gameObject;

					GameObject option3 = buttons.transform.Find ("Option3").gameObject;
					GameObject option5 = buttons.transform.Find ("Option5").gameObject;
					GameObject option4 = buttons.transform.Find ("Option4").gameObject;

					// The option buttons shift up by one slot to close the gap left by the hidden
					// Option3. Option5 must be moved first, before Option4's old position is
					// overwritten.
					option5.transform.localPosition = option4.transform.localPosition;
					option4.transform.localPosition = option3.transform.localPosition;

					option3.GetComponent<Renderer> ().enabled = false;
					option3.GetComponent<Collider> ().enabled = false;

					Vector3 buttonsPosition = buttons.transform.localPosition;
					buttonsPosition[2] = -0.16f;
					buttons.transform.localPosition = buttonsPosition;
					StartCoroutine (GetAppstoreAppDetails ());
				}
			}
		}

		/* Coroutine to fetch logo texture from server. Replaces the default texture on
    * the corresponding quad
    */
		IEnumerator FetchOtherImages()
		{
			// Create a temporary logo www object to retrieve the logo's texture
			WWW www1 = new WWW (logoLink);

			//Yield until the www object has retrieved the logo link's texture
			yield return www1;

			//Set the logo texture in the renderer for the appIcon quad
			Renderer r = appIcon.GetComponent<Renderer> ();
			r.material.mainTexture = www1.texture;

			if(Application.platform != RuntimePlatform.IPhonePlayer)
			{
				// Get a reference to the reviews plane
				GameObject reviewPlane = transform.Find("Plane4").gameObject;

				//Enable all the respective review related objects
				GameObject reviewHeading = reviewPlane.transform.Find ("Reviews").gameObject;

				Renderer reviewRenderer = reviewHeading.GetComponent<Renderer>();
				reviewRenderer.enabled = true;

				GameObject reviewLine = reviewPlane.transform.Find ("HighlightLine").gameObject;

				reviewRenderer = reviewLine.GetComponent<Renderer>();
				reviewRenderer.enabled = true;

				reviewPlane.transform.Find ("MainGameButtons").gameObject.transform.Find ("Option7").gameObject.GetComponent<Renderer>().enabled = true;
				reviewPlane.transform.Find ("MainGameButtons").gameObject.transform.Find ("Option7").gameObject.GetComponent<Collider>().enabled = true;
				reviewPlane.transform.Find ("MainGameButtons").gameObject.transform.Find ("Option6").gameObject.GetComponent<Renderer>().enabled = true;
				reviewPlane.transform.Find ("MainGameButtons").gameObject.transform.Find ("Option6").gameObject.GetComponent<Collider>().enabled = true;

				// Go through the set of reviews to retrieve and fill the review info for the reviews carousel
				for(int i = 0; i<numberOfReviews; i++)
				{
					// Create a camelcase of the respective review number to find its review carousel GameObject
					string reviewObjectName = "Review" + (i + 1).ToString();

					// Find the review object using the calculated name
					GameObject reviewObject = GameObject.Find(reviewObjectName).gameObject;

					//Enable all the respective review related objects in the review object
					reviewObject.transform.Find ("ReviewIcon").gameObject.GetComponent<Renderer> ().enabled = true;
					reviewObject.transform.Find ("ReviewerName").gameObject.GetComponent<Renderer> ().enabled = true;
					reviewObject.transform.Find ("ReviewHeading").gameObject.GetComponent<Renderer> ().enabled = true;

					// Get the reviewer name object to set its text
					GameObject reviewerNameObject = reviewObject.transform.Find ("ReviewerName").gameObject;
					// Only the first two space-separated parts of the name are kept, each on its
					// own line.
					string[] reviewerNameArray = reviewerName[i].Split (' ');
					string reviewerNameString = reviewerNameArray[0];
					if(reviewerNameArray.Length > 1)
						reviewerNameString += "\n" + reviewerNameArray[1];
					TextMesh tempMesh = (TextMesh)reviewerNameObject.GetComponent (typeof(TextMesh));
					tempMesh.text = reviewerNameString;

					// Get the review title object to set its text
					GameObject reviewTitleObject = reviewObject.transform.Find ("ReviewHeading").gameObject;
					tempMesh = (TextMesh)reviewTitleObject.GetComponent (typeof(TextMesh));
					string tempReviewEnding = "";
					if (reviewRating[i] == "1")
						tempReviewEnding = "Rated: " + reviewRating[i] + " star";
					else
						tempReviewEnding = "Rated: " + reviewRating[i] + " stars";
					// The title is wrapped to 24 characters and cut to 2 lines. The "Rated" text
					// follows on the next line, which the cut title already ends with.
					string tempReviewTitle = ParagraphString(reviewTitle[i], 24, 2, "", tempReviewEnding);
					if (!tempReviewTitle.EndsWith (tempReviewEnding))
						tempReviewTitle += "\n" + tempReviewEnding;
					tempMesh.text = tempReviewTitle;

					// Temporary WWW object to retrieve the texture from the icon link from the server
					WWW www = new WWW (reviewIconLink [i]);
					//yield to retrieve the actual texture
					yield return www;

					// Find the reviewer icon from the reviewObject

					GameObject reviewerIcon = reviewObject.transform.Find ("ReviewIcon").gameObject;

					// Set the texture in the rendered for the reviewer icon
					Renderer iconRenderer = reviewerIcon.GetComponent<Renderer> ();
					iconRenderer.material.mainTexture = www.texture;
				}
			}
		}

		/* Moves all the app views to the left a set coordinate amount
     */
		void MoveLeft(float amountToMove)
		{
			for(int i = 0; i < numberOfImages; i++)
			{
				// Get the local position of the transform
				Vector3 screenshotPosition = screenshotObjects [i].transform.localPosition;

				// Get the current z-axis position of the screenshot
				float currentZCoord = screenshotPosition[2];

				// Shift the position of the screenshot to the left
				float newZCoord = currentZCoord - amountToMove;

				// Check if the new z-coordinate is at the front of the carousel and correctly place the next image in
				// the front of the carousel as the current image is passing the user's focus.
				if(currentZCoord * newZCoord < 0)
				{
					// A product below zero means this quad's z went from one side of 0 to the
					// other during this step, so it is now the one at the front. A quad that lands
					// exactly on 0 gives a product of zero and does not take the front.
					imageAtFront = i;
				}

				screenshotPosition[2] = newZCoord;
				// The drop below -5 grows with the distance from the centre, keeping the same
				// curved shape that SetStore first built.
				screenshotPosition [1] = -5f - Math.Abs(newZCoord);

				// Set the new position
				screenshotObjects[i].transform.localPosition = screenshotPosition;
			}
		}

		/* Moves all the app views to the right a set coordinate amount
     */
		void MoveRight(float amountToMove)
		{
			for(int i = 0; i < numberOfImages; i++)
			{
				Vector3 screenshotPosition = screenshotObjects[i].transform.localPosition;

				// Get the current z-axis position of the screenshot
				float currentZCoord = screenshotPosition[2];

				// Shift the position of the screenshot to the right
				float newZCoord = currentZCoord + amountToMove;

				// Check if the new z-coordinate is at the front of the carousel and correctly place the next image in
				// the front of the carousel as the current image is passing the user's focus.
				if(currentZCoord * newZCoord < 0)
				{
					// Same sign-change test as in MoveLeft, so imageAtFront follows whichever quad
					// crosses z = 0 while moving right.
					imageAtFront = i;
				}

				screenshotPosition[2] = newZCoord;
				screenshotPosition [1] = -5f - Math.Abs(newZCoord);

				// Set the new position
				screenshotObjects[i].transform.localPosition = screenshotPosition;
			}
		}

		/* Coroutine to fetch all data pertaining to the app from the server and set it to the correct objects
     */
		IEnumerator GetAppstoreAppDetails()
		{
			string sURL = "https://itunes.apple.com/lookup?id=" + appStoreId;
			WWW wrGETURL = new WWW(sURL);

			yield return wrGETURL;

			if (!String.IsNullOrEmpty(wrGETURL.error)) {
				Debug.Log ("Some error in request");
			} else {
				string fullResponse = wrGETURL.text;

				// The icon link is taken from the raw text, not from the JSON. Each
				// "artworkUrl<size>" key is split as key-suffix, then '"', then ':', then '"',
				// then the URL. The largest numeric size wins, e.g. artworkUrl512 beats
				// artworkUrl100. If no key parses, logoLink stays empty.
				string[] iconSplit = fullResponse.Split (new string[] {"artworkUrl"}, StringSplitOptions.None);

				int maxSize = 0;
				string maxString = "";

				if (iconSplit.Length > 1) {
					for (int iconIndex = 1; iconIndex < iconSplit.Length; iconIndex++) {
						string[] quotesSplit = iconSplit [iconIndex].Split ('"');
						int iconSize = 0;
						bool couldParse = int.TryParse (quotesSplit [0], out iconSize);
						if (couldParse && quotesSplit.Length >= 3) {
							if (iconSize > maxSize) {
								maxSize = iconSize;
								maxString = quotesSplit [2];
							}
						}
					}
				}
				logoLink = maxString;

				JSONNode fullJson = JSON.Parse(fullResponse);
				// Only the first lookup result is used. An empty results array gives a node whose
				// fields read as missing.
				JSONNode responseJson = fullJson ["results"][0];

				JSONNode screenshotLinks = responseJson ["screenshotUrls"];
				numberOfImages = 0;
				bool loop = true;
				while (loop)
				{
					// SimpleJSON gives no count here, so links are counted until indexing returns
					// null.
					if (screenshotLinks[numberOfImages] != null)
					{
						numberOfImages++;
					} else {
						loop = false;
					}
				}

				screenshots = new string[numberOfImages];
				for(int i = 0; i < numberOfImages; i++)
				{
					screenshots[i] = screenshotLinks[i].Value;
				}

				title = responseJson ["trackCensoredName"];
				description = responseJson ["description"];
				developer = responseJson ["artistName"];
				rating = responseJson ["averageUserRating"].AsFloat;
				ratingNumbers = responseJson ["userRatingCount"].Value;
				price = responseJson ["formattedPrice"];
				contentRating = responseJson ["contentAdvisoryRating"];

				numberOfReviews = 0;

				float byteSize = responseJson["fileSizeBytes"].AsFloat;
				String capacity = "Bytes";
				// Each step divides by 1024 once, topping out at GB. For example, 52,428,800 bytes
				// becomes 50.00 MB.
				if (byteSize > 1024) {
					byteSize = byteSize / 1024;
					capacity = "KB";
				}
				if (byteSize > 1024) {
					byteSize = byteSize / 1024;
					capacity = "MB";
				}
				if (byteSize > 1024) {
					byteSize = byteSize / 1024;
					capacity = "GB";
				}

				fileSize = "" + byteSize.ToString("0.00") + " " + capacity;

				SetDetails ();
			}
		}


		/* Coroutine to fetch all data pertaining to the app from the server and set it to the correct objects
     */
		IEnumerator GetPlaystoreAppDetails()
		{
			// Construct the url to get the app's details from the server
			string sURL = hitUrl + packageName;
			WWW wrGETURL = new WWW(sURL);

			//yield until the app details have been retrieved from the server
			yield return wrGETURL;

			if (!String.IsNullOrEmpty(wrGETURL.error)) {
				Debug.Log ("Some error in request");
			} else {
				//Get the JSON response of the app's details
				//Used SimpleJSON for parsing
				JSONNode responseJson = JSON.Parse (wrGETURL.text);

				// Set the price, ratingNumbers, screenshots
				price = responseJson ["price"];

				ratingNumbers = responseJson ["ratingNumbers"];

				JSONNode screenshotLinks = responseJson ["screenShots"];
				numberOfImages = 0;
				bool loop = true;
				while (loop)
				{
					if (screenshotLinks[numberOfImages] != null)
					{
						numberOfImages++;
					} else {
						loop = false;
					}
				}

				screenshots = new string[numberOfImages];
				for(int i = 0; i < numberOfImages; i++)
				{
					screenshots[i] = CorrectUrlStructure(screenshotLinks[i].Value);
				}

				// Set the developer name of the app
				developer = responseJson ["developer"];

				// Set the title of the app
				title = responseJson ["title"];

				// Set the content rating of the app
				contentRating = responseJson ["contentRating"];

				// Set the link to the logo
				logoLink = CorrectUrlStructure((string)responseJson ["logoLink"]);

				// Set the description of the app
				description = responseJson ["description"];

				// Set the Downloads
				downloads = responseJson ["downloads"];

				// Set the app's rating
				rating = responseJson ["rating"].AsFloat;

				// Get the review names, ratings, review images, review titles and descriptions
				JSONNode reviews = responseJson ["Reviews"];
				numberOfReviews = 0;
				loop = true;

				while (loop)
				{
					if (reviews[numberOfReviews] != null)
					{
						// Counting stops at 4, so at most four reviews are read, matching the four
						// Review objects in the scene.
						if(numberOfReviews == 4)
							loop = false;
						else
							numberOfReviews++;
					} else
						loop = false;
				}

				reviewerName = new string[numberOfReviews];
				reviewDescription = new string[numberOfReviews];
				reviewIconLink = new string[numberOfReviews];
				reviewTitle = new string[numberOfReviews];
				reviewRating = new string[numberOfReviews];

				for(int i = 0; i < numberOfReviews; i++)
				{
					JSONNode review = reviews[i];
					reviewerName[i] = review ["author"];
					reviewRating[i] = review ["rating"];

					// A missing title becomes a single space, so ParagraphString always gets a
					// string.
					if(review["reviewTitle"] != null)
						reviewTitle[i] = review["reviewTitle"];
					else
						reviewTitle[i] = " ";

					reviewDescription[i] = review["review"];

					// CorrectUrlStructure calls Substring(0, 4) without a length check, so this
					// link must be at least 4 characters. A null link throws.
					reviewIconLink[i] = CorrectUrlStructure((string)review["imageLink"]);
				}

				SetDetails ();
			}
		}

		/* Sets the logo, screenshots and app title
     * The logo and screenshots are retrieved using coroutines and are not immediately seen while running
     */
		void SetStore()
		{
			// numberOfImages is taken from the screenshot array again, so the quads, the textures
			// and the rotation loops all use the same count.
			numberOfImages = screenshots.Length;
			// The quads of an app shown before on this screen are removed.
			if (screenshotObjects != null) {
				for (int i = 0; i < screenshotObjects.Length; i++)
					Destroy (screenshotObjects [i]);
			}
			textureArray = new Texture2D[numberOfImages];
			screenshotObjects = new GameObject[numberOfImages];
			// Integer division picks the middle image as the front one, e.g. 5 images gives index
			// 2 and 4 gives index 2. With no images it is 0, and no quads exist for Update to
			// test.
			imageAtFront = numberOfImages / 2;

			// Create all the screenshot quads and position them
			for(int i = 0; i < numberOfImages; i++)
			{
				// Create an instance of the TV prefab
				GameObject screen = Instantiate (starTrooper);
				Renderer screenRenderer = screen.GetComponent<Renderer> ();
				screenRenderer.enabled = true;
				Collider screenCollider = screen.GetComponent<Collider> ();
				screenCollider.enabled = true;

				screenshotObjects [i] = screen;

				// Set the TV object as a child of the Plane5 gameobject
				screen.transform.parent = transform.Find ("Plane5").gameObject.transform;

				screen.transform.localEulerAngles = starTrooper.transform.localEulerAngles;

				// Position the TV simulating the rotation to create a fluid carousel animation
				screen.transform.localPosition = new Vector3 (0, -5 - 5 * Math.Abs(i - imageAtFront), 5 * (i - imageAtFront));
			}

			StartCoroutine("FetchTexture");

			StartCoroutine("FetchOtherImages");
		}

		/* Sets the title of the app
     * The title is split over lines according to its length and shifted to stay centered.
     */
		void setTitle()
		{
			if (title != null) {
				// For example, a 45-character title gives 2 and so allows 3 lines. The name is
				// then moved 4 units to the left to keep its centred pivot in place.
				int approxNumberOfLines = title.Length / 20;
				string nameString = ParagraphString (title, 20, approxNumberOfLines + 1, "", "");

				GameObject nameObject = GameObject.Find ("AppName");
				// Need to adapt depending on title length because of pivot center aligned fonts
				Vector3 originalPos = nameObject.transform.localPosition;
				nameObject.transform.localPosition = new Vector3 (originalPos [0] - 2 * approxNumberOfLines, originalPos [1], originalPos [2]); 

				titleMesh.text = nameString;

			}
		}

		/* Sets all the respective objects with the description text, developer, and app details
     */
		void SetDetails()
		{
			//Set the title
			setTitle ();

			//Get the description object from the GameObject and cast it into a TextMesh to set the text
			TextMesh descriptionTextMesh = (TextMesh)descriptionObject.GetComponent (typeof(TextMesh));

			if (description != null) {
				descriptionTextMesh.text = ParagraphString(description, 50, 15, "  ", "\n...");
			} else {
				description = "";
			}

			//Get the additional text object from the GameObject and cast it into a TextMesh to set the text
			// This text also contains the developer
			TextMesh plainTextMesh = (TextMesh)additionalInfo.GetComponent (typeof(TextMesh));

			// Check if the developer is null, if so assign an empty string
			if (developer != null) {
				// Lines after the first are indented with four tabs so they line up after the
				// "Developer: " label.
				developer = ParagraphString(developer, 30, 3, "\t\t\t\t");
			} else {
				developer = "";
			}

			// Construct the string with the additional details
			string detailsString = "";

			detailsString = "Developer: " + developer + "\n";

			// Check if the price is null, if so assign an empty string, or "Free" otherwise return the price with a currency sign in front of it
			if (price != null) {
				// "0" from the Play data and "Free" are both shown as Free. Anything else gets a
				// dollar sign put in front.
				if (price == "0" || price == "Free")
					price = "Free";
				else
					price = "$" + price;
			} else {
				price = "";

			}

			if (downloads == null) {
				downloads = "";
			}

			if (ratingNumbers == null) {
				ratingNumbers = "";
			}

			if (contentRating == null) {
				contentRating = "";
			}

			detailsString += "Price: " + price + "\n";
			if (Application.platform == RuntimePlatform.Android)
				detailsString += "Downloads: " + downloads + "\n";
			detailsString += "Rating: " + rating.ToString () + " from " + ratingNumbers + " users\n";
			detailsString += "Maturity rating: " + contentRating + "\n";
			if (Application.platform == RuntimePlatform.IPhonePlayer)
				detailsString += "Download Size: " + fileSize;
			plainTextMesh.text = detailsString;

			//Get the star to activiate based on the app's rating
			int star = (int)Math.Ceiling (rating * 2);

			string starToActivate = "Star" + star.ToString ();

//			Get the star gameObject that has already been enabled for both platforms while setting the previously
//			enabled star gameObject to inactive
			if (activeStarRating != null)
				activeStarRating.GetComponent<Renderer> ().enabled = false;
			activeStarRating = transform.Find ("Plane1").gameObject.transform.Find ("Stars").gameObject.transform.Find (starToActivate).gameObject;

			//Enable the new star
			activeStarRating.GetComponent<Renderer> ().enabled = true;

			// SetStore runs last because it depends on screenshots and on the review arrays that
			// were filled above.
			SetStore ();
		}
			
		/* ------------------------- Helper Functions ------------------------- */
		/* Splits the description and other server text based on the length of the string
     * ensuring to not cut off any existing text that exists in the passed in string.
     * It seperates new words onto new lines to make it easier to read, given that each language has its
     * own Unicode identifier and most languages can understand the concept of a word
     * to then create a new line
     */
		string ParagraphString(string inputString, int numberOfChars, int numberOfLines, string lineIndent, string paraEnding = "")
		{
			int lineNum = 0;
			// Array used to push all the line up to numberOfLines
			string outputArray = "";

			// The resulting line output
			// An example of this may be in English or Spanish in that any english word has a deterministic
			// separator between the next word, "This is < >how we know that this is a new word and this < >is spanish
			// The resulting output is "This is < > how we know that this is a new word and this <\n>is spanish
			// Since each word has a deterministic length given that english characters are very deterministic the output
			// can be set easily based on each individual word given by splitting the string by " "

			string[] newLineCheck = inputString.Split ('\n');

			for (int h = 0; h < newLineCheck.Length; h++) {
				string[] stringSplit = newLineCheck [h].Split (' ');

				string outputString = "";

				// The resulting remaining string from the splits, is guaranteed to be less than numberOfChars
				string remainderString = "";

				// Iterate through every word in all the stringSplits
				for (int i = 0; i < stringSplit.Length; i++) {

					// Once the line limit is reached, the rest of the words in this paragraph are
					// dropped.
					if (lineNum < numberOfLines) {

						// Set the word according to the stringSplit word
						string word = stringSplit [i];

						// If the word given along with the current string length is greater
						// than the threshhold at which to insert a new line then
						if (word.Length + remainderString.Length > numberOfChars) {
							// Set the output to the split string plus the next word
							outputString = outputString + remainderString + "\n" + lineIndent;
							lineNum++;
							// Set the remainder string to be empty again
							// since we're inserting a new line action
							// and the previous word must be appended onto the new line
							remainderString = "";

						}

						// Set the remainder string to the combination of the remainder string and remaining word
						remainderString = remainderString + word + " ";

					} else {
						break;
					}

				}

				// The leftover text counts as a line. If the limit has already been reached, the
				// leftover text is dropped and paraEnding is added instead.
				if (lineNum < numberOfLines) {
					outputString += remainderString;
					lineNum++;
					//Add a "newline" break in between each stringSplit element
					// ignore the last string as we don't want a line or two at the end of a reviewed string
					if (h == newLineCheck.Length - 1) {
						// No newline is added after the last paragraph, so the output has no
						// trailing blank line.
						outputArray += outputString;
					} else {
						outputArray += outputString + "\n";
					}
				} else {
					outputArray += outputString + paraEnding;
					break;
				}

			}
			// Set the resulting output to be all the strings based on all the splits of the original inpiutString
			// based on two relatively large substrings, as the outputString and its counterpart are too small to prevent
			// entire word merger on bad outputs when the string got tokenized

			return outputArray;
		}


		/* Corrects the url structure sent from the server migh that may be deprecated in the future
     */
		string CorrectUrlStructure(string inputUrl)
		{
			string characters = inputUrl.Substring (0, 4);
			if (characters == "http") {
				return inputUrl;
			} else {
				characters = inputUrl.Substring (0, 2);
				if (characters == "//") {
					return "http:" + inputUrl;
				} else {
					characters = inputUrl.Substring (0, 1);
					if (characters == "/") {
						return "http:/" + inputUrl;
					} else {
						return "http://" + inputUrl;
					}
				}
			}
		}
		/* ------------------------- End Helper Functions ------------------------- */
	}
}
