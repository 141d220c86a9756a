namespace MITEVEX.Models
{
    /// <summary>
    /// The server's answer to a push of instrument updates: any JSON object, nothing of it is read.
    /// </summary>
    public class PushResponse
    {
    }
}
