/*
 * Client record: id, name and IsActive, which is true on a new object.
 */
namespace Model.ClientSection
{
    public class Client
    {
        public int ClientId { get; set; }
        public string Name { get; set; } = "";
        public bool IsActive { get; set; } = true;
    }
}
