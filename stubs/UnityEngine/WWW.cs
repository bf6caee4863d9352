// Stand-in for the engine's WWW download (a real GET in the background) and the Android bridge
// classes, which stand in for the device plugin and give empty answers. Not Unity's code.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task task;
        public string text { get; private set; } = "";
        public byte[] bytes { get; private set; } = new byte[0];
        public string error { get; private set; }
        public bool isDone { get { return task.IsCompleted; } }

        public WWW(string url)
        {
            task = Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage response = await client.GetAsync(url);
                    bytes = await response.Content.ReadAsByteArrayAsync();
                    text = System.Text.Encoding.UTF8.GetString(bytes);
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e) { error = e.Message; }
            });
        }

        /// <summary>
        /// This does nothing here, while Unity's Dispose stops an unfinished download and releases
        /// it.
        /// </summary>
        public void Dispose() { }

        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(8, 8);
                t.LoadImage(bytes);
                return t;
            }
        }
    }

    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string methodName, params object[] args)
        {
            // The runnable runs at once on the calling thread, not on Android's UI thread.
            if (methodName == "runOnUiThread" && args.Length > 0 && args[0] is AndroidJavaRunnable run) run();
        }
        public T Call<T>(string methodName, params object[] args) { return Empty<T>(); }
        public T GetStatic<T>(string fieldName) { return Empty<T>(); }
        public T CallStatic<T>(string methodName, params object[] args) { return Empty<T>(); }
        public void CallStatic(string methodName, params object[] args) { }

        /// <summary>An empty string, a new object, false or zero; null for other types.</summary>
        internal static T Empty<T>()
        {
            if (typeof(T) == typeof(string)) return (T)(object)"";
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject("");
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface) { }
    }

    public delegate void AndroidJavaRunnable();
}
