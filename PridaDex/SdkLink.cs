/*
 * Declares the native functions that the iOS player links in through "__Internal", along with a
 * GIF-to-PNG helper that passes data through a file in the native cache directory.
 */
using System.Runtime.InteropServices;
using System;
using System.IO;

namespace PridaDex{
public class SdkLink
{
		/// <summary>
		/// AdWebview passes 1 as graphicsType for OpenGL ES and 0 for Metal.
		/// </summary>
		[DllImport ("__Internal")]
		public static extern void _startWebview(int graphicsType, string urlToLoad);

		[DllImport ("__Internal")]
		public static extern System.IntPtr _createTexture();

		/// <summary>
		/// Returns the current native texture pointer, which AdWebview binds with
		/// UpdateExternalTexture.
		/// </summary>
		[DllImport ("__Internal")]
		public static extern System.IntPtr _updateTexture();

		[DllImport ("__Internal")]
		public static extern void _destroyWebview();

		[DllImport ("__Internal")]
		public static extern void _scrollWebview(float X, float Y);

		[DllImport ("__Internal")]
		public static extern void _clickWebview(int X, int Y);

		[DllImport ("__Internal")]
		public static extern void _webviewGoBack();

		[DllImport ("__Internal")]
		public static extern void _setNotification(string title, string description, string actionToPerform, string link);

		[DllImport ("__Internal")]
		public static extern string _getPhoneAdId();

		[DllImport ("__Internal")]
		public static extern int _getPhoneLimitAdTracking();
		
		[DllImport ("__Internal")]
		public static extern string _getConnectionType();

		[DllImport ("__Internal")]
		public static extern string _getCarrierName();

		[DllImport ("__Internal")]
		public static extern string _getDeviceInfo();

		[DllImport ("__Internal")]
		public static extern string _getUserAgent();

		[DllImport ("__Internal")]
		public static extern string _getChacheDirectoryString();

		[DllImport ("__Internal")]
		public static extern int _getPngFromGif(string fileLocation);

        /// <summary>
        /// AdWebview compares the result with 1 to decide between going back and closing.
        /// </summary>
        [DllImport("__Internal")]
        public static extern int _getWebviewCanGoBack();
/// <summary>
/// Writes the GIF into the cache directory with the current millisecond (0 to 999) as the file
/// name's suffix, and asks native code to convert that file in place.
/// </summary>
public static byte[] GetPngFromGif(byte[] gifData){

            UnityEngine.Debug.Log("Gif Debug: requesting change gif to png within SdkLink in unity");
            String filePathToSave = SdkLink._getChacheDirectoryString() + "/garvavanGifConvertFile" + System.DateTime.Now.Millisecond.ToString();
            File.WriteAllBytes(filePathToSave, gifData);
            // A native result of 1 means success, and the same path is then read back as PNG bytes
            // and deleted. Any other result returns an empty array.
            if (SdkLink._getPngFromGif(filePathToSave) == 1)
            {
                UnityEngine.Debug.Log("Gif Debug: got valid response from objective c");
                byte[] data = File.ReadAllBytes(filePathToSave);
                File.Delete(filePathToSave);
                return data;
            }
            return new byte[0];
        }
		}
}
