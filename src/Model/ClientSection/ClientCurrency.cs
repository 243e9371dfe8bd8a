/*
 * A client's named currency, with the shared client and audit columns.
 */
namespace Model.ClientSection
{
    public class ClientCurrency : BaseClientEntity
    {
        public int ClientCurrencyId { get; set; }
        public string Name { get; set; } = "";
    }
}
