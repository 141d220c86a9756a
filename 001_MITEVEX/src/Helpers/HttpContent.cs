namespace MITEVEX.Helpers
{
    /// <summary>
    /// The body of an HttpRequest and its media type.
    /// </summary>
    public class HttpContent
    {
        public string Content { get; }
        public string ContentType { get; }

        public HttpContent(string content, string contentType)
        {
            Content = content;
            ContentType = contentType;
        }
    }
}
