/*
 * Client summary for display: its id, name and active flag.
 */
namespace Core.Model.ClientSection
{
    public class ClientViewModel
    {
        public int ClientId { get; set; }
        public string Name { get; set; } = "";
        public bool IsActive { get; set; }
    }
}
