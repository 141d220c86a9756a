/*
 * Sits over the web services layer: creating a feedback and listing feedbacks are each one awaited
 * call, with no caching or reshaping, so errors reach the caller.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MITEVEX.Helpers.Interfaces;
using MITEVEX.Models;

namespace MITEVEX.Services
{
    public class FeedbackService : IFeedbackService
    {
        private readonly IWebServices _webService;

        public FeedbackService(IWebServices webService)
        {
            _webService = webService;
        }

        public async Task CreateFeedback(Feedback feedback)
        {
            await _webService.CreateFeedbackAsync(feedback);
        }

        public async Task<ICollection<Feedback>> GetFeedbacks()
        {
            return await _webService.GetFeedbacks();
        }
    }
}
