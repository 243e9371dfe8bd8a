/*
 * Plain settable data holder pairing a long identifier with a title string.
 */
namespace ClientService
{
    public class DicGeneral
    {
        public DicGeneral()
        {

        }
        public long DicId { get; set; }
        public string DicTitle { get; set; }
    }
}
