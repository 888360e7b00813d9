/*
 * Holds the company fields read from the top level of the login response.
 */
using System;

namespace MoreExcel
{
    public class RegCompany
    {
        public string _id { get; set; }
        public string Companyname { get; set; }
        public string Phone { get; set; }
        public int MaxUsers { get; set; }
        public DateTime Create_date { get; set; }
    }
}
