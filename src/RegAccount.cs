/*
 * Plain data for one account from the login response. FullName joins Dep and Name, so Dep "A" with
 * Name "B" gives "A -- B".
 */
namespace MoreExcel
{
    public class RegAccount
    {
        public string uid { get; set; }
        public string Name { get; set; }
        public string Dep { get; set; }
        public bool Available { get; set; }
        public string Remark { get; set; }
        public bool Bsuper { get; set; }

        /// <summary>
        /// A list control that shows this object displays just the Name.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        public string FullName
        {
            get
            {
                return this.Dep + " -- " + this.Name;
            }
        }
    }
}
