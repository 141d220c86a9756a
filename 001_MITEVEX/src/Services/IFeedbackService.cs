/*
 * Declares asynchronous feedback creation and retrieval, where retrieval yields an ICollection of
 * Feedback models.
 */
using MITEVEX.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MITEVEX.Services
{
    public interface IFeedbackService
    {
        Task CreateFeedback(Feedback feedback);
        Task<ICollection<Feedback>> GetFeedbacks();
    }
}
