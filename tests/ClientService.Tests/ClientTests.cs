/*
 * Covers sign-in and the client-level services against a seeded TestHost. SeedUser adds user u1
 * with a module, a permission and a Money configuration. Auth wires AuthenticateService to the
 * user, locker, client, branch and stock services, so one login gathers all of them into one
 * access token. The other tests walk the cash ledger (entries, searches, grouped summaries, an
 * exported report), two-legged locker transfers, the daily journal of payments and post-paid
 * bills, and a per-client lookup. Calls pass a client id and user id, and a mismatch is checked to
 * give null, false, an empty list or an exception.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using ClientModel.ClientSection;
using ClientService.ClientSection;
using ClientService.ClientUserSection;
using Core.Enum.Table;
using Core.Helper;
using Core.Security;
using Microsoft.Extensions.Options;
using Model.ClientSection;
using Model.ClientUserSection;
using Model.CustomerSection;
using Model.ProductSection;
using Model.SellerSection;
using Model.StockTransactionSection.Sales;
using Newtonsoft.Json;

namespace ClientService.Tests
{
    public class ClientTests
    {
        /// <summary>
        /// Serialising with Newtonsoft pins property names and order, so the string assertions
        /// below fail if a view model gains, loses or reorders a field.
        /// </summary>
        static string Json(object o) => JsonConvert.SerializeObject(o);

        // User "u1" (ali / secret) of client 1 with a menu module, a permission and the Money configuration.
        static void SeedUser(TestHost host)
        {
            // Only IdentityHelper's hash of "secret" is stored; the login tests pass the plain
            // text and rely on the service checking it against this hash.
            host.Db.ClientUsers.Add(new ClientUser { Id = TestHost.UserId, ClientId = 1, UserName = "ali", Name = "Ali", PasswordHash = IdentityHelper.HashPassword("secret") });
            host.Db.ClientModules.Add(new ClientModule { ClientModuleId = 1, ClientId = 1, Name = "Sales", Url = "/sales" });
            host.Db.ClientUserClientModules.Add(new ClientUserClientModule { ClientUserId = TestHost.UserId, ClientModuleId = 1 });
            host.Db.ClientUserPermissions.Add(new ClientUserPermission { ClientUserId = TestHost.UserId, PartTypeId = PartTypeEnum.Sales, PermissionTypeId = PermissionTypeEnum.Discount });
            // The JSON is kept as text and comes back inside the login result unparsed, which is
            // why the expected config string below is escaped twice.
            host.Db.ClientConfigurations.Add(new ClientConfiguration { ClientId = 1, ClientConfigurationTypeId = (int)ClientConfigurationTypeEnum.Money, Json = "{\"RSAssayProfitRatio\":10}" });
            host.Db.SaveChanges();
        }

        /// <summary>
        /// Built by hand because the token settings come through IOptions; the issuer "erp" set
        /// here reappears in the decoded JWT.
        /// </summary>
        static AuthenticateService Auth(TestHost host) => new(host.Service<ClientUserService>(),
            Options.Create(new TokenManagement { Secret = "a-secret-key-of-at-least-32-bytes!", Issuer = "erp", Audience = "app", AccessExpiration = 1, RefreshExpiration = 7 }),
            host.Service<ClientLockerService>(), host.Service<ClientService.ClientSection.ClientService>(), host.Mapper,
            host.Service<ClientBranchService>(), host.Service<ClientStockService>());

        [Fact]
        public async Task Login_IssuesJwtAndRefreshToken_WithTheUsersProfileMenuAndAccess()
        {
            using var host = new TestHost();
            SeedUser(host);

            var result = await Auth(host).IsAuthenticated(new TokenRequest { Username = "ali", Password = "secret" });

            Assert.True(result.IsAuthenticated);
            var access = result.AccessToken;
            var jwt = new JwtSecurityTokenHandler().ReadJwtToken(access.Token);
            // ReadJwtToken only decodes, without checking the signature. The token carries the
            // client id as a "ClientId" claim and the user id as the NameIdentifier claim.
            Assert.Equal(("erp", "1", TestHost.UserId), (jwt.Issuer, jwt.Claims.First(c => c.Type == "ClientId").Value, jwt.Claims.First(c => c.Type == ClaimTypes.NameIdentifier).Value));
            Assert.Equal(("ali", "Client One", "Sales"), (access.Profile.UserName, access.ClientName, Assert.Single(access.Menu).Name));
            // Branch, stock and locker 1 with code 1 come from the TestHost seed, so the user sees
            // exactly those. The enum values serialise as numbers, Sales as 1 and Discount as 4.
            Assert.Equal("[{\"Name\":\"Main\",\"Code\":1,\"IsMain\":true,\"ClientBranchId\":1}]", Json(access.Branches));
            Assert.Equal("[{\"ClientStockId\":1,\"Code\":1,\"Name\":\"Stock\",\"ClientBranchId\":1}]", Json(access.Stocks));
            Assert.Equal("[{\"ClientLockerId\":1,\"Code\":1,\"Name\":\"Locker\",\"ClientBranchId\":1}]", Json(access.Lockers));
            Assert.Equal("[{\"PartTypeId\":1,\"PermissionTypeId\":4}]", Json(access.UserPermissions));
            Assert.Equal("[{\"ClientConfigurationTypeId\":1,\"Json\":\"{\\\"RSAssayProfitRatio\\\":10}\"}]", Json(access.Config));

            var users = host.Service<ClientUserService>();
            // The refresh token is saved against the user; removing it reports one row and a later
            // lookup finds nothing.
            var stored = await users.GetRefreshToken(access.Refresh.Token);
            Assert.Equal(TestHost.UserId, stored.ClientUserId);
            Assert.Equal(1, await users.RemoveRefreshToken(access.Refresh.Token));
            Assert.Null(await users.GetRefreshToken(access.Refresh.Token));

            // This overload takes the stored user entity with no password, and still issues a
            // token.
            var again = await Auth(host).IsAuthenticated(host.Db.ClientUsers.Single());
            Assert.True(again.IsAuthenticated);
            Assert.NotEmpty(again.AccessToken.Token);
        }

        [Fact]
        public async Task Login_Refused_ForEmptyFieldsWrongPasswordAndInactiveClient()
        {
            using var host = new TestHost();
            SeedUser(host);
            var auth = Auth(host);

            Assert.False((await auth.IsAuthenticated(new TokenRequest { Username = "", Password = "secret" })).IsAuthenticated);
            Assert.False((await auth.IsAuthenticated(new TokenRequest { Username = "ali", Password = "" })).IsAuthenticated);
            // The password check is case-sensitive: "Secret" is refused.
            Assert.False((await auth.IsAuthenticated(new TokenRequest { Username = "ali", Password = "Secret" })).IsAuthenticated);
            host.Db.Clients.Find(1).IsActive = false;
            host.Db.SaveChanges();
            var inactive = await auth.IsAuthenticated(new TokenRequest { Username = "ali", Password = "secret" });
            // For an inactive client the credentials still pass and IsValidUser is true, yet login
            // is refused. None of the four refused attempts writes a refresh token.
            Assert.Equal((false, true), (inactive.IsAuthenticated, inactive.IsValidUserModel.IsValidUser));
            Assert.Empty(host.Db.ClientUserRefreshTokens);
        }

        [Fact]
        public async Task ClientUser_ChangePassword_Permissions_AndPhoto()
        {
            using var host = new TestHost();
            SeedUser(host);
            var users = host.Service<ClientUserService>();

            // ChangePassword returns 0 when the old password doesn't match and 1 after saving.
            // After that only the new password logs in, and the stored hash doesn't hold it as
            // plain text.
            Assert.Equal(0, await users.ChangePassword(new ChangePassword { OldPassword = "wrong", NewPassword = "new-one" }, 1, TestHost.UserId));
            Assert.Equal(1, await users.ChangePassword(new ChangePassword { OldPassword = "secret", NewPassword = "new-one" }, 1, TestHost.UserId));
            Assert.False((await users.IsValidUser("ali", "secret")).IsValidUser);
            Assert.True((await users.IsValidUser("ali", "new-one")).IsValidUser);
            Assert.DoesNotContain("new-one", host.Db.ClientUsers.Single().PasswordHash);

            Assert.True(await users.CheckPermission(TestHost.UserId, 1, PartTypeEnum.Sales, PermissionTypeEnum.Discount));
            Assert.False(await users.CheckPermission(TestHost.UserId, 1, PartTypeEnum.Sales, PermissionTypeEnum.ChangeBillPricing));
            // A permission held under client 1 counts for nothing when the check names client 2.
            Assert.False(await users.CheckPermission(TestHost.UserId, 2, PartTypeEnum.Sales, PermissionTypeEnum.Discount));

            // PhotoUrl is the base URL joined directly to the file name, so the base must end with
            // a slash; under another client the update gives null.
            var photo = await users.UpdateClientUserPhoto("me.png", "https://files/users/", 1, TestHost.UserId);
            Assert.Equal(("me.png", "https://files/users/me.png"), (photo.Photo, photo.PhotoUrl));
            Assert.Null(await users.UpdateClientUserPhoto("me.png", "https://files", 2, TestHost.UserId));
        }

        [Fact]
        public async Task Client_ProfileAndConfiguration()
        {
            using var host = new TestHost();
            SeedUser(host);
            var clients = host.Service<ClientService.ClientSection.ClientService>();

            var client = await clients.GetById(1);
            Assert.Equal((1, "Client One", true), (client.ClientId, client.Name, client.IsActive));
            // An unknown client id gives null, while a client without configuration rows gives an
            // empty list.
            Assert.Null(await clients.GetById(9));
            Assert.Equal("[]", Json(await clients.GetClientConfiguration(2)));
        }

        [Fact]
        public async Task UserBranchesStocksLockers_OnlyThoseOfTheUserInTheClient()
        {
            using var host = new TestHost();
            // A soft-deleted link to locker 1 is added on top of the seed; locker 1 must still
            // appear only once.
            host.Db.ClientUserClientLockers.Add(new ClientUserClientLocker { ClientUserId = TestHost.UserId, ClientLockerId = 1, IsDeleted = true });
            host.Db.SaveChanges();

            Assert.Equal("[{\"ClientLockerId\":1,\"Code\":1,\"Name\":\"Locker\",\"ClientBranchId\":1}]", Json(await host.Service<ClientLockerService>().GetUserLockers(1, TestHost.UserId)));
            // Another client or another user gets an empty list, not null.
            Assert.Equal("[]", Json(await host.Service<ClientBranchService>().GetUserBranches(2, TestHost.UserId)));
            Assert.Equal("[]", Json(await host.Service<ClientStockService>().GetUserStocks(1, "u2")));
        }

        [Fact]
        public async Task MoneyLedger_InsertRemove_CrudSearchStatisticsSummariesAndReport()
        {
            using var host = new TestHost();
            var ledger = host.Service<ClientMoneyTransactionService>();
            var day1 = new DateTime(2026, 1, 5, 10, 0, 0);
            // Codes run per client across both Insert overloads: 1, 2, then 3 for the manual
            // entry.
            var cash = await ledger.Insert(500, 0, day1, 1, 1, ClientMoneyTransactionTypeEnum.CollectCustomer, 1, TestHost.UserId);
            await ledger.Insert(0, 120, day1.AddMonths(1), 1, 1, ClientMoneyTransactionTypeEnum.Expense, 1, TestHost.UserId);
            var manual = await ledger.Insert(new ClientMoneyTransactionViewModel { In = 30, TransactionDate = day1, ClientBranchId = 1, ClientLockerId = 1, Notes = "petty cash" }, 1, TestHost.UserId);
            Assert.Equal((1, 3), (cash.Code, manual.Code));

            var all = new ClientMoneyTransactionSearchModel { DateFrom = day1.AddDays(-1), DateTo = day1.AddMonths(2) };
            // Notes match on part of the text, and a range whose ends both equal the entry's own
            // timestamp still finds it; the result names the locker.
            var found = await ledger.Search(new ClientMoneyTransactionSearchModel { Notes = "petty", DateFrom = day1, DateTo = day1 }, 1, TestHost.UserId);
            Assert.Equal(1, found.Total);
            Assert.Contains("\"ClientLockerName\":\"Locker\"", Json(found.Data));
            // In is 500 + 30 = 530 and Out is 120; with every entry inside the range the total
            // figures equal the ranged ones here.
            Assert.Equal("{\"In\":530.0,\"Out\":120.0,\"TotalIn\":530.0,\"TotalOut\":120.0}", Json(await ledger.Statistics(all, 1, TestHost.UserId)));
            // Days are grouped by year, month and day and listed newest first: 5 February with Out
            // 120, then 5 January with 500 + 30 In.
            Assert.Equal("[{\"Day\":5,\"Year\":2026,\"Month\":2,\"In\":0.0,\"Out\":120.0},{\"Day\":5,\"Year\":2026,\"Month\":1,\"In\":530.0,\"Out\":0.0}]", Json((await ledger.SummeryByDay(all, 1, TestHost.UserId)).Data));
            // Skip and Take page over month groups, so Total is 2 groups and the second page holds
            // January.
            var secondMonth = await ledger.SummeryByMonth(new ClientMoneyTransactionSearchModel { DateFrom = all.DateFrom, DateTo = all.DateTo, Skip = 1, Take = 1 }, 1, TestHost.UserId);
            Assert.Equal((2, "[{\"Year\":2026,\"Month\":1,\"In\":530.0,\"Out\":0.0}]"), (secondMonth.Total, Json(secondMonth.Data)));
            Assert.Equal("[{\"Year\":2026,\"In\":530.0,\"Out\":120.0}]", Json((await ledger.SummeryByYear(all, 1, TestHost.UserId)).Data));
            // The three entries carry three different types (collection, expense and the manual
            // entry's own), giving three groups.
            Assert.Equal(3, (await ledger.SummeryByType(all, 1, TestHost.UserId)).Total);
            Assert.Equal("[{\"ClientLockerId\":1,\"Code\":1,\"In\":530.0,\"Out\":120.0,\"ClientLocker\":\"Locker\"}]", Json((await ledger.SummeryByLocker(all, 1, TestHost.UserId)).Data));

            // The export writes a file and returns its path; its text carries the client name and
            // the locker balance 530 − 120 = 410.
            var report = await ledger.ExportSummeryByLocker(all, 1, TestHost.UserId);
            var text = System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(report));
            Assert.Contains("Client One", text);
            Assert.Contains("Balance: 410", text);

            // Remove deletes by client, id and type and reports one row; with the manual entry
            // deleted too, only the 120 expense is left.
            Assert.Equal(1, await ledger.Remove(1, cash.ClientMoneyTransactionId, ClientMoneyTransactionTypeEnum.CollectCustomer));
            Assert.True(await ledger.Delete(manual.ClientMoneyTransactionId, 1, TestHost.UserId));
            Assert.Equal([120f], host.Db.ClientMoneyTransactions.Select(s => s.Out));
        }

        [Fact]
        public async Task MoneyLedger_Refuses_InAndOutTogether_AndLockersTheUserDoesNotHold()
        {
            using var host = new TestHost();
            host.Db.ClientLockers.Add(new ClientLocker { ClientLockerId = 2, ClientId = 1, ClientBranchId = 1, Code = 2, Name = "Safe" });
            host.Db.SaveChanges();
            var ledger = host.Service<ClientMoneyTransactionService>();

            // An entry with both In and Out set throws, and so does one for locker 2, which the
            // user isn't linked to.
            await Assert.ThrowsAsync<Exception>(() => ledger.Insert(10, 5, DateTime.UtcNow, 1, 1, ClientMoneyTransactionTypeEnum.Transfer, 1, TestHost.UserId));
            await Assert.ThrowsAsync<Exception>(() => ledger.Insert(new ClientMoneyTransactionViewModel { In = 10, ClientBranchId = 1, ClientLockerId = 2 }, 1, TestHost.UserId));
            // A search over a locker the user doesn't hold gives null rather than an empty page.
            Assert.Null(await ledger.Search(new ClientMoneyTransactionSearchModel { ClientLockerList = [2] }, 1, TestHost.UserId));
            Assert.Empty(host.Db.ClientMoneyTransactions);
        }

        [Fact]
        public async Task MoneyTransfer_InsertEditDelete_TwoLinkedRows()
        {
            using var host = new TestHost();
            host.Db.ClientLockers.Add(new ClientLocker { ClientLockerId = 2, ClientId = 1, ClientBranchId = 1, Code = 2, Name = "Safe" });
            host.Db.SaveChanges();
            var transfers = host.Service<ClientMoneyTransferService>();
            var model = new ClientMoneyTransferViewModel { ClientLockerFrom = 1, ClientLockerTo = 2, ClientBranchId = 1, Amount = 150, Notes = "to safe", TransactionDate = new DateTime(2026, 1, 5) };

            Assert.True(await transfers.Insert(model, 1, TestHost.UserId));
            var rows = host.Db.ClientMoneyTransactions.OrderBy(s => s.ClientMoneyTransactionId).ToList();
            // One transfer makes two rows with consecutive codes: the from locker pays out 150
            // under code 1 and the to locker takes in 150 under code 2.
            Assert.Equal([(1, 0f, 150f, 1), (2, 150f, 0f, 2)], rows.Select(r => (r.ClientLockerId, r.In, r.Out, r.Code)));
            // Each leg's RelatedClientMoneyTransactionId points at the other leg.
            Assert.Equal((rows[1].ClientMoneyTransactionId, rows[0].ClientMoneyTransactionId), (rows[0].RelatedClientMoneyTransactionId, rows[1].RelatedClientMoneyTransactionId));

            // Edit needs both leg ids; a caller from client 2 gets null and the owner's edit sets
            // both legs to 90.
            model.ClientMoneyTransactionFromId = rows[0].ClientMoneyTransactionId;
            model.ClientMoneyTransactionToId = rows[1].ClientMoneyTransactionId;
            model.Amount = 90;
            Assert.Null(await transfers.Edit(model, 2, "u2"));
            Assert.True(await transfers.Edit(model, 1, TestHost.UserId));
            // Clearing the tracker makes the query materialise the stored rows rather than hand
            // back instances this context already tracks.
            host.Db.ChangeTracker.Clear();
            Assert.Equal([90f, 90f], host.Db.ClientMoneyTransactions.Select(r => r.In + r.Out));

            // the from leg of one transfer and the to leg of another are no pair
            Assert.True(await transfers.Insert(model, 1, TestHost.UserId));
            // The highest id is the to leg of the second transfer; pairing it with the first
            // transfer's from leg is refused with null.
            var other = host.Db.ClientMoneyTransactions.Max(s => s.ClientMoneyTransactionId);
            model.ClientMoneyTransactionToId = other;
            Assert.Null(await transfers.Edit(model, 1, TestHost.UserId));

            // Delete by either leg removes both, as two deletes bring the count to zero. Another
            // client gets null, and so does deleting a pair already gone.
            Assert.Null(await transfers.Delete(rows[1].ClientMoneyTransactionId, 2, "u2"));
            Assert.True(await transfers.Delete(rows[1].ClientMoneyTransactionId, 1, TestHost.UserId));
            Assert.True(await transfers.Delete(other, 1, TestHost.UserId));
            Assert.Empty(host.Db.ClientMoneyTransactions);
            Assert.Null(await transfers.Delete(rows[1].ClientMoneyTransactionId, 1, TestHost.UserId));

            // A transfer into the same locker or of a zero amount is refused with null and writes
            // nothing.
            Assert.Null(await transfers.Insert(new ClientMoneyTransferViewModel { ClientLockerFrom = 1, ClientLockerTo = 1, Amount = 10 }, 1, TestHost.UserId));
            Assert.Null(await transfers.Insert(new ClientMoneyTransferViewModel { ClientLockerFrom = 1, ClientLockerTo = 2, Amount = 0 }, 1, TestHost.UserId));
            Assert.Empty(host.Db.ClientMoneyTransactions);
        }

        [Fact]
        public async Task DailyJournal_PaymentsWithTheirBills_PostPaidBills_AndStatistics()
        {
            using var host = new TestHost();
            var day = new DateTime(2026, 3, 1, 9, 0, 0);
            // Bill 1 (100 less 10 discount) and bill 2 (50) fall on the day, and bill 3 (30) on
            // the next. Payment 1 of 90 cash on the day is tied to bill 1; payment 2 of 40 falls
            // on the next day.
            host.Db.Customers.Add(new Customer { CustomerId = 1, ClientId = 1, Code = 1, Name = "Omar", Mobile = "0100" });
            host.Db.Sellers.Add(new Seller { SellerId = 1, ClientId = 1, Code = 1, Name = "Sami" });
            host.Db.ProductPriceTypes.Add(new ProductPriceType { ProductPriceTypeId = 1, ClientId = 1, Code = 1, Name = "Retail" });
            host.Db.SalesBills.AddRange(
                new SalesBill { SalesBillId = 1, ClientId = 1, Code = 1, CustomerId = 1, SellerId = 1, ClientStockId = 1, ClientBranchId = 1, ProductPriceTypeId = 1, ReleaseDate = day, Total = 100, Discount = 10 },
                new SalesBill { SalesBillId = 2, ClientId = 1, Code = 2, CustomerId = 1, SellerId = 1, ClientStockId = 1, ClientBranchId = 1, ProductPriceTypeId = 1, ReleaseDate = day, Total = 50 },
                new SalesBill { SalesBillId = 3, ClientId = 1, Code = 3, CustomerId = 1, SellerId = 1, ClientStockId = 1, ClientBranchId = 1, ProductPriceTypeId = 1, ReleaseDate = day.AddDays(1), Total = 30 });
            host.Db.CustomerMoneyTransactions.AddRange(
                new CustomerMoneyTransaction { CustomerMoneyTransactionId = 1, ClientId = 1, Code = 1, CustomerId = 1, ClientBranchId = 1, CashLockerId = 1, PayCash = 90, TransactionDate = day },
                new CustomerMoneyTransaction { CustomerMoneyTransactionId = 2, ClientId = 1, Code = 2, CustomerId = 1, ClientBranchId = 1, CashLockerId = 1, PayCash = 40, TransactionDate = day.AddDays(1) });
            host.Db.SalesBillPayments.Add(new SalesBillPayment { ClientId = 1, Code = 1, SalesBillId = 1, CustomerMoneyTransactionId = 1, Paid = 90 });
            host.Db.SaveChanges();
            var journal = host.Service<DailyJournalService>();
            var model = new DailyJournalSearchModel { DateFrom = day, DateTo = day };

            // Only payment 1 lies in the one-day range; its row names the customer, cash locker
            // and branch and lists the bill it paid.
            var payments = await journal.CustomerMoneyTransactionSummery(model, 1, TestHost.UserId);
            var payment = Assert.IsType<DailyJournalSummeryViewModel>(Assert.Single((IEnumerable<DailyJournalSummeryViewModel>)payments.Data));
            Assert.Equal(("Omar", "Locker", 90f, "Main"), (payment.CustomerName, payment.CashLocker, payment.TotalValue, payment.ClientBranch));
            Assert.Contains("\"SalesBillCode\":1", Json(payment.SalesBills));
            // Bill 2 has no payment row, so it is the one post-paid bill of the day at 50; bill 1,
            // paid through payment 1, is not counted.
            var postPaid = await journal.PostPaidBillsSummery(model, 1, TestHost.UserId);
            Assert.Equal((1, 50f), (postPaid.Total, Assert.Single((IEnumerable<DailyJournalSummeryViewModel>)postPaid.Data).TotalValue));
            // The statistics join both summaries: one payment with 90 cash and no visa, and one
            // post-paid bill totalling 50.
            Assert.Equal("{\"CustomerMoneyTransactionSummery\":{\"Count\":1,\"TotalVisa\":0.0,\"TotalCash\":90.0},\"PostPaidBillsSummery\":{\"Count\":1,\"Total\":50.0}}", Json(await journal.Statistics(model, 1, TestHost.UserId)));
            // Naming a locker the user doesn't hold gives null.
            Assert.Null(await journal.Statistics(new DailyJournalSearchModel { ClientLockerList = [2] }, 1, TestHost.UserId));

            // pages run from the newest day down
            var firstPage = new DailyJournalSearchModel { DateFrom = day, DateTo = day.AddDays(1), Take = 1 };
            // With a two-day range and Take 1, each first page holds the later day's row: payment
            // 2 and bill 3.
            Assert.Equal(2, ((IEnumerable<DailyJournalSummeryViewModel>)(await journal.CustomerMoneyTransactionSummery(firstPage, 1, TestHost.UserId)).Data).Single().Id);
            Assert.Equal(3, ((IEnumerable<DailyJournalSummeryViewModel>)(await journal.PostPaidBillsSummery(firstPage, 1, TestHost.UserId)).Data).Single().Id);
        }

        [Fact]
        public async Task Lookups_MoneyTransactionCategories()
        {
            using var host = new TestHost();
            var categories = host.Service<ClientMoneyTransactionCategoryService>();
            // Category codes run per client, and GetAll returns only client 1's own.
            var rent = await categories.Insert(new ClientMoneyTransactionCategoryViewModel { Name = "Rent" }, 1, TestHost.UserId);
            await categories.Insert(new ClientMoneyTransactionCategoryViewModel { Name = "Other" }, 2, "u2");
            Assert.Equal(1, rent.Code);
            Assert.Equal(["Rent"], (await categories.GetAll(1, TestHost.UserId)).Select(c => c.Name));
        }
    }
}
