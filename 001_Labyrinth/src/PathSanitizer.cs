/*
 * Swaps each character that is invalid in file names or paths for a decoded replacement string,
 * then changes any remaining colon to an underscore.
 */
using System.IO;

public static class PathSanitizer
{
    public static string Sanitize(string path)
    {
        var replacement = StringDecoder.DecodeString(388776232);

        foreach (var invalidChar in Path.GetInvalidFileNameChars())
            path = path.Replace(invalidChar.ToString(), replacement);

        foreach (var invalidChar in Path.GetInvalidPathChars())
            path = path.Replace(invalidChar.ToString(), replacement);

        path = path.Replace(':', '_');

        return path;
    }
}
