/*
 * Serialized to JSON as the rights list sent by UpdateTableSchema.
 */
namespace MoreExcel
{
    public class RegTableRightDef
    {
        public string uid { get; set; }
        public string edit { get; set; }
        public string unvisi { get; set; }
    }
}
