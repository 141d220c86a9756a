// Stand-in for Xamarin.Forms.Platform.Android (FormsAppCompatActivity, ToAndroid): only the members this app
// calls. The activity holds the Forms application and plays the platform's modal navigation and back button.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Xamarin.Forms.Color self)
        {
            return new global::Android.Graphics.Color((int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255), (int)(self.A * 255));
        }
    }

    /// <summary>
    /// Derives from the plain Android Activity here, while the Xamarin.Forms class derives from
    /// AppCompatActivity, and LoadApplication creates no renderers or content view, so no page is
    /// actually drawn on screen.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Platform _platform;

        /// <summary>The modal pages over the main page, bottom first.</summary>
        public IReadOnlyList<Page> ModalStack
        {
            get { return _platform.ModalStack; }
        }

        protected void LoadApplication(Application application)
        {
            _platform = new Platform(application);
            application.NavigationProxy.Inner = _platform;
            application.DescendantAdded += (sender, e) => EnablePlatform(e.Element);
            application.PropertyChanging += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    _platform.ClearModals();
                }
            };
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    _platform.RequestSync();
                }
            };
            application.SendStart();
            _platform.RequestSync();
        }

        /// <summary>The pages are shown (drawn as text by the host), so each gets the platform it needs, e.g. to show an alert.</summary>
        internal static void EnablePlatform(Element element)
        {
            if (element is Page page)
            {
                page.IsPlatformEnabled = true;
            }
        }

        public override void OnBackPressed()
        {
            if (!_platform.SendBackButtonPressed())
            {
                base.OnBackPressed();
            }
        }

        sealed class Platform : INavigation
        {
            readonly Application _application;
            readonly List<Page> _modals = new List<Page>();
            readonly HashSet<Page> _watched = new HashSet<Page>();
            List<Page> _shown = new List<Page>();
            bool _syncPosted;

            public Platform(Application application)
            {
                _application = application;
            }

            public IReadOnlyList<Page> ModalStack
            {
                get { return _modals; }
            }

            public IReadOnlyList<Page> NavigationStack
            {
                get { return new List<Page>(); }
            }

            Page Top
            {
                get { return _modals.LastOrDefault() ?? _application.MainPage; }
            }

            /// <summary>The main page is replaced: its modal pages go with it.</summary>
            public void ClearModals()
            {
                _modals.Clear();
            }

            /// <summary>
            /// After a change of page, tells the pages that left the screen and those that came on it
            /// (as their renderers would), on the next turn of the main loop.
            /// </summary>
            public void RequestSync()
            {
                if (!_syncPosted)
                {
                    _syncPosted = true;
                    global::Android.OS.Looper.MainLooper.Post(Sync);
                }
            }

            void Sync()
            {
                _syncPosted = false;
                var visible = new List<Page>();
                CollectVisible(Top, visible);
                foreach (Page page in _shown.Where(p => !visible.Contains(p)).Reverse())
                {
                    page.SendDisappearing();
                }
                foreach (Page page in visible)
                {
                    EnablePlatform(page);
                    page.SendAppearing();
                }
                _shown = visible;
            }

            /// <summary>A page on screen, and the pages it shows: flyout and detail, or the current page.</summary>
            void CollectVisible(Page page, List<Page> visible)
            {
                if (page == null)
                {
                    return;
                }
                visible.Add(page);
                if (_watched.Add(page))
                {
                    page.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName == "CurrentPage" || e.PropertyName == "Detail" || e.PropertyName == "Master")
                        {
                            RequestSync();
                        }
                    };
                }
                if (page is MasterDetailPage masterDetail)
                {
                    CollectVisible(masterDetail.Master, visible);
                    CollectVisible(masterDetail.Detail, visible);
                }
                else if (page is IPageContainer<Page> container)
                {
                    CollectVisible(container.CurrentPage, visible);
                }
            }

            public bool SendBackButtonPressed()
            {
                if (Top.SendBackButtonPressed())
                {
                    return true;
                }
                if (_modals.Count > 0)
                {
                    PopModalAsync(false);
                    return true;
                }
                return false;
            }

            public Task PushModalAsync(Page modal)
            {
                return PushModalAsync(modal, true);
            }

            /// <summary>
            /// The animated flag is ignored and the returned task is already complete; in
            /// Xamarin.Forms the modal page is rendered and, when animated is true, the task
            /// completes only after its entrance animation.
            /// </summary>
            public Task PushModalAsync(Page modal, bool animated)
            {
                modal.Parent = _application;
                _modals.Add(modal);
                RequestSync();
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync()
            {
                return PopModalAsync(true);
            }

            /// <summary>
            /// As with pushing, the animated flag is ignored and the task is already complete,
            /// whereas Xamarin.Forms removes the page's view, animated when asked, before the task
            /// completes.
            /// </summary>
            public Task<Page> PopModalAsync(bool animated)
            {
                Page modal = _modals.Last();
                _modals.Remove(modal);
                modal.Parent = null;
                RequestSync();
                return Task.FromResult(modal);
            }

            public void InsertPageBefore(Page page, Page before)
            {
                throw new InvalidOperationException("InsertPageBefore is not supported globally on Android, please use a NavigationPage.");
            }

            public Task<Page> PopAsync()
            {
                return PopAsync(true);
            }

            public Task<Page> PopAsync(bool animated)
            {
                throw new InvalidOperationException("PopAsync is not supported globally on Android, please use a NavigationPage.");
            }

            public Task PopToRootAsync()
            {
                return PopToRootAsync(true);
            }

            public Task PopToRootAsync(bool animated)
            {
                throw new InvalidOperationException("PopToRootAsync is not supported globally on Android, please use a NavigationPage.");
            }

            public Task PushAsync(Page page)
            {
                return PushAsync(page, true);
            }

            public Task PushAsync(Page page, bool animated)
            {
                throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            }

            public void RemovePage(Page page)
            {
                throw new InvalidOperationException("RemovePage is not supported globally on Android, please use a NavigationPage.");
            }
        }
    }
}
