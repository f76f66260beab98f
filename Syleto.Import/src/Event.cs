namespace Syleto.Import
{
    /// <summary>
    /// Error log of the Syleto parts: an entry is one line on standard error with its type, the
    /// source that reports it and the message.
    /// </summary>
    public static class Event
    {
        public enum Type
        {
            Error,
        }

        public static void Log(Type type, string source, string message)
        {
            Console.Error.WriteLine($"{type} {source}: {message}");
        }
    }
}
