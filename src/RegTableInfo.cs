/*
 * Holds the metadata of a registered table tied to an Excel workbook and sheet, identified by _id
 * alone. Matching instances can be refreshed from one another, and EditArea is resolved against a
 * worksheet on demand.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;

namespace MoreExcel
{
    public class RegTableInfo : IEquatable<RegTableInfo>
    {
        public string _id { get; set; }
        public string Name { get; set; }
        public string Owner_id { get; set; }
        public string EditArea { get; set; }
        public string ProtectPwd { get; set; }
        public DateTime Create_date { get; set; }

        public DateTime Update_date { get; set; }

        public long maxv { get; set; }

        public bool frozen { get; set; }

        public string bookname { get; set; } = String.Empty;
        public string sheetname { get; set; } = string.Empty;
        public List<RegTableRightDef> Rights { get; set; }

        public void UpdateInfo(RegTableInfo other)
        {
            // When the ids differ nothing changes; when they match, every public property is
            // reassigned, so nulls overwrite too and Rights ends up sharing other's list.
            if (string.Equals(_id, other._id))
            {
                PropertyInfo[] infos = GetType().GetProperties();
                foreach (PropertyInfo info in infos)
                {
                    info.SetValue(this, info.GetValue(other));
                }
            }
        }

        public Microsoft.Office.Interop.Excel.Range GetEditAreaRange(Microsoft.Office.Interop.Excel.Worksheet _ws)
        {
            try
            {
                // An invalid address makes the lookup throw, which is logged and turned into null,
                // so callers must check the result.
                return _ws.Range[EditArea];
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                return null;
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RegTableInfo);
        }

        public bool Equals(RegTableInfo other)
        {
            // Only _id is compared, so instances with different names or rights still count as
            // equal.
            return other != null &&
                   _id == other._id;
        }

        public override int GetHashCode()
        {
            // The hash uses _id alone to agree with Equals, so changing _id while the object is a
            // dictionary key or set member strands it.
            return 1969571243 + EqualityComparer<string>.Default.GetHashCode(_id);
        }
    }
}
