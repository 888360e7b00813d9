/*
 * Holds JSON arrays of cell values and formatting. It is read from a JSON object and written back
 * to one with the same property names. Parse requires "values", while the other four arrays stay
 * null when they cannot be read.
 */
using Newtonsoft.Json.Linq;

namespace MoreExcel {
    public class UpObject {
        public JArray values { get; set; }
        public JArray mergedCells { get; set; }
        public JArray bkColors { get; set; }
        public JArray fontColors { get; set; }
        public JArray fontSizes { get; set; }

        /// <summary>
        /// True only when all five arrays are null or empty; for example, values with zero items
        /// and fontSizes with one item gives false.
        /// </summary>
        public bool isEmpty() {
            if(values == null || values.Count == 0) {
                if (mergedCells == null || mergedCells.Count == 0) {
                    if (bkColors == null || bkColors.Count == 0) {
                        if (fontColors == null || fontColors.Count == 0) {
                            if (fontSizes == null || fontSizes.Count == 0) {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public JObject toObject() {
            JObject jb = new JObject();
            // Null arrays are left out, so the output has only the keys that were set; empty
            // arrays are still written.
            if(values != null) jb.Add("values", values);
            if(mergedCells != null) jb.Add("mergedCells", mergedCells);
            if(bkColors != null) jb.Add("bkColors", bkColors);
            if(fontColors != null) jb.Add("fontColors", fontColors);
            if(fontSizes != null) jb.Add("fontSizes", fontSizes);

            return jb;
        }

        public static UpObject Parse(string resp_content) {
            try {
                JObject obj_resp_content = JObject.Parse(resp_content);
                UpObject upObject = new UpObject();
                // An exception here, such as for a missing or non-array "values", falls to the
                // outer catch, so the whole result is null.
                upObject.values = JArray.FromObject(obj_resp_content["values"]);

                // Each optional array has its own catch, so a bad or missing one leaves only that
                // property null.
                try {
                    upObject.mergedCells = JArray.FromObject(obj_resp_content["mergedCells"]);
                } catch {}
                try {
                    upObject.bkColors = JArray.FromObject(obj_resp_content["bkColors"]);
                } catch { }
                try {
                    upObject.fontColors = JArray.FromObject(obj_resp_content["fontColors"]);
                } catch { }
                try {
                    upObject.fontSizes = JArray.FromObject(obj_resp_content["fontSizes"]);
                } catch { }
                return upObject;
            } catch {
                return null;
            }
        }
    }
}
