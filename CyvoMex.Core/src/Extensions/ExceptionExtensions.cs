using System.Text;

namespace CyvoMex.Core.Extensions;

public static class ExceptionExtensions
{
    /// <summary>
    /// Type, message and stack trace of the exception and of each inner exception, outermost first.
    /// </summary>
    public static string FullExceptionString(this Exception exception)
    {
        var builder = new StringBuilder();
        for (Exception? current = exception; current != null; current = current.InnerException)
        {
            if (builder.Length > 0)
                builder.AppendLine("---> Inner exception:");

            builder.Append(current.GetType().FullName).Append(": ").AppendLine(current.Message);
            if (current.StackTrace != null)
                builder.AppendLine(current.StackTrace);
        }

        return builder.ToString().TrimEnd();
    }
}
