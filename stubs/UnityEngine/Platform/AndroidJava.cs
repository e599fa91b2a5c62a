// Stand-in for UnityEngine.AndroidJavaObject / AndroidJavaClass (JNI bridge to Java). There is no JVM: every call goes
// to AndroidJavaObject.Handler, which the host registers (the SG SDK stand-in), with the Java class name of the object.
// UnityPlayer.currentActivity is the engine's own: an activity object unless the handler answers another.
// With no handler (or a handler answering null) a call logs and returns the default.
using System;
using System.Globalization;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public const string UnityPlayerClass = "com.unity3d.player.UnityPlayer";
        public const string ActivityClass = "com.unity3d.player.UnityPlayerActivity";

        /// <summary>
        /// Answers Java calls: (className, method, args) => result. method is the method name for Call and CallStatic,
        /// the field name for GetStatic, "&lt;init&gt;" for a constructor. Call&lt;T&gt; converts the result to T.
        /// </summary>
        public static Func<string, string, object[], object> Handler;

        /// <summary>The Java class of this object (stand-in extension, for handlers).</summary>
        public string ClassName { get; }

        public AndroidJavaObject(string className, params object[] args) : this(className, true)
        {
            Invoke("<init>", args ?? Array.Empty<object>(), typeof(void));
        }

        internal AndroidJavaObject(string className, bool _)
        {
            ClassName = className;
        }

        public void Call(string methodName, params object[] args) { Invoke(methodName, args, typeof(void)); }
        public T Call<T>(string methodName, params object[] args) { return Convert<T>(Invoke(methodName, args, typeof(T))); }
        public void CallStatic(string methodName, params object[] args) { Invoke(methodName, args, typeof(void)); }
        public T CallStatic<T>(string methodName, params object[] args) { return Convert<T>(Invoke(methodName, args, typeof(T))); }

        public T GetStatic<T>(string fieldName)
        {
            bool activity = ClassName == UnityPlayerClass && fieldName == "currentActivity" && typeof(T) == typeof(AndroidJavaObject);
            object result = activity && Handler == null ? null : Invoke(fieldName, Array.Empty<object>(), typeof(T));
            if (result == null && activity)
            {
                result = s_Activity ?? (s_Activity = new AndroidJavaObject(ActivityClass, true));
            }
            return Convert<T>(result);
        }

        static AndroidJavaObject s_Activity;

        object Invoke(string member, object[] args, Type returnType)
        {
            args = args ?? Array.Empty<object>();
            Func<string, string, object[], object> handler = Handler;
            if (handler == null)
            {
                Debug.Log("AndroidJavaObject: no handler for " + ClassName + "." + member + "(" + args.Length + " args)");
                return null;
            }
            return handler(ClassName, member, args);
        }

        static T Convert<T>(object value)
        {
            if (value == null)
            {
                return default(T);
            }
            if (value is T t)
            {
                return t;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(type.IsEnum ? Enum.ToObject(type, value) : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
        }

        public void Dispose() { }

        public override string ToString() { return ClassName; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true) { }
    }
}
