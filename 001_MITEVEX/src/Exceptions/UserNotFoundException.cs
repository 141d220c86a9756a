namespace MITEVEX.Exceptions { public class UserNotFoundException : CustomException { public UserNotFoundException (string message, string formattedMessage) : base (message, formattedMessage) { } } }
