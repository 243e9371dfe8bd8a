using Core.Interface;

namespace Model
{
    // The columns every client-owned table has: its client, its per-client code and who made and changed it.
    public abstract class BaseClientEntity : IClientInterface, IUserOperationInterface
    {
        public int ClientId { get; set; }
        public int Code { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedId { get; set; } = "";
        public DateTime? ModifiedDate { get; set; }
        public string? ModifiedId { get; set; }
    }
}
