/*
 * Join rows that tie a client user, by its string id, to one stock, one branch or one locker by
 * that target's int id. Each row carries its own IsDeleted flag and a non-nullable navigation to
 * the target, so EF treats the target as required; the null! only quiets the compiler until EF
 * loads it.
 */
using Model.ClientSection;

namespace Model.ClientUserSection
{
    public class ClientUserClientStock
    {
        public int ClientUserClientStockId { get; set; }
        public string ClientUserId { get; set; } = "";
        public int ClientStockId { get; set; }
        public bool IsDeleted { get; set; }
        public ClientStock ClientStock { get; set; } = null!;
    }

    public class ClientUserClientBranch
    {
        public int ClientUserClientBranchId { get; set; }
        public string ClientUserId { get; set; } = "";
        public int ClientBranchId { get; set; }
        public bool IsDeleted { get; set; }
        public ClientBranch ClientBranch { get; set; } = null!;
    }

    public class ClientUserClientLocker
    {
        public int ClientUserClientLockerId { get; set; }
        public string ClientUserId { get; set; } = "";
        public int ClientLockerId { get; set; }
        public bool IsDeleted { get; set; }
        public ClientLocker ClientLocker { get; set; } = null!;
    }
}
