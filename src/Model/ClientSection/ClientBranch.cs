/*
 * A branch of a client, with its own code and name and an IsMain flag.
 */
namespace Model.ClientSection
{
    public class ClientBranch
    {
        public int ClientBranchId { get; set; }
        public int ClientId { get; set; }
        public int Code { get; set; }
        public string Name { get; set; } = "";
        public bool IsMain { get; set; }
    }
}
