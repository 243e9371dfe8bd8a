/*
 * Integration tests that drive the supplier services against a fresh TestHost and then check their
 * results in the SQLite context and in the Mongo SuppliersStatistics collection. Money
 * transactions and bank cheques are expected to add, move and remove rows in
 * ClientMoneyTransactions through ClientMoneyTransactionService, and to refresh each supplier's
 * precomputed balance through the statistics helper. Some services take their collaborators in a
 * different constructor order from TestHost.Service, so the tests build them directly. The last
 * test swaps in a statistics helper that always throws, to check what the services return after
 * the SQL data is already saved.
 */
using ClientModel.SupplierSection;
using ClientService.ClientSection;
using ClientService.SupplierSection;
using ClientService.SupplierSection.Helper;
using Core.Enum.Table;
using Model.ClientSection;
using Model.ClientUserSection;
using Microsoft.EntityFrameworkCore;
using Model.SupplierSection;
using Mongo.Precalculated;

namespace ClientService.Tests
{
    public class SupplierTests
    {
        /// <summary>
        /// Stores a Supplier-type configuration for client 1 whose JSON sets EnableCodeEdit;
        /// bool.ToString gives "True"/"False", so it is lowercased to form a valid JSON literal.
        /// </summary>
        static void SupplierConfig(TestHost host, bool enableCodeEdit)
        {
            host.Db.ClientConfigurations.Add(new ClientConfiguration { ClientId = 1, ClientConfigurationTypeId = (int)ClientConfigurationTypeEnum.Supplier, Json = "{\"EnableCodeEdit\":" + enableCodeEdit.ToString().ToLower() + "}" });
            host.Db.SaveChanges();
        }

        [Fact]
        public async Task Supplier_CodeEditFollowsTheClientsConfig_SearchesAndCompanies()
        {
            using var host = new TestHost();
            var service = host.Service<SupplierService>();
            // The host seeds no supplier configuration, so Insert is expected to return null until
            // SupplierConfig runs.
            Assert.Null(await service.Insert(new SupplierViewModel { Name = "No config" }, 1, "u1"));
            SupplierConfig(host, true);

            var company = await host.Service<SupplierCompanyService>().Insert(new SupplierCompanyViewModel { Name = "Nile Trading" }, 1, "u1");
            var first = await service.Insert(new SupplierViewModel { Name = "Hassan", Mobile = "0155", SupplierCompanyId = company.SupplierCompanyId }, 1, "u1");
            var second = await service.Insert(new SupplierViewModel { Name = "Karim", Code = 40 }, 1, "u1");
            // With EnableCodeEdit true, the supplier sent without a Code is expected to get 1, and
            // the one sent with Code 40 is expected to keep it.
            Assert.Equal([1, 40], new[] { first.Code, second.Code });
            second.Code = 41;
            Assert.Equal(41, (await service.Edit(second, 1, "u1")).Code);

            var search = await service.Search(new SupplierSearchModel { SupplierName = "Hass" }, 1, "u1");
            Assert.Equal(1, search.Total);
            // The search data is serialized only to check that the linked company's name appears
            // in it, whatever its shape.
            Assert.Contains("Nile Trading", System.Text.Json.JsonSerializer.Serialize(search.Data));
            // The result is expected to hold Karim, who matches the term, and also Hassan, whose
            // id is passed as the second argument.
            var byTerm = System.Text.Json.JsonSerializer.Serialize(await service.SearchByTrem("karim", first.SupplierId.ToString(), 1, "u1"));
            Assert.Contains("Karim", byTerm);
            Assert.Contains("Hassan", byTerm);
        }

        [Fact]
        public async Task SupplierBalance_InMinusOutMinusCheques_SearchAndReport()
        {
            using var host = new TestHost();
            var helper = host.Service<SuppliersStatisticsHelper>();
            // Only the first supplier gets a company and money, so Single below can pick it out
            // from the idle one.
            var supplier = new Supplier { ClientId = 1, Code = 1, Name = "Hassan", SupplierCompany = new SupplierCompany { ClientId = 1, Name = "Nile" } };
            host.Db.Suppliers.AddRange(supplier, new Supplier { ClientId = 1, Code = 2, Name = "Idle" });
            host.Db.SaveChanges();
            host.Db.SupplierMoneyTransactions.AddRange(
                new SupplierMoneyTransaction { ClientId = 1, Code = 1, SupplierId = supplier.SupplierId, In = 500, ClientBranchId = 1 },
                new SupplierMoneyTransaction { ClientId = 1, Code = 2, SupplierId = supplier.SupplierId, Out = 120, ClientBranchId = 1 });
            host.Db.SupplierBankChecks.Add(new SupplierBankCheck { ClientId = 1, Code = 1, SupplierId = supplier.SupplierId, BankCheckNo = "S1", Value = 80, ClientBranchId = 1, ClientLockerId = 1 });
            host.Db.SaveChanges();

            // Update recomputes every supplier of client 1 into the Mongo collection read on the
            // next line.
            Assert.True(await helper.Update(1, "u1"));
            var balance = host.MongoDocuments<SuppliersStatistics>("SuppliersStatistics").Single(s => s.SupplierId == supplier.SupplierId);
            // Expected balance is In minus Out minus cheque value: 500 - 120 - 80 = 300, with the
            // company name copied in.
            Assert.Equal((500f - 120 - 80, "Nile"), (balance.Balance, balance.CompanyName));
            Assert.Equal(1, (await helper.Search(new SupplierSearchModel { SupplierName = "hass" }, 1, "u1")).Total);
            Assert.NotNull(await helper.GetById(supplier.SupplierId, 1, "u1"));
            // The returned string is expected to be the path of a file that was written.
            Assert.True(File.Exists(await helper.SupplierBalance("", 1, "u1")));
        }

        /// <summary>
        /// Adds branch 2 and locker 2 to client 1 and grants both to u1, so later edits can move a
        /// ledger row onto them.
        /// </summary>
        static void SecondBranchAndLocker(TestHost host)
        {
            host.Db.ClientBranches.Add(new ClientBranch { ClientBranchId = 2, ClientId = 1, Code = 2, Name = "Second" });
            host.Db.ClientLockers.Add(new ClientLocker { ClientLockerId = 2, ClientId = 1, ClientBranchId = 2, Code = 2, Name = "Second" });
            host.Db.ClientUserClientBranches.Add(new ClientUserClientBranch { ClientUserId = "u1", ClientBranchId = 2 });
            host.Db.ClientUserClientLockers.Add(new ClientUserClientLocker { ClientUserId = "u1", ClientLockerId = 2 });
            host.Db.SaveChanges();
        }

        [Fact]
        public async Task SupplierMoney_OutGoesThroughALocker_InDoesNot_EditSearchDelete()
        {
            using var host = new TestHost();
            var ledger = host.Service<ClientMoneyTransactionService>();
            var helper = host.Service<SuppliersStatisticsHelper>();
            // Built by hand because this constructor takes the ledger and helper before the Mongo
            // settings, which TestHost.Service cannot produce.
            var service = new SupplierMoneyTransactionService(host.Db, host.Mapper, ledger, helper, host.MongoSettings, host.Mongo);
            var supplier = new Supplier { ClientId = 1, Code = 1, Name = "Hassan" };
            host.Db.Suppliers.Add(supplier);
            host.Db.SaveChanges();
            // Builds a money view model for the seeded supplier; the locker is nullable so the
            // missing-locker case can be tried.
            SupplierMoneyTransactionViewModel Money(float @in, float @out, int? locker) => new() { SupplierId = supplier.SupplierId, In = @in, Out = @out, ClientLockerId = locker, ClientBranchId = 1, TransactionDate = DateTime.UtcNow };

            // An Out payment with no locker is expected to be refused.
            Assert.Null(await service.Insert(Money(0, 40, null), 1, "u1"));
            var paid = await service.Insert(Money(0, 40, 1), 1, "u1");
            // Only the Out payment is expected to create a ledger row, so Single finds 40, while
            // the balance comes to 300 - 40 = 260.
            await service.Insert(Money(300, 0, 1), 1, "u1");
            Assert.Equal(40f, host.Db.ClientMoneyTransactions.AsNoTracking().Single().Out);
            Assert.Equal(260f, host.MongoDocuments<SuppliersStatistics>("SuppliersStatistics").Single().Balance);

            // Must run before the edit, which moves the payment to branch 2.
            SecondBranchAndLocker(host);
            (paid.Out, paid.ClientBranchId, paid.TransactionDate) = (60, 2, new DateTime(2024, 5, 1));
            Assert.Equal(60f, (await service.Edit(paid, 1, "u1")).Out);
            var moved = host.Db.ClientMoneyTransactions.AsNoTracking().Single();
            // The edit is expected to update the existing ledger row in place, copying amount,
            // branch and date.
            Assert.Equal((60f, 2, new DateTime(2024, 5, 1)), (moved.Out, moved.ClientBranchId, moved.TransactionDate));
            Assert.Equal(2, (await service.Search(new SupplierMoneyTransactionsSearchModel { SupplierId = supplier.SupplierId }, 1, "u1")).Total);
            // Deleting the payment is expected to remove its ledger row and leave the balance at
            // the 300 In.
            Assert.True(await service.Delete(paid.SupplierMoneyTransactionId!.Value, 1, "u1"));
            Assert.Empty(host.Db.ClientMoneyTransactions);
            Assert.Equal(300f, host.MongoDocuments<SuppliersStatistics>("SuppliersStatistics").Single().Balance);
        }

        [Fact]
        public async Task SupplierMoney_OutEditedIntoIn_DropsItsLockerMovement()
        {
            using var host = new TestHost();
            var service = new SupplierMoneyTransactionService(host.Db, host.Mapper, host.Service<ClientMoneyTransactionService>(), host.Service<SuppliersStatisticsHelper>(), host.MongoSettings, host.Mongo);
            var supplier = new Supplier { ClientId = 1, Code = 1, Name = "Hassan" };
            host.Db.Suppliers.Add(supplier);
            host.Db.SaveChanges();
            var paid = await service.Insert(new() { SupplierId = supplier.SupplierId, Out = 40, ClientLockerId = 1, ClientBranchId = 1, TransactionDate = DateTime.UtcNow }, 1, "u1");
            host.Db.ChangeTracker.Clear(); // a new request: the record is not tracked

            (paid.In, paid.Out) = (40, 0);
            // Once the Out is turned into an In, the record is expected to lose its
            // ClientMoneyTransactionId and its ledger row.
            Assert.Null((await service.Edit(paid, 1, "u1")).ClientMoneyTransactionId);
            Assert.Empty(host.Db.ClientMoneyTransactions);
        }

        [Fact]
        public async Task SupplierCheque_InsertEditSearchDelete_MovesTheLocker()
        {
            using var host = new TestHost();
            var helper = host.Service<SuppliersStatisticsHelper>();
            // The ledger and helper are passed as extras, which Service appends after the four
            // shared arguments.
            var service = host.Service<SupplierBankCheckService>(host.Service<ClientMoneyTransactionService>(), helper);
            var supplier = new Supplier { ClientId = 1, Code = 1, Name = "Hassan" };
            host.Db.Suppliers.Add(supplier);
            host.Db.SaveChanges();

            var cheque = await service.Insert(new SupplierBankCheckViewModel { SupplierId = supplier.SupplierId, BankCheckNo = "S-9", Value = 70, ReleaseDate = DateTime.UtcNow, DueDate = DateTime.UtcNow, ClientBranchId = 1, ClientLockerId = 1 }, 1, "u1");
            // Grants u1 branch 2 and locker 2 before the cheque is moved onto them.
            SecondBranchAndLocker(host);
            (cheque.Value, cheque.ClientBranchId, cheque.ClientLockerId) = (90, 2, 2);
            Assert.Equal(90f, (await service.Edit(cheque, 1, "u1")).Value);
            var moved = host.Db.ClientMoneyTransactions.AsNoTracking().Single();
            // A cheque is expected to appear in the ledger as an Out of its value, following its
            // new branch and locker.
            Assert.Equal((90f, 2, 2), (moved.Out, moved.ClientBranchId, moved.ClientLockerId));
            // With no money transactions, the balance is just the cheque value subtracted: 0 - 90.
            Assert.Equal(-90f, host.MongoDocuments<SuppliersStatistics>("SuppliersStatistics").Single().Balance);
            // The cheque number search is expected to match on the prefix "S-".
            Assert.Equal(1, (await service.Search(new SupplierBankCheckSearchModel { BankCheckNo = "S-" }, 1, "u1")).Total);
            Assert.True(await service.Delete(cheque.SupplierBankCheckId!.Value, 1, "u1"));
            Assert.Empty(host.Db.ClientMoneyTransactions);
        }

        // A statistics store that is down: every call throws.
        class ThrowingStatistics : ISuppliersStatisticsHelper
        {
            /// <summary>
            /// Every member throws, so any service step after the SQL save that touches statistics
            /// fails.
            /// </summary>
            public Task<Core.Model.SearchResponseViewModel> Search(SupplierSearchModel model, int clientId, string clientUserId) => throw new Exception("statistics down");
            public Task<bool?> Update(int clientId, string clientUserId) => throw new Exception("statistics down");
            public Task<object> Update(int supplierId, int clientId, string clientUserId) => throw new Exception("statistics down");
            public Task<object> GetById(int supplierId, int clientId, string clientUserId) => throw new Exception("statistics down");
            public Task<string> SupplierBalance(string supplierIds, int clientId, string clientUserId) => throw new Exception("statistics down");
        }

        [Fact]
        public async Task SupplierMoneyAndCheque_WhenTheStatisticsFailAfterSaving_KeepTheDataAndReturnFailure()
        {
            using var host = new TestHost();
            var ledger = host.Service<ClientMoneyTransactionService>();
            // The ledger stays real, so ledger rows still change while only the statistics step
            // fails.
            var money = new SupplierMoneyTransactionService(host.Db, host.Mapper, ledger, new ThrowingStatistics(), host.MongoSettings, host.Mongo);
            var cheques = host.Service<SupplierBankCheckService>(ledger, new ThrowingStatistics());
            var supplier = new Supplier { ClientId = 1, Code = 1, Name = "Hassan" };
            host.Db.Suppliers.Add(supplier);
            host.Db.SaveChanges();

            // Insert returns null once statistics fail, yet the record is expected to stay saved;
            // it is read back on the next line.
            Assert.Null(await money.Insert(new() { SupplierId = supplier.SupplierId, Out = 40, ClientLockerId = 1, ClientBranchId = 1, TransactionDate = DateTime.UtcNow }, 1, "u1"));
            var paid = host.Mapper.Map<SupplierMoneyTransactionViewModel>(host.Db.SupplierMoneyTransactions.AsNoTracking().Single());
            paid.Out = 60;
            Assert.Null(await money.Edit(paid, 1, "u1"));
            // Edit also returns null, but the ledger row already carries the new 60.
            Assert.Equal(60f, host.Db.ClientMoneyTransactions.AsNoTracking().Single().Out);
            Assert.False(await money.Delete(paid.SupplierMoneyTransactionId!.Value, 1, "u1"));
            // Delete reports false, yet the record is expected to be gone.
            Assert.Empty(host.Db.SupplierMoneyTransactions.AsNoTracking());

            // Same sequence for cheques: each call reports failure while the SQL changes stay.
            Assert.Null(await cheques.Insert(new SupplierBankCheckViewModel { SupplierId = supplier.SupplierId, BankCheckNo = "S-9", Value = 70, ReleaseDate = DateTime.UtcNow, DueDate = DateTime.UtcNow, ClientBranchId = 1, ClientLockerId = 1 }, 1, "u1"));
            var cheque = host.Mapper.Map<SupplierBankCheckViewModel>(host.Db.SupplierBankChecks.AsNoTracking().Single());
            cheque.Value = 90;
            Assert.Null(await cheques.Edit(cheque, 1, "u1"));
            Assert.Equal(90f, host.Db.ClientMoneyTransactions.AsNoTracking().Single().Out);
            Assert.False(await cheques.Delete(cheque.SupplierBankCheckId!.Value, 1, "u1"));
            Assert.Empty(host.Db.SupplierBankChecks.AsNoTracking());
        }
    }
}
