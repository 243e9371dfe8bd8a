/*
 * Keeps a per-customer ledger in a MongoDB collection. The ledger is built from sales bills,
 * returned sales bills, customer bank checks and customer money transactions, all read through the
 * Entity Framework context. Each public Log method calls a private Core builder, which first
 * deletes any existing entry with the same source id, type and client, then loads the source row.
 * The builder returns entries whose Balance is the last stored balance plus Debit minus Credit.
 * Rebuild wipes a customer's entries, regenerates them from every source row and recomputes
 * running balances in date order before inserting, while PrintAccountStatement reads stored
 * entries back into a PDF statement. Public methods catch exceptions, pass them to LogError and
 * return false or null.
 */
using AutoMapper;
using ClientModel.CustomerSection;
using ClientModel.CustomerSection.Helper;
using ClientPdfReports;
using ClientPdfReports.CustomerSection;
using Core.Helper;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.ClientSection;
using Model.CustomerSection;
using Model.ProductSection;
using Model.StockTransactionSection.Sales;
using MongoDB.Driver;
using Mongo;
using Mongo.Precalculated.Customer;

namespace ClientService.CustomerSection.Helper;

public class CustomerTransactionLogHelper : BaseService, ICustomerTransactionLogHelper
{
    /// <summary>
    /// Ledger entries for all clients and customers. An entry is identified for replacement by its
    /// source Id together with Type and ClientId, so one source row can own several entries of
    /// different types; a money transaction yields a visa and a cash entry sharing its Id.
    /// </summary>
    private readonly IMongoCollection<CustomerTransactionLog> customerTransactionLog;

    public CustomerTransactionLogHelper(SqlContext db
                                        , IMapper mapper
                                        , IMongoDatabaseSettings mongoDBSettings
                                        , IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
    {
        // The database name comes from settings while the collection name is fixed, so every
        // method here reads and writes the same collection.
        var database            = mongoClient.GetDatabase(mongoDBSettings.DatabaseName);
        this.customerTransactionLog = database.GetCollection<CustomerTransactionLog>("CustomerTransactionLog");
    }

    /// <summary>
    /// Removes the entries of one source document of a single type for this client; returns false
    /// only when the deletion throws, after the error is logged.
    /// </summary>
    public async Task<bool> Delete(int id, string type, int clientId, string clientUserId)
    {
        try
        {
            return await DeleteCore(id, type, clientId);
        }
        catch (Exception e)
        {
            await LogError(e, GetType().Name + "/Delete", clientId, clientUserId, id);
            return false;
        }
    }

    /// <summary>
    /// Same as the single-type overload but matches any of the given types, for example both
    /// VisaPayment and CashPayment for one money transaction.
    /// </summary>
    public async Task<bool> Delete(int id, List<string> type, int clientId, string clientUserId)
    {
        try
        {
            return await DeleteCore(id, type, clientId);
        }
        catch (Exception e)
        {
            await LogError(e, GetType().Name + "/Delete", clientId, clientUserId, id);
            return false;
        }
    }

    /// <summary>
    /// Regenerates one customer's ledger from the relational data. RebuildCore deletes the old
    /// entries and returns new ones with balances already recomputed, and the insert here is their
    /// only write.
    /// </summary>
    public async Task<bool> Rebuild(int customerId, int clientId, string clientUserId)
    {
        try
        {
            var transactionLogs = await RebuildCore(customerId, clientId);

            // A customer with no source documents gives an empty list, so the insert is skipped
            // and the customer is left with no entries at all.
            if (transactionLogs.Count > 0)
                await customerTransactionLog.InsertManyAsync(transactionLogs);
            return true;
        }
        catch (Exception e)
        {
            await LogError(e, GetType().Name + "/Rebuild", clientId, clientUserId, customerId);
            return false;
        }
    }

    /// <summary>
    /// Rebuilds every customer of the client one at a time, inserting each customer's entries
    /// before moving on; if one customer throws, the loop stops and customers already processed
    /// keep their new entries.
    /// </summary>
    public async Task<bool> Rebuild(int clientId, string clientUserId)
    {
        try
        {
            var list = await db.Customers.Where(s => s.ClientId == clientId).ToListAsync();

            foreach (var customer in list)
            {
                var transactionLogs = await RebuildCore(customer.CustomerId, clientId);
                if (transactionLogs.Count > 0)
                    await customerTransactionLog.InsertManyAsync(transactionLogs);
            }

            return true;
        }
        catch (Exception e)
        {
            await LogError(e, GetType().Name + "/Rebuild", clientId, clientUserId, null);
            return false;
        }
    }

    /// <summary>
    /// Builds the account statement for one customer, optionally limited to a date range, and hands
    /// it to the PDF exporter; returns the exporter's string, or null after logging any exception.
    /// </summary>
    public async Task<string> PrintAccountStatement(CustomerAccountStatementViewModel model, int clientId, string clientUserId)
    {
        try
        {
            var client = await db.Clients.FirstOrDefaultAsync(s => s.ClientId == clientId) ?? throw new("Client Not Found");
            var customer = await db.Customers.FirstOrDefaultAsync(s => s.ClientId == clientId && s.CustomerId == model.CustomerId) ?? throw new("Client Not Found");

            var builders = Builders<CustomerTransactionLog>.Filter;
            var filter = builders.And
            (
                 builders.Eq(log => log.Customer.CustomerId, model.CustomerId)
                 , builders.Eq(log => log.ClientId, clientId)
            );
            // Both bounds are optional and inclusive. Starting from the empty filter lets either
            // bound, or both, be ANDed on; with neither set the whole ledger of the customer is
            // read.
            if (model.DateFrom is not null || model.DateTo is not null)
            {
                var filterDate = builders.Empty;
                if (model.DateFrom is not null) filterDate &= builders.Gte(log => log.Date, model.DateFrom);
                if (model.DateTo is not null) filterDate &= builders.Lte(log => log.Date, model.DateTo);
                filter &= filterDate;
            }
            // Ascending date order makes the last row the latest entry in the range, which the
            // total below relies on.
            var list = await customerTransactionLog.Find(filter).SortBy(log => log.Date).ToListAsync();

            // The report timestamp is the current UTC time formatted with the Egyptian Arabic
            // culture.
            var date = DateTime.UtcNow.ToString("MMMM dd, yyyy H:mm:ss", new System.Globalization.CultureInfo("ar-EG"));
            // The statement total is the stored running Balance of the last entry in the range,
            // not a sum of the rows shown; an empty range gives 0.
            var total = list.Count > 0 ? list.Last().Balance : 0;

            // The words are built from the absolute value, so balances of -250 and 250 produce the
            // same text; the sign survives only in Total.
            var toWord = new ToWord(Math.Abs((decimal)total), new CurrencyInfo(CurrencyInfo.Currencies.Egypt));
            var header = new CustomerAccountStatementHeader
            {
                ClientName = client.Name
                ,
                CustomerName = customer.Name
                ,
                ReportDate = date
                ,
                Total = total
                , TotalByWords = toWord.ConvertToArabic()
            };

            return ReportPdfExporter.ExportCustomerAccountStatement(header, list, clientId, clientUserId, "PrintAccountStatement");
        }
        catch (Exception e)
        {
            await LogError(e, GetType().Name + "/PrintAccountStatement", clientId, clientUserId, model);
            return null;
        }
    }

    /// <summary>
    /// Writes or replaces the ledger entry for one returned sales bill; the Core builder has
    /// already removed any previous entry before this insert.
    /// </summary>
    public async Task<bool> LogReturnSalesBill(int id, int clientId, string clientUserId)
    {
        try
        {
            var model = await LogReturnSalesBillCore(id, clientId);

            await customerTransactionLog.InsertOneAsync(model);
            return true;
        }
        catch (Exception e)
        {
            await LogError(e, GetType().Name + "/LogReturnSalesBill", clientId, clientUserId, id);
            return false;
        }
    }

    public async Task<bool> LogCustomerBankCheck(int id, int clientId, string clientUserId)
    {
        try
        {
            var model = await LogCustomerBankCheckCore(id, clientId);

            await customerTransactionLog.InsertOneAsync(model);
            return true;
        }
        catch (Exception e)
        {
            await LogError(e, GetType().Name + "/LogCustomerBankCheck", clientId, clientUserId, id);
            return false;
        }
    }

    /// <summary>
    /// One money transaction can produce zero, one or two entries, so the builder returns a list
    /// and all of them are inserted together.
    /// </summary>
    public async Task<bool> LogCustomerMoneyTransaction(int id, int clientId, string clientUserId)
    {
        try
        {
            var transactionLogs = await LogCustomerMoneyTransactionCore(id, clientId);

            await customerTransactionLog.InsertManyAsync(transactionLogs);

            return true;
        }
        catch (Exception e)
        {
            await LogError(e, GetType().Name + "/LogCustomerMoneyTransaction", clientId, clientUserId, id);
            return false;
        }
    }


    /// <summary>
    /// Writes or replaces the ledger entry for one sales bill, in the same delete-build-insert
    /// order as the other Log methods.
    /// </summary>
    public async Task<bool> LogSalesBill(int id, int clientId, string clientUserId)
    {
        try
        {
            var model = await LogSalesBillCore(id, clientId);

            await customerTransactionLog.InsertOneAsync(model);
            return true;
        }
        catch (Exception e)
        {
            await LogError(e, GetType().Name + "/LogSalesBill", clientId, clientUserId, id);
            return false;
        }
    }

    /// <summary>
    /// Builds the entry for a returned sales bill. The customer is taken from the original sales
    /// bill, and the returned total is recorded as a debit that raises the balance.
    /// </summary>
    private async Task<CustomerTransactionLog> LogReturnSalesBillCore(int id, int clientId)
    {
        var type = CustomerTransactionLogTypeEnum.ReturnedSalesBill;

        // Deleting first lets re-logging an edited bill replace its entry, and PreviousBalance
        // then reads the customer's remaining entries instead of this bill's old balance.
        await DeleteCore(id, type, clientId);

        var model = await db.ReturnedSalesBills.Where(s => s.ReturnedSalesBillId == id && s.ClientId == clientId).Include(s => s.SalesBill).ThenInclude(s => s.Customer).Include(s => s.ReturnedSalesBillItem).ThenInclude(s => s.SalesBillItem).ThenInclude(s => s.Product).ThenInclude(s => s.ProductCategory).Include(s => s.ReturnedSalesBillItem).ThenInclude(s => s.SalesBillItem).ThenInclude(s => s.Product).ThenInclude(s => s.ProductUnit).ThenInclude(s => s.Unit).FirstOrDefaultAsync() ?? throw new Exception("Returned Sales Bill Not Found");
        var log = new CustomerTransactionLog
        {
            Id = model.ReturnedSalesBillId
            ,
            Type = type
            ,
            Code = model.Code
            ,
            ClientId = clientId
            ,
            Customer = Mapper.Map<CustomerMongo>(model.SalesBill.Customer)
            ,
            Credit = 0
            ,
            Debit = model.Total
            ,
            Date = model.ReleaseDate
            ,
            Notes = model.Notes
        };
        // Example: a last stored balance of -300 and a returned total of 120 give Debit 120 and
        // Balance -180.
        log.Balance = await PreviousBalance(model.SalesBill.CustomerId, clientId) + model.Total;
        foreach (var item in model.ReturnedSalesBillItem)
        {
            // The unit is looked up among the product's units by the ProductUnitId saved on the
            // original sales item; a missing match throws, so no entry is built for the bill.
            var pu = item.SalesBillItem.Product.ProductUnit.FirstOrDefault(s => s.ProductUnitId == item.SalesBillItem.ProductUnitId) ?? throw new Exception("Product Unit Not Found + ProductUnitId " + item.SalesBillItem.ProductUnitId);
            // Count, price and notes come from the returned item, while product details come from
            // the original sales item's product. Discount and VAT are zero here, and the category
            // fields stay null when the product has no category.
            log.Products.Add(new CustomerTransactionProductLog
            {
                ProductId = item.SalesBillItem.ProductId
                ,
                ProductUnitId = item.SalesBillItem.ProductUnitId
                ,
                ProductCategoryId = item.SalesBillItem.Product.ProductCategory?.ProductCategoryId
                ,
                ProductCategoryName = item.SalesBillItem.Product.ProductCategory?.Name
                ,
                BarCode = item.SalesBillItem.Product.BarCode
                ,
                Code = item.SalesBillItem.Product.Code
                ,
                Count = item.Count
                ,
                ExpirationDate = item.SalesBillItem.ExpirationDate
                ,
                ItemDiscount = 0
                ,
                ItemVat = 0
                ,
                ItemPrice = item.ItemPrice
                ,
                Name = item.SalesBillItem.Product.Name
                ,
                Notes = item.Notes
                ,
                UnitName = pu.Unit.Name
            });
        }

        return log;
    }

    /// <summary>
    /// Builds the entry for a customer bank check; the check value is a debit added to the previous
    /// balance.
    /// </summary>
    private async Task<CustomerTransactionLog> LogCustomerBankCheckCore(int id, int clientId)
    {
        var type = CustomerTransactionLogTypeEnum.CustomerBankCheck;

        await DeleteCore(id, type, clientId);

        var model = await db.CustomerBankChecks.Include(s => s.Customer).FirstOrDefaultAsync(s => s.CustomerBankCheckId == id && s.ClientId == clientId) ?? throw new("Customer Bank Check Not Found");

        // The notes join the check's notes, number and due date, each followed by a separator, so
        // the text always ends with " - ".
        var log = new CustomerTransactionLog
        {
            Id = model.CustomerBankCheckId
            ,
            Type = type
            ,
            Code = model.Code
            ,
            ClientId = clientId
            ,
            Customer = Mapper.Map<CustomerMongo>(model.Customer)
            ,
            Credit = 0
            ,
            Debit = model.Value
            ,
            Date = model.ReleaseDate
            ,
            Notes = model.Notes + " - " + model.BankCheckNo + " - " + model.DueDate.ToString("dd MMMM yyyy") + " - "
        };
        // Example: previous balance -500 and a check value of 200 give Debit 200 and Balance -300.
        log.Balance = await PreviousBalance(model.CustomerId, clientId) + model.Value;
        return log;
    }

    /// <summary>
    /// Splits one money transaction into a visa entry and a cash entry that share its Id and Code.
    /// A part that is zero or less gets no entry, so the list may be empty.
    /// </summary>
    private async Task<List<CustomerTransactionLog>> LogCustomerMoneyTransactionCore(int id, int clientId)
    {
        // Both types are cleared, because an earlier log of this transaction may have produced
        // either one or both.
        await DeleteCore(id, CustomerTransactionLogTypeEnum.VisaPayment, clientId);
        await DeleteCore(id, CustomerTransactionLogTypeEnum.CashPayment, clientId);

        var model = await db.CustomerMoneyTransactions.Include(s => s.Customer).FirstOrDefaultAsync(s => s.CustomerMoneyTransactionId == id && s.ClientId == clientId) ?? throw new("Customer Money Transaction Not Found");

        // The previous balance is read once and both entries are chained from it, since neither
        // new entry is stored yet.
        var previousBalance = await PreviousBalance(model.CustomerId, clientId);
        var list = new List<CustomerTransactionLog>();
        if (model.PayVisa > 0)
        {
            var visaLog = new CustomerTransactionLog
            {
                Id = model.CustomerMoneyTransactionId
                ,
                Type = CustomerTransactionLogTypeEnum.VisaPayment
                ,
                Code = model.Code
                ,
                ClientId = clientId
                ,
                Customer = Mapper.Map<CustomerMongo>(model.Customer)
                ,
                Credit = 0
                ,
                Debit = model.PayVisa
                ,
                Date = model.TransactionDate
                ,
                Notes = model.Notes
                ,
                Balance = previousBalance + model.PayVisa
            };
            list.Add(visaLog);
        }

        if (model.PayCash > 0)
        {
            // The cash balance comes after the visa part. For example, previous -200, PayVisa 50
            // and PayCash 30 give visa -150 and cash -120; with PayVisa 0 it is simply previous
            // plus cash.
            var cashLog = new CustomerTransactionLog
            {
                Id = model.CustomerMoneyTransactionId
                ,
                Type = CustomerTransactionLogTypeEnum.CashPayment
                ,
                Code = model.Code
                ,
                ClientId = clientId
                ,
                Customer = Mapper.Map<CustomerMongo>(model.Customer)
                ,
                Credit = 0
                ,
                Debit = model.PayCash
                ,
                Date = model.TransactionDate
                ,
                Notes = model.Notes
                ,
                Balance = previousBalance + model.PayVisa + model.PayCash
            };
            list.Add(cashLog);
        }

        return list;
    }

    /// <summary>
    /// Builds the entry for a sales bill. The total net of discount is a credit, which lowers the
    /// balance.
    /// </summary>
    private async Task<CustomerTransactionLog> LogSalesBillCore(int id, int clientId)
    {
        var type = CustomerTransactionLogTypeEnum.SalesBill;

        await DeleteCore(id, type, clientId);

        var model = await db.SalesBills.Include(s => s.SalesBillItem).ThenInclude(s => s.Product).ThenInclude(s => s.ProductCategory).Include(s => s.Customer).Include(s => s.SalesBillItem).ThenInclude(s => s.Product).ThenInclude(s => s.ProductUnit).ThenInclude(s => s.Unit).FirstOrDefaultAsync(s => s.ClientId == clientId && s.SalesBillId == id) ?? throw new("Sales Bill Not Found");
        // Example: previous balance 100, Total 500 and Discount 50 give Credit 450 and Balance 100
        // - 500 + 50 = -350.
        var log = new CustomerTransactionLog
        {
            Id = model.SalesBillId
            ,
            Type = type
            ,
            Code = model.Code
            ,
            ClientId = clientId
            ,
            Customer = Mapper.Map<CustomerMongo>(model.Customer)
            ,
            Credit = model.Total - model.Discount
            ,
            Debit = 0
            ,
            Date = model.ReleaseDate
            ,
            Notes = model.Notes
            ,
            Balance = await PreviousBalance(model.CustomerId, clientId) - model.Total + model.Discount
        };

        foreach (var item in model.SalesBillItem)
        {
            // A sales item whose ProductUnitId is not among its product's units throws with the
            // bill id, so the whole entry fails.
            var pu = item.Product.ProductUnit.FirstOrDefault(s => s.ProductUnitId == item.ProductUnitId) ?? throw new("Product Unit Not Found + LogSalesBillCore :" + id);
            log.Products.Add(new CustomerTransactionProductLog
            {
                ProductId = item.ProductId
                ,
                ProductUnitId = item.ProductUnitId
                ,
                ProductCategoryId = item.Product.ProductCategory?.ProductCategoryId
                ,
                ProductCategoryName = item.Product.ProductCategory?.Name
                ,
                BarCode = item.Product.BarCode
                ,
                Code = item.Product.Code
                ,
                Count = item.Count
                ,
                ExpirationDate = item.ExpirationDate
                ,
                ItemDiscount = item.ItemDiscount
                ,
                ItemVat = item.ItemVat
                ,
                ItemPrice = item.ItemPrice
                ,
                Name = item.Product.Name
                ,
                Notes = item.Notes
                ,
                UnitName = pu.Unit.Name
            });
        }

        return log;
    }

    /// <summary>
    /// Matches on source id, type and client together, so entries of other source types that share
    /// the same numeric id are left alone. Every match is removed, and the result is true whatever
    /// the count.
    /// </summary>
    private async Task<bool> DeleteCore(int id, string type, int clientId)
    {
        var builders = Builders<CustomerTransactionLog>.Filter;
        var filter = builders.And
        (
             builders.Eq(log => log.Type, type)
             , builders.Eq(log => log.Id, id)
             , builders.Eq(log => log.ClientId, clientId)
        );

        await customerTransactionLog.DeleteManyAsync(filter);
        return true;
    }

    /// <summary>
    /// Same as the single-type delete, but the type must be one of the listed values.
    /// </summary>
    private async Task<bool> DeleteCore(int id, List<string> types, int clientId)
    {
        var builders = Builders<CustomerTransactionLog>.Filter;
        var filter = builders.And
        (
             builders.In(log => log.Type, types)
             , builders.Eq(log => log.Id, id)
             , builders.Eq(log => log.ClientId, clientId)
        );

        await customerTransactionLog.DeleteManyAsync(filter);
        return true;
    }

    /// <summary>
    /// Returns the Balance of the customer's entry with the highest CustomerTransactionLogId,
    /// chosen by that id rather than by Date, or 0 when the customer has no entries.
    /// </summary>
    private async Task<float> PreviousBalance(int customerId, int clientId)
    {
        var builders = Builders<CustomerTransactionLog>.Filter;
        var filter = builders.And
        (
             builders.Eq(log => log.Customer.CustomerId, customerId)
             , builders.Eq(log => log.ClientId, clientId)
        );
        var output = await customerTransactionLog.Find(filter).SortByDescending(s => s.CustomerTransactionLogId).FirstOrDefaultAsync();
        if (output is null) return 0;
        return output.Balance;
    }

    /// <summary>
    /// Rebuilds a customer's ledger in memory. It deletes all stored entries, indexes every source
    /// row of the four kinds, builds an entry for each one and recomputes the running balances.
    /// </summary>
    private async Task<List<CustomerTransactionLog>> RebuildCore(int customerId, int clientId)
    {
        var buildersLog = Builders<CustomerTransactionLog>.Filter;
        var filterLog = buildersLog.And
        (
            buildersLog.Eq(log => log.Customer.CustomerId, customerId)
            , buildersLog.Eq(log => log.ClientId, clientId)
        );
        // After this delete the customer has no entries, so each PreviousBalance call inside the
        // Core builders returns 0, and the Balance they set is later overwritten by UpdateBalance.
        await customerTransactionLog.DeleteManyAsync(filterLog);

        var salesBills = await db.SalesBills
            .Where(s => s.CustomerId == customerId && s.ClientId == clientId)
            .Select(s => new CustomerTransactionLogIndexModel
            {
                Id = s.SalesBillId,
                Type = CustomerTransactionLogTypeEnum.SalesBill
            })
            .ToListAsync();

        // Returned bills belong to the customer through their original sales bill, because that is
        // where the customer is stored.
        var returnedSalesBills = await db.ReturnedSalesBills.Include(s => s.SalesBill).Where(s => s.SalesBill.CustomerId == customerId && s.ClientId == clientId)
            .Select(s => new CustomerTransactionLogIndexModel
            {
                Id = s.ReturnedSalesBillId,
                Type = CustomerTransactionLogTypeEnum.ReturnedSalesBill,
                Date = s.ReleaseDate
            })
            .ToListAsync();


        var customerBankChecks = await db.CustomerBankChecks
            .Where(s => s.CustomerId == customerId && s.ClientId == clientId)
            .Select(s => new CustomerTransactionLogIndexModel
            {
                Id = s.CustomerBankCheckId,
                Type = CustomerTransactionLogTypeEnum.CustomerBankCheck,
                Date = s.ReleaseDate
            })
            .ToListAsync();

        // Money transactions are indexed as CashPayment only to route them below; the builder
        // still emits a visa entry, a cash entry, or both.
        var customerMoneyTransaction = await db.CustomerMoneyTransactions
            .Where(s => s.CustomerId == customerId && s.ClientId == clientId)
            .Select(s => new CustomerTransactionLogIndexModel
            {
                Id = s.CustomerMoneyTransactionId,
                Type = CustomerTransactionLogTypeEnum.CashPayment,
                Date = s.TransactionDate
            })
            .ToListAsync();

        // This order decides only the sequence in which entries are built; the final order comes
        // from the date sort in UpdateBalance.
        var concatenatedList = salesBills
            .Concat(returnedSalesBills)
            .Concat(customerBankChecks)
            .Concat(customerMoneyTransaction)
            .OrderBy(item => item.Date)
            .ToList();

        var result = new List<CustomerTransactionLog>();
        // Any builder that throws, for example on a missing product unit, aborts the whole rebuild
        // after the old entries were already deleted.
        foreach (var item in concatenatedList)
        {
            var itemType = item.Type;
            if (itemType == CustomerTransactionLogTypeEnum.SalesBill)
                result.Add(await LogSalesBillCore(item.Id, clientId));
            else if (itemType == CustomerTransactionLogTypeEnum.ReturnedSalesBill)
                result.Add(await LogReturnSalesBillCore(item.Id, clientId));
            else if (itemType == CustomerTransactionLogTypeEnum.CustomerBankCheck)
                result.Add(await LogCustomerBankCheckCore(item.Id, clientId));
            else if (itemType == CustomerTransactionLogTypeEnum.CashPayment)
                result.AddRange(await LogCustomerMoneyTransactionCore(item.Id, clientId));
        }
        // The Core builders never insert, so the entries exist only in this list until the caller
        // inserts them.
        return UpdateBalance(result);
    }

    /// <summary>
    /// Replaces each entry's Balance with a running total from zero in ascending date order. For
    /// example, Debit 100 followed by Credit 40 gives balances 100 and 60.
    /// </summary>
    private static List<CustomerTransactionLog> UpdateBalance(List<CustomerTransactionLog> list)
    {
        float total = 0;
        // OrderBy is a stable sort, so entries with the same Date keep their build order; a visa
        // entry stays before its cash entry.
        list = list.OrderBy(s => s.Date).ToList();
        foreach (var item in list)
        {
            total = total + item.Debit - item.Credit;
            item.Balance = total;
        }

        return list;
    }
}
