/*
 * Wraps a single log text, set by the constructor and read or replaced through Message.
 */
namespace MITEVEX.Models
{
    public class LogMessage
    {

        public LogMessage(string message)
        {
            this.Message = message;
        }


        private string message;

        public string Message
        {
            get { return message; }
            set { message = value; }
        }
    }
}
