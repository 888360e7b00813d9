using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace MoreExcel.abs
{
    /// <summary>
    /// The table infos last seen online, kept in a file in the user's application data so that
    /// sheets are still matched offline or signed out, across starts.
    /// </summary>
    public static class RegCache
    {
        private static readonly object file_lock = new object();

        private static string CacheFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MoreExcel", "tablecache.json"); }
        }

        public static void SaveInfoCache(RegTableInfo info)
        {
            lock (file_lock)
            {
                List<RegTableInfo> infos = Load();
                infos.RemoveAll(x => x._id == info._id);
                infos.Add(info);
                Directory.CreateDirectory(Path.GetDirectoryName(CacheFile));
                File.WriteAllText(CacheFile, JsonConvert.SerializeObject(infos));
            }
        }

        public static RegTableInfo GetInfoCache(string bookname, string sheetname)
        {
            lock (file_lock)
            {
                return Load().FirstOrDefault(x => x.bookname == bookname && x.sheetname == sheetname);
            }
        }

        private static List<RegTableInfo> Load()
        {
            return File.Exists(CacheFile) ? JsonConvert.DeserializeObject<List<RegTableInfo>>(File.ReadAllText(CacheFile)) : new List<RegTableInfo>();
        }
    }
}
