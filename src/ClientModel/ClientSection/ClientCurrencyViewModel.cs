/*
 * A currency row holding its id, an optional Code, and a Name that starts as the empty string
 * rather than null.
 */
using Core.Interface;

namespace ClientModel.ClientSection
{
    public class ClientCurrencyViewModel : ICodeInterface
    {
        public int ClientCurrencyId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }
}
