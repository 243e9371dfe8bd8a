/*
 * Tests the customer side, whose statistics and transaction log live in Mongo beside the
 * relational rows. Helpers add customers and bills straight to the context, and Services wires the
 * payment and cheque services to the real cash ledger, the customer statistics helper and the
 * transaction log, with a visa locker the user holds. The tests cover customer search across
 * Arabic letter forms, running balances in the account statement, and payments against one bill or
 * the oldest unpaid ones. They also cover refusals, the balance formula, what stays saved when
 * statistics fail, and the cheque lifecycle.
 */
using ClientModel.CustomerSection;
using Microsoft.EntityFrameworkCore;
using ClientService.CustomerSection;
using ClientService.ClientSection;
using ClientService.ClientUserSection;
using ClientService.CustomerSection.Helper;
using ClientService.SupplierSection;
using ClientService.SupplierSection.Helper;
using Core.Enum.Table;
using Model.ClientSection;
using Model.ClientUserSection;
using Model.SupplierSection;
using Model.CustomerSection;
using Model.ProductSection;
using Model.StockTransactionSection.Sales;
using Mongo.Precalculated.Customer;

namespace ClientService.Tests
{
    public class CustomerTests
    {
        static Customer AddCustomer(TestHost host, string name, float previousDebt = 0, int clientId = 1)
        {
            // The code is the count of all customer rows plus one, across every client, which
            // keeps it unique in these tests without asking the service.
            var customer = new Customer { ClientId = clientId, Code = host.Db.Customers.Count() + 1, Name = name, Mobile = "0100", PreviousDebt = previousDebt };
            host.Db.Customers.Add(customer);
            host.Db.SaveChanges();
            return customer;
        }

        static SalesBill AddBill(TestHost host, int customerId, float total, float discount, DateTime date)
        {
            // The first call adds the seller, price type 9 and product 1 with its single unit
            // Piece, which every bill refers to.
            if (!host.Db.Products.Any())
            {
                host.Db.Sellers.Add(new Model.SellerSection.Seller { SellerId = 1, ClientId = 1, Code = 1, Name = "Seller" });
                host.Db.ProductPriceTypes.Add(new ProductPriceType { ProductPriceTypeId = 9, ClientId = 1, Code = 9, Name = "Retail" });
                host.Db.Products.Add(new Product { ProductId = 1, ClientId = 1, Code = 1, Name = "Chair", ProductUnit = { new ProductUnit { ProductUnitId = 1, ClientId = 1, Unit = new Unit { ClientId = 1, Name = "Piece" } } } });
                host.Db.SaveChanges();
            }
            // Each bill has one item of count 1 priced at the bill total, so the item sum matches
            // Total. Discount is kept separately and lowers what the customer owes.
            var bill = new SalesBill
            {
                ClientId = 1, Code = host.Db.SalesBills.Count() + 1, CustomerId = customerId, SellerId = 1, ProductPriceTypeId = 9, ClientStockId = 1, ClientBranchId = 1, ReleaseDate = date, CreatedDate = date, Total = total, Discount = discount,
                SalesBillItem = { new SalesBillItem { ClientId = 1, ProductId = 1, ProductUnitId = 1, Count = 1, ItemPrice = total } }
            };
            host.Db.SalesBills.Add(bill);
            host.Db.SaveChanges();
            return bill;
        }

        // The payment and cheque services over the real cash ledger; locker 2 is the user's visa locker.
        static (CustomerMoneyTransactionService pay, CustomerBankCheckService checks, CustomerStatisticsHelper stats) Services(TestHost host)
        {
            // Payment sends visa money to locker 2, so it is added and linked to the user here;
            // without the link the locker guards would refuse visa payments.
            host.Db.ClientLockers.Add(new ClientLocker { ClientLockerId = 2, ClientId = 1, ClientBranchId = 1, Code = 2, Name = "Visa" });
            host.Db.ClientUserClientLockers.Add(new ClientUserClientLocker { ClientUserId = TestHost.UserId, ClientLockerId = 2 });
            host.Db.SaveChanges();
            var ledger = host.Service<ClientMoneyTransactionService>();
            var stats = host.Service<CustomerStatisticsHelper>();
            var log = host.Service<CustomerTransactionLogHelper>();
            var supplierStats = host.Service<SuppliersStatisticsHelper>();
            // The supplier money service is constructed directly with the Mongo settings and
            // client; the cheque service needs it to move a cheque to a supplier.
            var supplierMoney = new SupplierMoneyTransactionService(host.Db, host.Mapper, ledger, supplierStats, host.MongoSettings, host.Mongo);
            var insertHelper = host.Service<CustomerMoneyTransactionInsertHelper>(ledger, host.Service<ClientUserService>());
            return (host.Service<CustomerMoneyTransactionService>(insertHelper, log, stats, ledger), host.Service<CustomerBankCheckService>(ledger, supplierMoney, stats, supplierStats, log), stats);
        }

        /// <summary>
        /// Cash goes to locker 1 and visa to locker 2; leaving salesBillId null lets the payment be
        /// spread over unpaid bills.
        /// </summary>
        static CustomerMoneyTransactionViewModel Payment(int customerId, float cash, float visa, int? salesBillId = null) =>
            new() { CustomerId = customerId, SalesBillId = salesBillId, PayCash = cash, PayVisa = visa, ClientBranchId = 1, CashLockerId = 1, VisaLockerId = 2, TransactionDate = DateTime.UtcNow };

        /// <summary>
        /// A cheque is entered into locker 1 of branch 1.
        /// </summary>
        static CustomerBankCheckViewModel Cheque(int customerId, float value) =>
            new() { CustomerId = customerId, BankCheckNo = "B-1", Value = value, ReleaseDate = new DateTime(2026, 2, 1), DueDate = new DateTime(2026, 4, 1), ClientBranchId = 1, ClientLockerId = 1 };

        // A statistics store that is down: every call throws.
        class ThrowingStatistics : ICustomerStatisticsHelper
        {
            public Task<Core.Model.SearchResponseViewModel> Search(CustomerSearchModel model, int clientId, string clientUserId) => throw new Exception("statistics down");
            public Task<bool?> Update(int clientId, string clientUserId) => throw new Exception("statistics down");
            public Task<object> Update(int customerId, int clientId, string clientUserId) => throw new Exception("statistics down");
            public Task<object> GetById(int customerId, int clientId, string clientUserId) => throw new Exception("statistics down");
            public Task<CustomerStatistics> GetById(int customerId, int clientId) => throw new Exception("statistics down");
            public Task<string> CustomerBalance(string customerIds, int clientId, string clientUserId) => throw new Exception("statistics down");
        }

        [Fact]
        public async Task Customer_InsertSearchEditDelete_SearchesIgnoreArabicLetterForms()
        {
            using var host = new TestHost();
            var statistics = host.Service<CustomerStatisticsHelper>();
            var service = host.Service<CustomerService>(statistics);
            // The price type makes SearchByTrem results carry "Retail", checked below.
            host.Db.ProductPriceTypes.Add(new ProductPriceType { ClientId = 1, Code = 1, Name = "Retail" });
            host.Db.SaveChanges();

            var ahmed = await service.Insert(new CustomerViewModel { Name = "أحمد علي", Mobile = "0111" }, 1, "u1");
            await service.Insert(new CustomerViewModel { Name = "Mona", Mobile = "0122" }, 1, "u1");
            await service.Insert(new CustomerViewModel { Name = "احمد", Mobile = "0133" }, 2, "u2");
            Assert.Equal(1, ahmed.Code);
            // Each insert also creates a statistics document in Mongo, two for client 1; client
            // 2's customer is kept apart.
            Assert.Equal(2, host.MongoDocuments<CustomerStatistics>("CustomerStatistics").Count(s => s.ClientId == 1));

            // The stored name starts with hamza-on-alef, yet a search with bare alef finds it, and
            // only it.
            var found = await service.Search(new CustomerSearchModel { CustomerName = "احمد" }, 1, "u1");
            Assert.Equal(1, found.Total);
            // pages run from the highest code down
            Assert.Contains("Mona", System.Text.Json.JsonSerializer.Serialize((await service.Search(new CustomerSearchModel { Take = 1 }, 1, "u1")).Data));
            // The statistics search pages the same way: one record per page gives Mona, the
            // highest code.
            Assert.Equal("Mona", Assert.Single((List<CustomerStatistics>)(await statistics.Search(new CustomerSearchModel { RecordPerPage = 1 }, 1, "u1")).Data).Customer.Name);
            // A term with hamza under alef also matches Ahmed and not Mona.
            var byTerm = System.Text.Json.JsonSerializer.Serialize(await service.SearchByTrem("إحمد", "", 1, "u1"));
            Assert.Contains("Retail", byTerm);
            Assert.DoesNotContain("Mona", byTerm);

            ahmed.Name = "Ahmed Ali";
            Assert.Equal("Ahmed Ali", (await service.Edit(ahmed, 1, "u1")).Name);
            // Editing the customer also updates the name held in its statistics document.
            Assert.Equal("Ahmed Ali", (await statistics.GetById(ahmed.CustomerId!.Value, 1)).Customer.Name);
            // Delete returns true once; the customer then can't be read, and a second delete
            // returns false.
            Assert.True(await service.Delete(ahmed.CustomerId.Value, 1, "u1"));
            Assert.Null(await service.GetById(ahmed.CustomerId.Value, 1, "u1"));
            Assert.False(await service.Delete(ahmed.CustomerId.Value, 1, "u1"));

            // a customer asked for by id is listed though a hundred others match the term
            host.Db.Customers.AddRange(Enumerable.Range(1, 100).Select(i => new Customer { ClientId = 1, Code = 10 + i, Name = "Sami " + i, Mobile = "0" }));
            host.Db.SaveChanges();
            var mona = host.Db.Customers.Single(s => s.Name == "Mona");
            // Mona's name doesn't contain the term, so she appears only because her id is passed
            // as the second argument.
            Assert.Contains("Mona", System.Text.Json.JsonSerializer.Serialize(await service.SearchByTrem("Sami", mona.CustomerId.ToString(), 1, "u1")));
        }

        [Fact]
        public async Task AccountStatement_LogsRebuildDeleteAndPrint()
        {
            using var host = new TestHost();
            var log = host.Service<CustomerTransactionLogHelper>();
            var customer = AddCustomer(host, "Omar");
            var bill = AddBill(host, customer.CustomerId, 100, 10, new DateTime(2026, 1, 1));
            // The cheque is saved with a linked ledger row of 15 In.
            var check = new CustomerBankCheck { ClientId = 1, Code = 1, CustomerId = customer.CustomerId, BankCheckNo = "C1", Value = 15, ReleaseDate = new DateTime(2026, 1, 2), DueDate = new DateTime(2026, 3, 1), ClientBranchId = 1, ClientLockerId = 1,
                ClientMoneyTransaction = new() { ClientId = 1, ClientBranchId = 1, ClientLockerId = 1, In = 15 } };
            host.Db.CustomerBankChecks.Add(check);
            host.Db.SaveChanges();

            // Logging writes one Mongo entry per document with a running balance in date order.
            // The bill takes 100 − 10 = 90 off zero, giving −90, and the cheque adds 15, giving
            // −75.
            Assert.True(await log.LogSalesBill(bill.SalesBillId, 1, "u1"));
            Assert.True(await log.LogCustomerBankCheck(check.CustomerBankCheckId, 1, "u1"));
            List<float> Balances() => host.MongoDocuments<CustomerTransactionLog>("CustomerTransactionLog").OrderBy(s => s.Date).Select(s => s.Balance).ToList();
            Assert.Equal([-90f, -75f], Balances());
            // Bill entries carry their products, with the unit name read through the product unit.
            Assert.Equal("Piece", host.MongoDocuments<CustomerTransactionLog>("CustomerTransactionLog")[0].Products.Single().UnitName);

            // Rebuild leaves the same running balances.
            Assert.True(await log.Rebuild(customer.CustomerId, 1, "u1"));
            Assert.Equal([-90f, -75f], Balances());
            // The statement printout is a file whose path is returned.
            Assert.True(File.Exists(await log.PrintAccountStatement(new CustomerAccountStatementViewModel { CustomerId = customer.CustomerId }, 1, "u1")));
            // Deleting the cheque's entry by id and type drops it and leaves the bill at −90.
            Assert.True(await log.Delete(check.CustomerBankCheckId, CustomerTransactionLogTypeEnum.CustomerBankCheck, 1, "u1"));
            Assert.Equal([-90f], Balances());

            // The category is set after the bill was logged, so only the returned bill's entry can
            // show it.
            host.Db.Products.Single().ProductCategory = new ProductCategory { ClientId = 1, Name = "Chairs" };
            var returned = new ReturnedSalesBill { ClientId = 1, Code = 1, SalesBillId = bill.SalesBillId, ReleaseDate = new DateTime(2026, 1, 3), Total = 20,
                ReturnedSalesBillItem = { new ReturnedSalesBillItem { ClientId = 1, SalesBillItemId = bill.SalesBillItem.Single().SalesBillItemId, Count = 1, ItemPrice = 20 } } };
            host.Db.ReturnedSalesBills.Add(returned);
            host.Db.SaveChanges();
            // Clearing the tracker makes the log helper load the returned bill, its item and the
            // product category from the store rather than reuse instances tracked here.
            host.Db.ChangeTracker.Clear();
            Assert.True(await log.LogReturnSalesBill(returned.ReturnedSalesBillId, 1, "u1"));
            Assert.Equal("Chairs", host.MongoDocuments<CustomerTransactionLog>("CustomerTransactionLog").Single(s => s.Type == CustomerTransactionLogTypeEnum.ReturnedSalesBill).Products.Single().ProductCategoryName);
        }

        [Fact]
        public async Task Payment_PaysOneBillOrTheOldestUnpaidBills_ThroughCashAndVisaLockers()
        {
            using var host = new TestHost();
            var (pay, _, stats) = Services(host);
            var customer = AddCustomer(host, "Omar");
            // Open amounts: old is 100 − 10 = 90, newer is 50 and single is 40.
            var old = AddBill(host, customer.CustomerId, 100, 10, new DateTime(2026, 1, 1));
            var newer = AddBill(host, customer.CustomerId, 50, 0, new DateTime(2026, 1, 5));
            var single = AddBill(host, customer.CustomerId, 40, 0, new DateTime(2026, 1, 9));

            // 120 with no bill goes to the oldest bills first. 90 settles old, and the other 30
            // goes to newer, which stays unpaid with 20 open.
            Assert.True(await pay.Insert(Payment(customer.CustomerId, 100, 20), 1, "u1"));
            // 30 cash plus 10 visa equals single's 40 remainder, so it is paid in full.
            Assert.True(await pay.Insert(Payment(customer.CustomerId, 30, 10, single.SalesBillId), 1, "u1"));
            host.Db.ChangeTracker.Clear();
            var paid = host.Db.SalesBills.OrderBy(s => s.SalesBillId).Select(s => new { s.IsPaid, Paid = s.SalesBillPayment.Sum(p => p.Paid) }).ToList();
            Assert.Equal([(true, 90f), (false, 30f), (true, 40f)], paid.Select(s => (s.IsPaid, s.Paid)));
            // Each payment writes its visa leg before its cash leg as customer collections: 20
            // then 100, and 10 then 30.
            Assert.Equal([20f, 100f, 10f, 30f], host.Db.ClientMoneyTransactions.Where(s => s.TransactionTypeId == ClientMoneyTransactionTypeEnum.CollectCustomer).OrderBy(s => s.ClientMoneyTransactionId).Select(s => s.In));
            // Statistics hold all money paid: 120 + 40 = 160 across cash and visa.
            Assert.Equal(160f, (await stats.GetById(customer.CustomerId, 1)).TotalPayCash + (await stats.GetById(customer.CustomerId, 1)).TotalPayVisa);
            // Four log entries, two for each payment here, as deleting one payment below leaves
            // two.
            Assert.Equal(4, host.MongoDocuments<CustomerTransactionLog>("CustomerTransactionLog").Count);
            Assert.Equal(2, (await pay.Search(new CustomerMoneyTransactionSearchModel { CustomerId = customer.CustomerId }, 1, "u1")).Total);
            // Payments list newest first, so the second page of one holds the first payment with
            // 100 cash; Total still counts both.
            var secondPage = await pay.Search(new CustomerMoneyTransactionSearchModel { CustomerId = customer.CustomerId, Skip = 1, Take = 1 }, 1, "u1");
            Assert.Equal((2, 100f), (secondPage.Total, (float)Newtonsoft.Json.Linq.JToken.FromObject(secondPage.Data).Single()["PayCash"]));

            var first = host.Db.CustomerMoneyTransactions.OrderBy(s => s.Code).First();
            // Deleting the first payment takes back its allocations and its two ledger legs, so
            // old is unpaid again.
            Assert.True(await pay.Delete(first.CustomerMoneyTransactionId, 1, "u1"));
            host.Db.ChangeTracker.Clear();
            Assert.False(host.Db.SalesBills.Single(s => s.SalesBillId == old.SalesBillId).IsPaid);
            Assert.Equal(2, host.Db.ClientMoneyTransactions.Count());
            Assert.Equal(2, host.MongoDocuments<CustomerTransactionLog>("CustomerTransactionLog").Count);
        }

        [Fact]
        public async Task Payment_OfTheBillsExactRemainders_PaysThemInFull_ThoughFloatSumsRound()
        {
            using var host = new TestHost();
            var (pay, _, _) = Services(host);
            var customer = AddCustomer(host, "Omar");
            // Remainders of 10.1, 20.2 and 15.4 are paid as 10.1 + 5.3 and 30.3. The float sums
            // need not equal the stored totals bit for bit, yet every bill must end marked paid.
            AddBill(host, customer.CustomerId, 10.1f, 0, new DateTime(2026, 1, 1));
            AddBill(host, customer.CustomerId, 20.2f, 0, new DateTime(2026, 1, 5));
            var single = AddBill(host, customer.CustomerId, 15.4f, 0, new DateTime(2026, 1, 9));

            Assert.True(await pay.Insert(Payment(customer.CustomerId, 10.1f, 5.3f, single.SalesBillId), 1, "u1"));
            Assert.True(await pay.Insert(Payment(customer.CustomerId, 30.3f, 0), 1, "u1"));
            host.Db.ChangeTracker.Clear();
            Assert.All(host.Db.SalesBills, s => Assert.True(s.IsPaid));
        }

        [Fact]
        public async Task CustomerPaymentAndCheque_WhenTheStatisticsFailAfterSaving_KeepTheDataAndReturnFailure()
        {
            using var host = new TestHost();
            Services(host);
            var ledger = host.Service<ClientMoneyTransactionService>();
            var log = host.Service<CustomerTransactionLogHelper>();
            var pay = host.Service<CustomerMoneyTransactionService>(host.Service<CustomerMoneyTransactionInsertHelper>(ledger, host.Service<ClientUserService>()), log, new ThrowingStatistics(), ledger);
            // Passing null for the supplier money service works because the insert and delete
            // calls here don't reach it.
            var checks = host.Service<CustomerBankCheckService>(ledger, null!, new ThrowingStatistics(), host.Service<SuppliersStatisticsHelper>(), log);
            var customer = AddCustomer(host, "Omar");

            // The payment is saved before the statistics step throws, so Insert returns false
            // while the row stays. Delete likewise returns false after the row is already gone.
            Assert.False(await pay.Insert(Payment(customer.CustomerId, 30, 0), 1, "u1"));
            var payment = Assert.Single(host.Db.CustomerMoneyTransactions.AsNoTracking());
            Assert.False(await pay.Delete(payment.CustomerMoneyTransactionId, 1, "u1"));
            Assert.Empty(host.Db.CustomerMoneyTransactions.AsNoTracking());

            // The cheque behaves the same: null from Insert with the cheque kept, false from
            // Delete with it removed.
            Assert.Null(await checks.Insert(Cheque(customer.CustomerId, 15), 1, "u1"));
            var cheque = Assert.Single(host.Db.CustomerBankChecks.AsNoTracking());
            Assert.False(await checks.Delete(cheque.CustomerBankCheckId, 1, "u1"));
            Assert.Empty(host.Db.CustomerBankChecks.AsNoTracking());

            // Customer insert returns null when its statistics fail, yet Mona is saved after Omar.
            Assert.Null(await host.Service<CustomerService>(new ThrowingStatistics()).Insert(new CustomerViewModel { Name = "Mona" }, 1, "u1"));
            Assert.Equal(["Omar", "Mona"], host.Db.Customers.AsNoTracking().OrderBy(s => s.CustomerId).Select(s => s.Name));
        }

        [Fact]
        public async Task Payment_Refused_WithoutLocker_WithNothingPaid_OrNotTheBillsRemainder()
        {
            using var host = new TestHost();
            var (pay, _, _) = Services(host);
            var customer = AddCustomer(host, "Omar");
            var bill = AddBill(host, customer.CustomerId, 100, 10, new DateTime(2026, 1, 1));

            var noLocker = Payment(customer.CustomerId, 10, 0);
            // Clearing both lockers leaves nowhere to put the money, so the payment is refused.
            noLocker.CashLockerId = noLocker.VisaLockerId = null;
            Assert.False(await pay.Insert(noLocker, 1, "u1"));
            Assert.False(await pay.Insert(Payment(customer.CustomerId, 0, 0), 1, "u1"));
            // A payment tied to a bill must match its open remainder: 50 against 90 owed is
            // refused.
            Assert.False(await pay.Insert(Payment(customer.CustomerId, 50, 0, bill.SalesBillId), 1, "u1"));
            // None of the three refused payments leaves a payment or ledger row.
            Assert.Empty(host.Db.CustomerMoneyTransactions);
            Assert.Empty(host.Db.ClientMoneyTransactions);
        }

        [Fact]
        public async Task Balance_AfterABillAPaymentAndACheque_FollowsTheFormula_AndPrints()
        {
            using var host = new TestHost();
            var (pay, checks, stats) = Services(host);
            // Previous debt counts against the customer, so the balance starts at −7.
            var customer = AddCustomer(host, "Omar", previousDebt: 7);
            AddBill(host, customer.CustomerId, 100, 10, new DateTime(2026, 1, 1));
            await pay.Insert(Payment(customer.CustomerId, 30, 20), 1, "u1");
            await checks.Insert(Cheque(customer.CustomerId, 15), 1, "u1");

            var balance = await stats.GetById(customer.CustomerId, 1);
            // Balance = −previous debt − (bill total − discount) + cash + visa + cheque = −7 − 90
            // + 30 + 20 + 15 = −32.
            Assert.Equal(-7f - 90 + 30 + 20 + 15, balance.Balance);
            // Update for the whole client returns true, and recomputing gives the same −32.
            Assert.Equal(-32f, (await stats.Update(1, "u1") == true ? await stats.GetById(customer.CustomerId, 1) : null)!.Balance);
            // The statistics search matches a lower-case fragment of the name, so "oma" finds
            // Omar.
            Assert.Equal(1, (await stats.Search(new CustomerSearchModel { CustomerName = "oma" }, 1, "u1")).Total);
            // CustomerBalance takes customer ids as a string and returns the path of a written
            // report.
            Assert.True(File.Exists(await stats.CustomerBalance(customer.CustomerId.ToString(), 1, "u1")));
        }

        [Fact]
        public async Task Cheque_EditTransferCollectAndTheirCancels_BankCollectionReport()
        {
            using var host = new TestHost();
            var (_, checks, stats) = Services(host);
            var customer = AddCustomer(host, "Omar");
            var supplier = new Supplier { ClientId = 1, Code = 1, Name = "Hassan" };
            // A supplier of client 2, used to show that a cheque can't be handed to another
            // client's supplier.
            var otherClients = new Supplier { ClientId = 2, Code = 1, Name = "Other" };
            host.Db.Suppliers.AddRange(supplier, otherClients);
            host.Db.SaveChanges();

            var cheque = await checks.Insert(Cheque(customer.CustomerId, 15), 1, "u1");
            // Branch 2 is linked to the user so the edit may move the cheque there, into the
            // user's visa locker 2.
            host.Db.ClientBranches.Add(new ClientBranch { ClientBranchId = 2, ClientId = 1, Code = 2, Name = "Second" });
            host.Db.ClientUserClientBranches.Add(new ClientUserClientBranch { ClientUserId = TestHost.UserId, ClientBranchId = 2 });
            host.Db.SaveChanges();
            (cheque.Value, cheque.ClientBranchId, cheque.ClientLockerId) = (25, 2, 2);
            Assert.Equal(25f, (await checks.Edit(cheque, 1, "u1")).Value);
            // The edit changes the cheque's single ledger row in place, with its new value, branch
            // and locker, rather than adding another.
            var moved = host.Db.ClientMoneyTransactions.AsNoTracking().Single();
            Assert.Equal((25f, 2, 2), (moved.In, moved.ClientBranchId, moved.ClientLockerId));
            // BankCheckNo matches by fragment; the bank collection report is written to a file
            // whose path is returned.
            Assert.Equal(1, (await checks.Search(new CustomerBankCheckSearchModel { BankCheckNo = "B-" }, 1, "u1")).Total);
            Assert.True(File.Exists(await checks.BankCollection(1, "u1")));

            var transfer = new TransferMoneyToSupplierViewModel { CustomerBankCheckId = cheque.CustomerBankCheckId!.Value, SupplierId = otherClients.SupplierId, ClientBranchId = 1, TransferDate = new DateTime(2026, 3, 1) };
            Assert.Null(await checks.TransferBankCheckToSupplier(transfer, 1, "u1"));
            transfer.SupplierId = supplier.SupplierId;
            // The transfer records 25 Out on the supplier's money account.
            Assert.True(await checks.TransferBankCheckToSupplier(transfer, 1, "u1"));
            Assert.Equal(25f, host.Db.SupplierMoneyTransactions.Single().Out);
            // While transferred, the cheque can't be edited; cancelling the transfer deletes the
            // supplier transaction.
            Assert.Null(await checks.Edit(cheque, 1, "u1"));
            Assert.True(await checks.CancelTransferBankCheckToSupplier(cheque.CustomerBankCheckId.Value, 1, "u1"));
            Assert.Empty(host.Db.SupplierMoneyTransactions);

            var collection = new CustomerBankCheckCollectionViewModel { CustomerBankCheckId = cheque.CustomerBankCheckId.Value, ClientBranchId = 1, ClientLockerId = 2, TransferDate = new DateTime(2026, 4, 1) };
            // Collection by another client is null; the owner's collection adds two ledger rows to
            // the cheque's one, making three.
            Assert.Null(await checks.CustomerBankCheckCollection(collection, 2, "u2"));
            Assert.True(await checks.CustomerBankCheckCollection(collection, 1, "u1"));
            Assert.Equal(3, host.Db.ClientMoneyTransactions.Count());
            Assert.Null(await checks.CancelCustomerBankCheckCollection(cheque.CustomerBankCheckId.Value, 2, "u2"));
            Assert.True(await checks.CancelCustomerBankCheckCollection(cheque.CustomerBankCheckId.Value, 1, "u1"));
            // A second cancel finds no collection to undo and gives null.
            Assert.Null(await checks.CancelCustomerBankCheckCollection(cheque.CustomerBankCheckId.Value, 1, "u1"));

            // After the cheque is deleted no ledger rows remain, and the customer's balance is
            // back to zero.
            Assert.True(await checks.Delete(cheque.CustomerBankCheckId.Value, 1, "u1"));
            Assert.Empty(host.Db.ClientMoneyTransactions);
            Assert.Equal(0f, (await stats.GetById(customer.CustomerId, 1)).Balance);
        }
    }
}
