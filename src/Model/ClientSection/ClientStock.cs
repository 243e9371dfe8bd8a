/*
 * A client's stock row, tied to one branch by id, with a code and a name.
 */
namespace Model.ClientSection
{
    public class ClientStock
    {
        public int ClientStockId { get; set; }
        public int ClientId { get; set; }
        public int ClientBranchId { get; set; }
        public int Code { get; set; }
        public string Name { get; set; } = "";
    }
}
