/*
 * Supplier contacts, each tied to a SupplierCompany by an optional id and holding its money
 * transactions; a SupplierCompany is only a named record, and both names default to an empty
 * string rather than null.
 */
namespace Model.SupplierSection
{
    public class Supplier : BaseClientEntity
    {
        public int SupplierId { get; set; }
        public string Name { get; set; } = "";
        public string? Mobile { get; set; }
        public string? Email { get; set; }
        public string? Position { get; set; }
        public int? GenderId { get; set; }
        public int? SupplierCompanyId { get; set; }
        public SupplierCompany? SupplierCompany { get; set; }
        public ICollection<SupplierMoneyTransaction> SupplierMoneyTransaction { get; set; } = new List<SupplierMoneyTransaction>();
    }

    public class SupplierCompany : BaseClientEntity
    {
        public int SupplierCompanyId { get; set; }
        public string Name { get; set; } = "";
    }
}
