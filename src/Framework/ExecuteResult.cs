namespace Torritix.Client.Framework.Plugin.Communication.Interfaces
{
    /// <summary>
    /// Outcome of a REST call: the response read from a 200 answer, or the error data read from the
    /// JSON body of any other answer.
    /// </summary>
    public class ExecuteResult<TResponse, TErrorData>
    {
        public TResponse Response { get; set; }

        public TErrorData ErrorData { get; set; }
    }
}
