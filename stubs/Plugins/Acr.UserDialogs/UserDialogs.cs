// Stand-in for Acr.UserDialogs: only the members this app calls (the loading indicator).
using System;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogsImpl();
    }

    public interface IUserDialogs
    {
        /// <summary>
        /// Shows the loading indicator with the given title (unless show is false) and returns a
        /// handle that hides it.
        /// </summary>
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);

        /// <summary>Shows the one shared loading indicator with the given title.</summary>
        void ShowLoading(string title = null, MaskType? maskType = null);

        /// <summary>Hides the shared loading indicator.</summary>
        void HideLoading();
    }

    public interface IProgressDialog
    {
        bool IsShowing { get; }

        void Hide();
    }

    public enum MaskType
    {
        Black,
        Clear,
        Gradient,
        None
    }

    /// <summary>
    /// The phone has one loading indicator: every Loading() shows it with its title, and Hide()
    /// on any handle hides it.
    /// </summary>
    public class UserDialogsImpl : IUserDialogs
    {
        private readonly object _lock = new object();

        public bool IsLoading { get; private set; }

        public string LoadingTitle { get; private set; }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            if (show)
            {
                lock (_lock)
                {
                    LoadingTitle = title;
                    IsLoading = true;
                }
            }
            return new ProgressDialog(this);
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            Loading(title, null, null, true, maskType);
        }

        public void HideLoading()
        {
            lock (_lock)
            {
                IsLoading = false;
                LoadingTitle = null;
            }
        }

        private class ProgressDialog : IProgressDialog
        {
            private readonly UserDialogsImpl _owner;

            public ProgressDialog(UserDialogsImpl owner)
            {
                _owner = owner;
            }

            public bool IsShowing => _owner.IsLoading;

            public void Hide()
            {
                _owner.HideLoading();
            }
        }
    }
}
