// Stand-in for Mono.Android (Android.Content, Android.OS, Android.Net, Android.Util, Android.Graphics):
// only the members this app calls.
using System;

namespace Android.Content
{
    /// <summary>The app's context: its services, resources, folders and activity starts.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";

        /// <summary>Activities started by this process; the host plays the system that runs them.</summary>
        public static event Action<Intent> ActivityStarted;

        public virtual Res.Resources Resources { get; } = new Res.Resources();

        /// <summary>The app's own folder: MITEVEX_DATA_DIR, else MITEVEX under the user's local app data.</summary>
        public Java.IO.File FilesDir
        {
            get { return new Java.IO.File(DataFolder()); }
        }

        public static string DataFolder()
        {
            string folder = System.Environment.GetEnvironmentVariable("MITEVEX_DATA_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "MITEVEX");
            }
            System.IO.Directory.CreateDirectory(folder);
            return folder;
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService:
                    return new Views.LayoutInflater(this);
                case InputMethodService:
                    return new Views.InputMethods.InputMethodManager();
                default:
                    // Only the layout inflater and input method names give a service here. Any
                    // other name gives null, whereas Android has many more system services.
                    return null;
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            if (ActivityStarted == null)
            {
                // With no ActivityStarted handler, this stub throws InvalidOperationException.
                // Android throws ActivityNotFoundException when no activity can handle the intent.
                throw new InvalidOperationException("No activity can handle " + intent);
            }
            ActivityStarted(intent);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearWhenTaskReset = 0x80000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(Context packageContext, Type type)
        {
            // The context argument is ignored. Only the activity type is kept as the component,
            // and no package name is taken from it.
            Component = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
        public Type Component { get; }
        public Net.Uri Data { get; private set; }
        public string MimeType { get; private set; }
        public ActivityFlags Flags { get; private set; }

        public Intent SetDataAndType(Net.Uri data, string type)
        {
            Data = data;
            MimeType = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public override string ToString()
        {
            return Component != null ? Component.Name : Action + " " + Data + " (" + MimeType + ")";
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    /// <summary>A phone screen of 360 x 640 dp at density 2.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// The density, scaled density and pixel sizes are fixed values. On a device they come from
        /// its screen, and the scaled density also follows the user's font size setting.
        /// </summary>
        public float Density { get; set; } = 2f;
        public float ScaledDensity { get; set; } = 2f;
        public int WidthPixels { get; set; } = 720;
        public int HeightPixels { get; set; } = 1280;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip:
                    return value * metrics.Density;
                case ComplexUnitType.Sp:
                    return value * metrics.ScaledDensity;
                default:
                    return value;
            }
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder : Runtime.IJavaObject
    {
    }

    public class ParcelUuid : Java.Lang.Object
    {
        readonly Guid _uuid;

        public ParcelUuid(Guid uuid)
        {
            _uuid = uuid;
        }

        public override string ToString()
        {
            return _uuid.ToString();
        }
    }

    public static class Environment
    {
        /// <summary>The shared storage, played by the folder "sdcard" in the app's data folder.</summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                string path = System.IO.Path.Combine(Content.Context.DataFolder(), "sdcard");
                System.IO.Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _uri;

        Uri(string uri)
        {
            _uri = uri;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri(new System.Uri(System.IO.Path.GetFullPath(file.Path)).AbsoluteUri);
        }

        public override string ToString()
        {
            return _uri;
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public static Color Red { get; } = new Color(255, 0, 0, 255);
        public static Color Gray { get; } = new Color(136, 136, 136, 255);

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }
}
