// Stand-in for the Unity engine: handheld device calls and the Android Java bridge (held: no device, no Android; Java objects do nothing).
namespace UnityEngine
{
    public enum FullScreenMovieControlMode { CancelOnInput = 2 }
    public enum AndroidActivityIndicatorStyle { Small = 2 }

    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            Debug.Log("Handheld.PlayFullScreenMovie(" + path + "): no movie player, skipped");
            return false;
        }
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
        public static void StartActivityIndicator() { }
        public static void StopActivityIndicator() { }
    }

    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return default; }
        // A static Java object field gives a Java object that does nothing.
        public T GetStatic<T>(string fieldName) { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(fieldName) : default; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
