namespace MITEVEX.Exceptions { public class IxravelDownException : CustomException { public IxravelDownException (string message, string formattedMessage) : base (message, formattedMessage) { } } }
