namespace CyvoMex.Core.Extensions;

public static class EventHandlerExtensions
{
    /// <summary>
    /// Calls every handler of the invocation list in order; an exception thrown by one handler is
    /// swallowed so that the handlers after it still run.
    /// </summary>
    public static void InvokeAllSafely<T>(this EventHandler<T>? handlers, object? sender, T e)
    {
        if (handlers == null)
            return;

        foreach (EventHandler<T> handler in handlers.GetInvocationList().Cast<EventHandler<T>>())
        {
            try
            {
                handler(sender, e);
            }
            catch (Exception)
            {
            }
        }
    }
}
