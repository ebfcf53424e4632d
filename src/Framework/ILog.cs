namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// The agent's log; each message is a format string with its arguments.
    /// </summary>
    public interface ILog
    {
        void Error(string format, params object[] args);

        void Info(string format, params object[] args);

        void Trace(string format, params object[] args);
    }
}
