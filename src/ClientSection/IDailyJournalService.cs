/*
 * Declares daily journal reports that all take the same DailyJournalSearchModel. It offers
 * summaries of post-paid bills and of customer money transactions, plus an untyped statistics
 * object.
 */
using ClientModel.ClientSection;
using Core.Model;
using System.Threading.Tasks;

namespace ClientService.ClientSection;

public interface IDailyJournalService : IBaseService
{
    Task<SearchResponseViewModel> PostPaidBillsSummery(DailyJournalSearchModel model, int clientId, string clientUserId);
    Task<SearchResponseViewModel> CustomerMoneyTransactionSummery(DailyJournalSearchModel model, int clientId, string clientUserId);
    Task<object> Statistics(DailyJournalSearchModel model, int clientId, string clientUserId);
}
