/*
 * A cash locker of a client, placed in one branch by ClientBranchId, with a code and name.
 */
namespace Model.ClientSection
{
    public class ClientLocker
    {
        public int ClientLockerId { get; set; }
        public int ClientId { get; set; }
        public int ClientBranchId { get; set; }
        public int Code { get; set; }
        public string Name { get; set; } = "";
    }
}
