// Stand-in for Unity's Java bridge (AndroidJavaClass/AndroidJavaObject) and, behind it, for the game's Android
// activity (com.unity3d.player.UnityPlayer.currentActivity): a device and ad/sign-in host, not rebuilt. It gives the
// storage root and the device ids from the settings and reports every other call (dialogs, media player, ads,
// offer wall, QQ login, exit) to the host.
using System;
using System.IO;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public void Call(string methodName, params object[] args) { Call<object>(methodName, args); }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            object ret = null;
            switch (methodName)
            {
                case "getSDPath":
                    foreach (string strDir in new string[] { "Musicbox", "Pic", "Temp", "Data", "GPY" })
                        Directory.CreateDirectory(Host.StorageRoot + "MiteNo/" + strDir);
                    ret = Host.StorageRoot;
                    break;
                case "getDevID": ret = Setting("MUSICBOX_DEVID", "devid-0001"); break;
                case "getUuid": ret = Setting("MUSICBOX_UUID", "uuid-0001"); break;
                case "ShowInfo": Host.Report("dialog", args[0] + ": " + args[1] + " [" + args[2] + "]"); break;
                case "InitMusic":
                    Host.Report("music", "init " + args[0] + (File.Exists(args[0].ToString()) ? "" : " (file missing)"));
                    break;
                case "PlayMusic": case "PauseMusic": case "RestartMusic": case "StopMusic":
                    Host.Report("music", methodName.Substring(0, methodName.Length - 5).ToLower());
                    break;
                default:
                    Host.Report("activity", methodName + "(" + string.Join(", ", Array.ConvertAll(args, a => a is AndroidJavaObject ? "activity" : a.ToString())) + ")");
                    break;
            }
            return ret == null ? default(ReturnType) : (ReturnType)ret;
        }

        public FieldType GetStatic<FieldType>(string fieldName) { return (FieldType)(object)new AndroidJavaObject(); }
        public void Dispose() { }

        static string Setting(string strName, string strDefault)
        {
            string v = Environment.GetEnvironmentVariable(strName);
            return string.IsNullOrEmpty(v) ? strDefault : v;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }
}
