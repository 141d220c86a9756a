// Stand-in for Mono.Android (Android.Views, Android.Widget, Android.App): only the members this app calls.
// Layouts are the app's res/layout files, embedded in its assembly as "layout/NAME.xml"; their ids come
// from its generated Resource class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public int Id { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public ViewGroup Parent { get; internal set; }
        public OS.IBinder WindowToken { get; }
        public Graphics.Color BackgroundColor { get; private set; }

        public View RootView
        {
            get { return Parent == null ? this : Parent.RootView; }
        }

        public event EventHandler Click;

        public void SetBackgroundColor(Graphics.Color color)
        {
            BackgroundColor = color;
        }

        public T FindViewById<T>(int id) where T : View
        {
            if (Id == id)
            {
                return this as T;
            }
            return (this as ViewGroup)?.Children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);
        }
    }

    public class ViewGroup : View
    {
        public List<View> Children { get; } = new List<View>();

        public void AddView(View child)
        {
            child.Parent = this;
            Children.Add(child);
        }
    }

    public enum WindowFeatures
    {
        NoTitle = 1
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new ViewGroup();
        public Graphics.Color StatusBarColor { get; private set; }

        public void SetStatusBarColor(Graphics.Color color)
        {
            StatusBarColor = color;
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Content.Context _context;

        public LayoutInflater(Content.Context context)
        {
            _context = context;
        }

        /// <summary>
        /// When attachToRoot is false the root is ignored here, while Android still uses it to give
        /// the inflated view its layout parameters.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view = Create(Layout(resource).Root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        static Assembly App
        {
            get { return AppDomain.CurrentDomain.GetAssemblies().First(a => !a.IsDynamic && a.GetManifestResourceNames().Any(n => n.StartsWith("layout/"))); }
        }

        static Type Ids(string kind)
        {
            return App.GetTypes().First(t => t.FullName.EndsWith(".Resource+" + kind));
        }

        static XDocument Layout(int resource)
        {
            string name = Ids("Layout").GetFields().First(f => (int)f.GetValue(null) == resource).Name;
            using (var stream = App.GetManifestResourceStream("layout/" + name + ".xml"))
            {
                return XDocument.Load(stream);
            }
        }

        static View Create(XElement element)
        {
            // Only elements named like TextView get their own class here; every other element
            // becomes a plain ViewGroup or View, where Android builds the class the tag names. Of
            // the attributes only the id and text are read, and text is kept as written rather
            // than resolved as a resource.
            View view = element.Name.LocalName.EndsWith("TextView") ? new Widget.TextView()
                : element.HasElements ? new ViewGroup() : new View();
            XNamespace android = "http://schemas.android.com/apk/res/android";
            string id = (string)element.Attribute(android + "id");
            if (id != null)
            {
                view.Id = (int)Ids("Id").GetField(id.Substring(id.IndexOf('/') + 1)).GetValue(null);
            }
            if (view is Widget.TextView text)
            {
                text.Text = (string)element.Attribute(android + "text");
            }
            foreach (XElement child in element.Elements())
            {
                ((ViewGroup)view).AddView(Create(child));
            }
            return view;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0
    }

    /// <summary>The soft keyboard. The host types on its console, so no keyboard is ever on screen to hide.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            return false;
        }
    }
}

namespace Android.Widget
{
    public class TextView : Views.View
    {
        public string Text { get; set; }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract Views.View GetView(int position, Views.View convertView, Views.ViewGroup parent);
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        Toast(string text)
        {
            Text = text;
        }

        /// <summary>Raised for each toast shown; without a handler the text goes to the console.</summary>
        public static event Action<Toast> Shown;

        public string Text { get; }

        /// <summary>
        /// The context and duration are ignored here; Android keeps the duration to decide how long
        /// the toast stays on screen.
        /// </summary>
        public static Toast MakeText(Content.Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            if (Shown != null)
            {
                Shown(this);
            }
            else
            {
                Console.WriteLine(Text);
            }
        }
    }
}

namespace Android.App
{
    public class Activity : Content.Context
    {
        public Views.Window Window { get; } = new Views.Window();
        public bool IsFinishing { get; private set; }

        /// <summary>The focused Android view: none, the Forms pages are not drawn as Android views here.</summary>
        public Views.View CurrentFocus { get; }

        /// <summary>What the system calls to create the activity.</summary>
        public void PerformCreate(OS.Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        protected virtual void OnCreate(OS.Bundle savedInstanceState)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// Only marks the activity as finishing; on Android the activity would also be paused and
        /// destroyed, returning to the previous one.
        /// </summary>
        public virtual void Finish()
        {
            IsFinishing = true;
        }
    }

    public class Dialog : Java.Lang.Object
    {
        readonly Views.Window _window = new Views.Window();

        public Dialog(Content.Context context)
        {
            Context = context;
        }

        public Content.Context Context { get; }

        protected virtual void OnCreate(OS.Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// Ignores featureId and always returns true; Android applies the feature and throws when
        /// content has already been set.
        /// </summary>
        public bool RequestWindowFeature(int featureId)
        {
            return true;
        }

        public void SetContentView(int layoutResID)
        {
            new Views.LayoutInflater(Context).Inflate(layoutResID, (Views.ViewGroup)_window.DecorView, true);
        }
    }
}
