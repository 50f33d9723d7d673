// Replacement for the maker's cover download cache (ImageManager): copies the image behind a
// file: or http(s): URL into a cache folder under the temp folder and returns its file URI.
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace Ash_Inet.Interop
{
    /// <summary>
    /// A cache of downloaded images in "&lt;temp folder&gt;/&lt;cacheSubDir&gt;".
    /// </summary>
    public class ImageManager : IDisposable
    {
        #region Members
        private static readonly HttpClient m_client = new HttpClient();
        private readonly string m_sCacheFolder;
        #endregion

        public ImageManager(string cacheSubDir)
        {
            m_sCacheFolder = Path.Combine(Path.GetTempPath(), cacheSubDir);
        }

        /// <summary>
        /// Copies the image into the cache (once per URL) and returns the file URI of the copy.
        /// </summary>
        public string GetImageUriString(string url)
        {
            Uri source = new Uri(url);
            string hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url)));
            string extension = Path.GetExtension(source.AbsolutePath);
            string file = Path.Combine(m_sCacheFolder, hash + (extension.Length > 0 ? extension : ".jpg"));
            if (!File.Exists(file))
            {
                Directory.CreateDirectory(m_sCacheFolder);
                byte[] data = source.IsFile ? File.ReadAllBytes(source.LocalPath) : m_client.GetByteArrayAsync(source).GetAwaiter().GetResult();
                File.WriteAllBytes(file, data);
            }
            return new Uri(file).AbsoluteUri;
        }

        /// <summary>
        /// Deletes all cached images.
        /// </summary>
        public void ClearCache()
        {
            if (Directory.Exists(m_sCacheFolder))
            {
                Directory.Delete(m_sCacheFolder, true);
            }
        }

        public void Dispose()
        {
        }
    }
}
