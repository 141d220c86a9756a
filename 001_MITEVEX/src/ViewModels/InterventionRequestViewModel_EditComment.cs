/*
 * Pairs a card with a separate Comment string that starts as a copy of the card's comment. Editing
 * Comment does not change InstrumentCard.Comment by itself. Validate and Cancel are not assigned
 * here and must be set from outside.
 */
using Plugin.SecureStorage;
using System.Net.Http;
using System;
using System.Windows.Input;
using System.Net.Http.Headers;
using MITEVEX.Models;

namespace MITEVEX.ViewModels
{
    public class InterventionRequestViewModel_EditComment : BaseViewModel
    {

        public CardItemWithTwoActions InstrumentCard { get; set; }

        public String Comment { get; set; }
        public ICommand Validate { get; set; }
        public ICommand Cancel { get; set; }

        public InterventionRequestViewModel_EditComment(CardItemWithTwoActions item)
        {
            InstrumentCard = item;
            Comment = InstrumentCard.Comment;
        }
    }
}
