using MITEVEX.Models;
 namespace MITEVEX.Exceptions { public class WebserverErrorException : CustomException { public WebserverError WebserverError {
 get;
 private set; }
 /// <summary>
 /// The server's message is the user-facing text.
 /// </summary>
 public WebserverErrorException (WebserverError webserverError) : base ("Webserver error " + webserverError.Status + " : " + webserverError.Code + ".", webserverError.Message) { WebserverError = webserverError; } } }
