// Stand-in for Xamarin.Forms.Platform.Android (Forms.Init, Forms.Context): only the members this app calls.
// Init sets headless platform services on the main loop (Android.OS.Looper) that the host runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            // The idiom is always Phone here, unlike Xamarin.Forms on Android, which picks Tablet
            // for a screen whose smallest width is 600 dp or more.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new PhoneInfo(activity.Resources.DisplayMetrics);
            Device.PlatformServices = new PlatformServices();
            ExpressionSearch.Default = new ObjectsInExpression();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }

        sealed class PhoneInfo : DeviceInfo
        {
            readonly global::Android.Util.DisplayMetrics _metrics;

            public PhoneInfo(global::Android.Util.DisplayMetrics metrics)
            {
                _metrics = metrics;
                // The orientation stays Portrait here, unlike Xamarin.Forms on Android, which
                // updates it when the device turns.
                CurrentOrientation = DeviceOrientation.Portrait;
            }

            public override Size PixelScreenSize
            {
                get { return new Size(_metrics.WidthPixels, _metrics.HeightPixels); }
            }

            public override Size ScaledScreenSize
            {
                get { return new Size(_metrics.WidthPixels / _metrics.Density, _metrics.HeightPixels / _metrics.Density); }
            }

            public override double ScalingFactor
            {
                get { return _metrics.Density; }
            }
        }

        /// <summary>The objects a layout constraint reads (RelativeLayout): the values its closure captures.</summary>
        sealed class ObjectsInExpression : ExpressionVisitor, IExpressionSearch
        {
            readonly List<object> _found = new List<object>();

            public List<T> FindObjects<T>(Expression expression) where T : class
            {
                _found.Clear();
                Visit(expression);
                var objects = new List<T>();
                foreach (object found in _found)
                {
                    if (found is T item && !objects.Contains(item))
                    {
                        objects.Add(item);
                    }
                }
                return objects;
            }

            protected override Expression VisitMember(MemberExpression node)
            {
                if (node.Expression is ConstantExpression closure)
                {
                    var field = node.Member as FieldInfo;
                    var property = node.Member as PropertyInfo;
                    _found.Add(field != null ? field.GetValue(closure.Value) : property?.GetValue(closure.Value));
                }
                return base.VisitMember(node);
            }
        }

        /// <summary>The app's own storage (image cache...): a folder in its data folder.</summary>
        sealed class AppStorage : IIsolatedStorageFile
        {
            readonly string _root = Path.Combine(global::Android.Content.Context.DataFolder(), "isolated");

            string Full(string path)
            {
                return Path.Combine(_root, path);
            }

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path)
            {
                return Task.FromResult(Directory.Exists(Full(path)));
            }

            public Task<bool> GetFileExistsAsync(string path)
            {
                return Task.FromResult(File.Exists(Full(path)));
            }

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            {
                return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            {
                return OpenFileAsync(path, mode, access, FileShare.Read);
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }

        sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                // An empty dictionary here, unlike Xamarin.Forms on Android, which fills the
                // Device.Styles entries (TitleStyle, BodyStyle and the rest) from the platform's
                // text appearances.
                return new ResourceDictionary();
            }
        }

        sealed class PlatformServices : IPlatformServices
        {
            static readonly HttpClient Http = new HttpClient();

            static global::Android.OS.Looper Loop
            {
                get { return global::Android.OS.Looper.MainLooper; }
            }

            public bool IsInvokeRequired
            {
                get { return !Loop.IsCurrentThread; }
            }

            public string RuntimePlatform
            {
                get { return Device.Android; }
            }

            public OSAppTheme RequestedTheme
            {
                // Always Light here, unlike Xamarin.Forms on Android, which reads the system's
                // night mode and can report Dark.
                get { return OSAppTheme.Light; }
            }

            public void BeginInvokeOnMainThread(Action action)
            {
                Loop.Post(action);
            }

            public Ticker CreateTicker()
            {
                return new FrameTicker();
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            public string GetHash(string input)
            {
                return GetMD5Hash(input);
            }

            public string GetMD5Hash(string input)
            {
                return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            }

            /// <summary>Android's text sizes, in sp.</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro:
                        return 10;
                    case NamedSize.Small:
                        return 14;
                    case NamedSize.Medium:
                        return 17;
                    case NamedSize.Large:
                        return 22;
                    case NamedSize.Body:
                        return 16;
                    case NamedSize.Caption:
                        return 12;
                    case NamedSize.Header:
                        return 96;
                    case NamedSize.Title:
                        return 24;
                    case NamedSize.Subtitle:
                        return 16;
                    default:
                        return 14;
                }
            }

            public Color GetNamedColor(string name)
            {
                return Color.Default;
            }

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                return Http.GetStreamAsync(uri, cancellationToken);
            }

            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                return new AppStorage();
            }

            /// <summary>The phone's browser: the host shows the address it would open.</summary>
            public void OpenUriAction(Uri uri)
            {
                Forms.Context.StartActivity(new global::Android.Content.Intent(global::Android.Content.Intent.ActionView).SetDataAndType(global::Android.Net.Uri.Parse(uri.ToString()), null));
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Loop.Post(() =>
                {
                    if (!callback())
                    {
                        timer.Dispose();
                    }
                }), null, interval, interval);
            }

            public void QuitApplication()
            {
                Loop.Quit();
            }

            /// <summary>No native view measures here: a line of text, about half an em per character.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? string.Empty;
                var size = new Size(Math.Min(widthConstraint, text.Length * 7 + 16), 40);
                return new SizeRequest(size, size);
            }
        }

        /// <summary>Animation frames every 16 ms, run on the main loop.</summary>
        sealed class FrameTicker : Ticker
        {
            Timer _timer;

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => global::Android.OS.Looper.MainLooper.PostTick(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
