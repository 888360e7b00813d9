using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;

namespace MoreExcel.abs
{
    /// <summary>
    /// The session cookies every RegClient request shares; saved at sign-in to a file in the
    /// user's application data, so that the next start can take the session up again.
    /// </summary>
    public static class RegCookie
    {
        public static CookieContainer MainCookie { get; private set; } = new CookieContainer();

        private static string CookieFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MoreExcel", "session.bin"); }
        }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CookieFile));
            using (FileStream fs = File.Create(CookieFile))
            {
                new BinaryFormatter().Serialize(fs, MainCookie);
            }
        }

        /// <summary>
        /// False when no session was saved.
        /// </summary>
        public static bool Restore()
        {
            if (!File.Exists(CookieFile))
            {
                return false;
            }
            using (FileStream fs = File.OpenRead(CookieFile))
            {
                MainCookie = (CookieContainer)new BinaryFormatter().Deserialize(fs);
            }
            return true;
        }

        public static void Clear()
        {
            File.Delete(CookieFile);
            MainCookie = new CookieContainer();
        }
    }
}
