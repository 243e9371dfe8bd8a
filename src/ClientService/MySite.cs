/*
 * Plain settable data holder describing one site, with its login account and password, a
 * configuration string and a numeric status; it has no behaviour of its own.
 */
namespace ClientService
{
    public class MySite
    {
        public MySite()
        {

        }
        public long SiteId { get; set; }
        public string SiteName { get; set; }
        public string SiteAccount { get; set; }
        public string SitePassword { get; set; }
        public string ConfigCard { get; set; }
        public long Status { get; set; }
    }
}
