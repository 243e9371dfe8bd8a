/*
 * Exports the customer reports: bank collection, account statement and customer balance. Each one
 * hands a header and a row list to Export, which turns every header property into a report
 * parameter of the same name, uses the rows as the data source and writes a PDF. The customer
 * balance report is built in three calls: CreateCustomerBalanceHeader, then MapCustomerRows, then
 * ExportCustomerBalance.
 */
using ClientPdfReports.CustomerSection;
using Mongo.Precalculated.Customer;

namespace ClientPdfReports
{
    public static partial class ReportPdfExporter
    {
        public static string ExportBankCollection(BankCollectionReportHeader header, List<BankCollectionReportModel> rows, int clientId, string clientUserId, string folder) =>
            Export("Bank Collection", header, rows, clientId, clientUserId, folder);

        /// <summary>
        /// Projects each log entry to an anonymous object with Date, Type, Code, Debit, Credit,
        /// Balance and Notes. Only those seven fields reach the report as data fields, and they
        /// keep those names.
        /// </summary>
        public static string ExportCustomerAccountStatement(CustomerAccountStatementHeader header, List<CustomerTransactionLog> rows, int clientId, string clientUserId, string folder) =>
            Export("Customer Account Statement", header, rows.Select(s => new { s.Date, s.Type, s.Code, s.Debit, s.Credit, s.Balance, s.Notes }).ToList(), clientId, clientUserId, folder);

        /// <summary>
        /// Copies the totals and their word forms into the header exactly as given. Unlike
        /// CreateSupplierBalanceHeader, debit comes before credit in the argument list.
        /// </summary>
        public static CustomerBalanceReportHeader CreateCustomerBalanceHeader(string clientName, string reportDate, float totalDebit, string totalDebitByWords, float totalCredit, string totalCreditByWords) =>
            new() { ClientName = clientName, ReportDate = reportDate, TotalDebit = totalDebit, TotalDebitByWords = totalDebitByWords, TotalCredit = totalCredit, TotalCreditByWords = totalCreditByWords };

        /// <summary>
        /// Numbers rows from 1 in input order; for example, the third customer in the list gets i =
        /// 3. Each entry is read through s.Customer, so that property must not be null.
        /// </summary>
        public static List<CustomerBalanceReportRow> MapCustomerRows(List<CustomerStatistics> customers) =>
            customers.Select((s, i) => new CustomerBalanceReportRow { i = i + 1, Code = s.Customer.Code, Name = s.Customer.Name, Mobile = s.Customer.Mobile, Balance = s.Balance, BalanceByWords = s.BalanceByWords }).ToList();

        public static string ExportCustomerBalance(CustomerBalanceReportHeader header, List<CustomerBalanceReportRow> rows, int clientId, string clientUserId, string folder) =>
            Export("Customer Balance", header, rows, clientId, clientUserId, folder);
    }
}

namespace ClientPdfReports.CustomerSection
{
    public class BankCollectionReportHeader
    {
        public string ClientName { get; set; } = "";
        public string ReportDate { get; set; } = "";
        /// <summary>
        /// Total is a preformatted string here, while CustomerAccountStatementHeader keeps Total as
        /// a float.
        /// </summary>
        public string Total { get; set; } = "";
        public string TotalByWords { get; set; } = "";
    }

    // A month's total line, followed by that month's cheques.
    public class BankCollectionReportModel
    {
        /// <summary>
        /// This is the row's running number in the report.
        /// </summary>
        public int i { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        /// <summary>
        /// The cheque fields are nullable, so a month's total line can leave them empty while Year,
        /// Month and Value are still filled.
        /// </summary>
        public int? CustomerBankCheckId { get; set; }
        public int? Code { get; set; }
        public int? CustomerId { get; set; }
        public string? CustomerName { get; set; }
        public string? BankCheckNo { get; set; }
        public float Value { get; set; }
        public string? ValueByWords { get; set; }
        public DateTime? DueDate { get; set; }
        public string? Notes { get; set; }
    }

    public class CustomerAccountStatementHeader
    {
        public string ClientName { get; set; } = "";
        public string CustomerName { get; set; } = "";
        public string ReportDate { get; set; } = "";
        public float Total { get; set; }
        /// <summary>
        /// The header pairs the numeric total with its text in words. Both are passed in as given.
        /// </summary>
        public string TotalByWords { get; set; } = "";
    }

    public class CustomerBalanceReportHeader
    {
        public string ClientName { get; set; } = "";
        public string ReportDate { get; set; } = "";
        /// <summary>
        /// Debit and credit totals are separate floats, and each has a word form next to it.
        /// </summary>
        public float TotalDebit { get; set; }
        public string TotalDebitByWords { get; set; } = "";
        public float TotalCredit { get; set; }
        public string TotalCreditByWords { get; set; } = "";
    }

    public class CustomerBalanceReportRow
    {
        /// <summary>
        /// Holds the 1-based row number set by MapCustomerRows.
        /// </summary>
        public int i { get; set; }
        public int Code { get; set; }
        public string Name { get; set; } = "";
        public string? Mobile { get; set; }
        public float Balance { get; set; }
        public string? BalanceByWords { get; set; }
    }
}
