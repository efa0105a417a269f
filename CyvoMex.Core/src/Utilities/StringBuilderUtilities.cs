using System.Text;

namespace CyvoMex.Core.Utilities;

public static class StringBuilderUtilities
{
    /// <summary>
    /// Appends the text as one line indented by two spaces per level; a negative level counts as 0.
    /// </summary>
    public static StringBuilder AppendLine(this StringBuilder builder, int indentLevel, string text)
        => builder.Append(' ', Math.Max(0, indentLevel) * 2).AppendLine(text);
}
