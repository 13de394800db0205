// Stand-in for ReflectionStudio.Core.Events, a library that no registry serves: status lines go to
// standard output, errors to standard error.
namespace ReflectionStudio.Core.Events
{
    using System;

    public enum StatusEventType
    {
        Message,
        Waiting,
        Success
    }

    public class EventDispatcher
    {
        public static readonly EventDispatcher Instance = new EventDispatcher();

        public void RaiseStatus(string message, StatusEventType type)
        {
            Console.WriteLine(type + ": " + message);
        }
    }

    public static class Tracer
    {
        public static void Error(string message, Exception ex)
        {
            Console.Error.WriteLine("Error: " + ex.Message + Environment.NewLine + message);
        }
    }
}
