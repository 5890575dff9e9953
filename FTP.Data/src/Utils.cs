/*
 * Path helpers that scan a string from its end for the platform's directory, alternate directory
 * and volume separators. It also holds a helper that rethrows an exception after a reflection
 * call. GetFileNameWithoutExtension builds on GetFileName and then trims at the last dot.
 */
using System;
using System.IO;
using System.Reflection;

namespace FTP.Data
{
    public class Utils
    {
        public static void Rethrow(Exception ex)
        {
            // Looks up the non-public Exception method by name through reflection and invokes it
            // on ex before the throw.
            typeof(Exception).GetMethod("InternalPreserveStackTrace",
                BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ex, null);
            throw ex;
        }

        public static string GetFileName(string path)
        {
            if (path != null)
            {
                int length = path.Length;
                int index = length;
                while (--index >= 0)
                {
                    char ch = path[index];
                    if (ch == Path.DirectorySeparatorChar || ch == Path.AltDirectorySeparatorChar || ch == Path.VolumeSeparatorChar)
                    {
                        // On Windows, "C:\dir\a.txt" gives "a.txt", and "C:a.txt" also gives
                        // "a.txt". A trailing separator gives "", and a path with no separator is
                        // returned whole.
                        return path.Substring(index + 1, length - index - 1);
                    }
                }
            }
            return path;
        }

        public static string GetExtension(string path)
        {
            if (path != null)
            {
                int length = path.Length;
                int index = length;
                while (--index >= 0)
                {
                    char ch = path[index];
                    // The first dot found from the end decides: "a.tar.gz" gives ".gz" and "name."
                    // gives "".
                    if (ch == '.')
                    {
                        if (index == length - 1)
                        {
                            return string.Empty;
                        }
                        return path.Substring(index, length - index);
                    }
                    if (ch == Path.DirectorySeparatorChar || ch == Path.AltDirectorySeparatorChar || ch == Path.VolumeSeparatorChar)
                    {
                        // Reaching a separator first means any dot belongs to a folder name, so
                        // "dir.v2/file" gives "".
                        break;
                    }
                }
                return string.Empty;
            }
            // Only a null path yields null; every other input yields a string.
            return null;
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            path = Utils.GetFileName(path);
            if (path == null)
            {
                return null;
            }
            int num;
            // The last dot trims even at the start of the name: ".bashrc" gives "", and
            // "/x/a.tar.gz" gives "a.tar".
            if ((num = path.LastIndexOf('.')) == -1)
            {
                return path;
            }
            return path.Substring(0, num);
        }
    }
}
