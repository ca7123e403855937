using System.IO;
using System.Threading.Tasks;
using Ionic.Zip;

namespace RennoTec.Models.Epub
{
    public static class ZipEntryExtensions
    {
        /// <summary>
        /// Reads the entry as UTF-8 text; the password opens an encrypted entry and is unused otherwise.
        /// </summary>
        public static Task<string> ReadAsStringAsync(this ZipEntry entry, string password)
        {
            return Task.Run(() => entry.ReadAsString(password));
        }

        internal static string ReadAsString(this ZipEntry entry, string password)
        {
            using (var reader = new StreamReader(entry.OpenReader(password)))
                return reader.ReadToEnd();
        }
    }
}
