/*
 * Maps each URL to one file in a Cache folder under Utils.Path() and reads or writes that file's
 * bytes. GetFileName turns the URL's UTF-8 bytes into an MD5 hash written as 32 hex digits without
 * dashes, so the same URL always gives the same file in both GetDataEntry and SetEntry.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PanaceaLib
{
    public class CacheEntry
    {
        public string Url { get; set; }
        public byte[] Data { get; set; }
        public bool Exists { get; set; }
    }

    /// <summary>
    ///     A file cache under the program's folder, one file per URL.
    /// </summary>
    public static class IBTCache
    {
        public static string GetFileName(string url)
        {
            string name;
            using (var md5 = MD5.Create())
            {
                name = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", "");
            }
            Uri uri;
            // Only an absolute URL keeps an extension, taken from its path without the query: a
            // URL whose path ends in /a.png?x=1 gives a name ending in .png, while a relative URL
            // gives none.
            var extension = Uri.TryCreate(url, UriKind.Absolute, out uri) ? System.IO.Path.GetExtension(uri.AbsolutePath) : "";
            return System.IO.Path.Combine(Utils.Path(), "Cache", name + extension);
        }

        public static CacheEntry GetDataEntry(string url)
        {
            var file = GetFileName(url);
            var entry = new CacheEntry { Url = url, Exists = File.Exists(file) };
            if (entry.Exists)
                entry.Data = File.ReadAllBytes(file);
            return entry;
        }

        public static void SetEntry(CacheEntry entry)
        {
            var file = GetFileName(entry.Url);
            // Creates the Cache folder on first write; File.WriteAllBytes then replaces any
            // earlier data for the same URL.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            File.WriteAllBytes(file, entry.Data);
            entry.Exists = true;
        }
    }
}
