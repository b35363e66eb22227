using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace Melmevo.Core.Updater
{
    /// <summary>
    /// A newer version of the program, or of one of its plug-ins, found in the update catalogue.
    /// </summary>
    public class SoftwareAndPluginInstallationEntity
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public Version LatestVersion { get; set; }

        public bool IsPlugin { get; set; }

        /// <summary>Gets or sets the address the catalogue entry gives for the update's file (its DownloadUrl).</summary>
        public string DownloadUrl { get; set; }

        /// <summary>Gets or sets the file's length in bytes as the catalogue gives it (its Size); null when not given.</summary>
        public long? Size { get; set; }

        /// <summary>Gets or sets the file's SHA-256 hash in hex as the catalogue gives it (its SHA256); null when not given.</summary>
        public string Sha256 { get; set; }

        /// <summary>Gets or sets the folder the file is downloaded into.</summary>
        public string DownloadFolder { get; set; }

        /// <summary>Gets the downloaded file once it has been downloaded and checked; null until then.</summary>
        public string LocalPath { get; private set; }

        /// <summary>
        /// Downloads the file from <see cref="DownloadUrl"/> into <see cref="DownloadFolder"/>, named as in
        /// the address, and checks its length and hash against the catalogue's. A file that fails the
        /// check is deleted and the file already there is left as it was. Returns whether the file is in place.
        /// </summary>
        public bool DownloadFile()
        {
            if (string.IsNullOrEmpty(DownloadUrl))
            {
                return false;
            }

            var address = new Uri(DownloadUrl);
            var target = Path.Combine(DownloadFolder ?? Path.GetTempPath(), Path.GetFileName(address.LocalPath));
            var partial = target + ".download";
            try
            {
                using (var client = new WebClient())
                    client.DownloadFile(address, partial);
                if (!Matches(partial))
                {
                    File.Delete(partial);
                    return false;
                }

                if (File.Exists(target))
                {
                    File.Delete(target);
                }

                File.Move(partial, target);
                LocalPath = target;
                return true;
            }
            catch (WebException)
            {
                if (File.Exists(partial))
                {
                    File.Delete(partial);
                }

                return false;
            }
        }

        private bool Matches(string path)
        {
            if (Size != null && new FileInfo(path).Length != Size.Value)
            {
                return false;
            }

            if (string.IsNullOrEmpty(Sha256))
            {
                return true;
            }

            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(path))
                return string.Equals(BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", ""), Sha256.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
