/*
 * Lets the user edit a card's comment in a popup, through a view model built from the card. The
 * page puts its own Validate and Cancel handlers on the view model as commands. Validate writes
 * the comment back to the card and sets the card's left icon color by whether the comment is
 * empty. Both paths raise OnClose before the popup is taken off the stack.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using MITEVEX.ViewModels;
using Xamarin.Forms;
using MITEVEX.Models;

namespace MITEVEX.Views.InterventionRequest
{
    public partial class InterventionRequest_EditComment : PopupPage
    {
        public delegate void CloseHandler();
        /// <summary>
        /// Subscribers are notified before removal of the popup begins, whether the user validated
        /// or cancelled.
        /// </summary>
        public event CloseHandler OnClose;

        InterventionRequestViewModel_EditComment _requestViewModel;
        
        public InterventionRequest_EditComment(CardItemWithTwoActions item)
        {
            InitializeComponent();
            _requestViewModel = new InterventionRequestViewModel_EditComment(item);
            // The commands are assigned before BindingContext is set, so the bindings find them
            // already in place when the context is attached.
            _requestViewModel.Validate = new Command(Validate);
            _requestViewModel.Cancel = new Command(Cancel);
            this.BindingContext = _requestViewModel;
        }

        protected override void OnAppearing()
        {
            // Triples the editor's measured height (it is not laid out yet on the first
            // appearance), so it shows about three times its default size.
            CommentEditor.HeightRequest = (CommentEditor.Measure(double.PositiveInfinity, double.PositiveInfinity).Request.Height * 3);
        }


        void Validate()
        {
            string comment = _requestViewModel.Comment;

            // Null and empty text both count as no comment and get the second color; only text of
            // at least one character gets the first.
            if (comment != null && comment.Length > 0)
            {
                _requestViewModel.InstrumentCard.LeftIconColor = Color.FromHex("#EF9538");
            }
            else
            {
                _requestViewModel.InstrumentCard.LeftIconColor = Color.FromHex("#757575");
            }

            // The comment is copied even when null or empty, so clearing the editor also clears
            // the card's comment.
            _requestViewModel.InstrumentCard.Comment = comment;
            OnClose?.Invoke();
            Pop();
        }

        void Cancel ()
        {
            OnClose?.Invoke();
            Pop();
        }


        /// <summary>
        /// This is async void, so callers return at once and the popup is removed without animation
        /// after they do.
        /// </summary>
        async void Pop()
        {
            try
            {
                await PopupNavigation.RemovePageAsync(this, false);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
