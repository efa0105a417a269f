/*
 * Reads gzip-compressed files embedded in this assembly as manifest resources, writes them out
 * decompressed and compares a file on disk with a resource. A resource that is not embedded gives
 * a null stream, a false extraction and no match.
 */
using System.IO.Compression;
using System.Reflection;

namespace CyvoMex.Driver.Resources
{
    internal static class ResourceFileExtractor
    {
        /// <summary>
        /// The resource is found by its file name at the end of the manifest name, so the
        /// assembly's namespace prefix does not matter.
        /// </summary>
        public static Stream? GetResourceFileGZipStream(string resourceFileName)
        {
            Assembly assembly = typeof(ResourceFileExtractor).Assembly;
            string? name = assembly.GetManifestResourceNames().FirstOrDefault(candidate =>
                candidate == resourceFileName || candidate.EndsWith("." + resourceFileName, StringComparison.Ordinal));
            Stream? stream = name is null ? null : assembly.GetManifestResourceStream(name);
            return stream is null ? null : new GZipStream(stream, CompressionMode.Decompress);
        }

        public static bool ExtractResourceFileToFilePath(string filePath, string resourceFileName)
        {
            using Stream? source = GetResourceFileGZipStream(resourceFileName);
            if (source is null)
                return false;

            try
            {
                // An earlier copy may be hidden or read-only, which would refuse the overwrite.
                if (File.Exists(filePath))
                    File.SetAttributes(filePath, FileAttributes.Normal);

                using var target = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                source.CopyTo(target);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public static bool ResourceFileMatchesFilePath(string filePath, string resourceFileName)
        {
            if (!File.Exists(filePath))
                return false;

            using Stream? source = GetResourceFileGZipStream(resourceFileName);
            if (source is null)
                return false;

            using var expected = new MemoryStream();
            source.CopyTo(expected);
            try
            {
                return File.ReadAllBytes(filePath).AsSpan().SequenceEqual(expected.ToArray());
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
