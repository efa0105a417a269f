/*
 * Builds and normalizes slash-separated ID segments: it joins segments, turns a device path into a
 * short stable hash, cleans free text into segment-safe tokens and compares device paths loosely.
 */
using System;
using System.Text;

namespace CyvoMex.Hardware.Abstractions;

public static class HardwareIDUtilities
{
    public const char SeparatorCharacter = '/';
    public const String Separator = "/";

    public static String CombineSegments(params String[] segments)
    {
        return String.Join(Separator, segments ?? Array.Empty<String>());
    }

    public static String CreatePrefix(params String[] segments)
    {
        return CombineSegments(segments) + Separator;
    }

    public static String CreatePathID(String category, String protocol, String devicePath)
    {
        // Uses 32-bit FNV-1a over the upper-cased characters, so paths that differ only in letter
        // case give the same ID.
        UInt32 hash = 2166136261;
        String value = devicePath ?? String.Empty;
        for (Int32 i = 0; i < value.Length; i++)
        {
            hash ^= Char.ToUpperInvariant(value[i]);
            hash *= 16777619;
        }

        // The hash is always eight uppercase hex digits, which gives the form
        // category/protocol/XXXXXXXX.
        return CombineSegments(category ?? String.Empty, protocol ?? String.Empty, hash.ToString("X8"));
    }

    public static String SanitizeSegment(String value, String fallbackValue = "Value")
    {
        fallbackValue ??= String.Empty;

        if (String.IsNullOrWhiteSpace(value))
            return fallbackValue;

        StringBuilder builder = new StringBuilder(value.Length);
        // Each run of other characters collapses to one underscore, and underscores at the ends
        // are trimmed. " CPU Core #1 " becomes "CPU_Core_1", while "###" leaves nothing and
        // returns the fallback.
        foreach (Char character in value)
        {
            if (Char.IsLetterOrDigit(character))
            {
                builder.Append(character);
                continue;
            }

            if (builder.Length == 0 || builder[builder.Length - 1] != '_')
            {
                builder.Append('_');
            }
        }

        String result = builder.ToString().Trim('_');
        return result.Length == 0 ? fallbackValue : result;
    }

    public static String SanitizePathSegment(String value)
    {
        if (String.IsNullOrEmpty(value))
            return String.Empty;

        StringBuilder builder = new StringBuilder(value.Length);
        foreach (Char character in value)
        {
            // Unlike SanitizeSegment, each disallowed character becomes its own underscore and
            // nothing is trimmed, so "a  b" becomes "a__b".
            builder.Append(Char.IsLetterOrDigit(character) || character == '-' || character == '_' || character == '.' ? character : '_');
        }

        return builder.ToString();
    }

    public static Boolean DevicePathsMatch(String left, String right)
    {
        // Matches on case-insensitive containment in either direction, so a shorter path matches
        // any longer path that contains it. A null or blank value on either side never matches.
        return !String.IsNullOrWhiteSpace(left) && !String.IsNullOrWhiteSpace(right) &&
               (left.IndexOf(right, StringComparison.OrdinalIgnoreCase) >= 0 ||
                right.IndexOf(left, StringComparison.OrdinalIgnoreCase) >= 0);
    }
}
