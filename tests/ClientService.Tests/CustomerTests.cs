using ClientModel.CustomerSection;
using ClientService.CustomerSection;
using ClientService.CustomerSection.Helper;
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
            var customer = new Customer { ClientId = clientId, Code = host.Db.Customers.Count() + 1, Name = name, Mobile = "0100", PreviousDebt = previousDebt };
            host.Db.Customers.Add(customer);
            host.Db.SaveChanges();
            return customer;
        }

        static SalesBill AddBill(TestHost host, int customerId, float total, float discount, DateTime date)
        {
            if (!host.Db.Products.Any())
            {
                host.Db.Sellers.Add(new Model.SellerSection.Seller { SellerId = 1, ClientId = 1, Code = 1, Name = "Seller" });
                host.Db.ProductPriceTypes.Add(new ProductPriceType { ProductPriceTypeId = 9, ClientId = 1, Code = 9, Name = "Retail" });
                host.Db.Products.Add(new Product { ProductId = 1, ClientId = 1, Code = 1, Name = "Chair", ProductUnit = { new ProductUnit { ProductUnitId = 1, ClientId = 1, Unit = new Unit { ClientId = 1, Name = "Piece" } } } });
                host.Db.SaveChanges();
            }
            var bill = new SalesBill
            {
                ClientId = 1, Code = host.Db.SalesBills.Count() + 1, CustomerId = customerId, SellerId = 1, ProductPriceTypeId = 9, ClientStockId = 1, ClientBranchId = 1, ReleaseDate = date, CreatedDate = date, Total = total, Discount = discount,
                SalesBillItem = { new SalesBillItem { ClientId = 1, ProductId = 1, ProductUnitId = 1, Count = 1, ItemPrice = total } }
            };
            host.Db.SalesBills.Add(bill);
            host.Db.SaveChanges();
            return bill;
        }

        [Fact]
        public async Task Customer_InsertSearchEditDelete_SearchesIgnoreArabicLetterForms()
        {
            using var host = new TestHost();
            var statistics = host.Service<CustomerStatisticsHelper>();
            var service = host.Service<CustomerService>(statistics);
            host.Db.ProductPriceTypes.Add(new ProductPriceType { ClientId = 1, Code = 1, Name = "Retail" });
            host.Db.SaveChanges();

            var ahmed = await service.Insert(new CustomerViewModel { Name = "أحمد علي", Mobile = "0111" }, 1, "u1");
            await service.Insert(new CustomerViewModel { Name = "Mona", Mobile = "0122" }, 1, "u1");
            await service.Insert(new CustomerViewModel { Name = "احمد", Mobile = "0133" }, 2, "u2");
            Assert.Equal(1, ahmed.Code);
            Assert.Equal(2, host.MongoDocuments<CustomerStatistics>("CustomerStatistics").Count(s => s.ClientId == 1));

            var found = await service.Search(new CustomerSearchModel { CustomerName = "احمد" }, 1, "u1");
            Assert.Equal(1, found.Total);
            var byTerm = System.Text.Json.JsonSerializer.Serialize(await service.SearchByTrem("إحمد", "", 1, "u1"));
            Assert.Contains("Retail", byTerm);
            Assert.DoesNotContain("Mona", byTerm);

            ahmed.Name = "Ahmed Ali";
            Assert.Equal("Ahmed Ali", (await service.Edit(ahmed, 1, "u1")).Name);
            Assert.Equal("Ahmed Ali", (await statistics.GetById(ahmed.CustomerId!.Value, 1)).CustomerName);
            Assert.True(await service.Delete(ahmed.CustomerId.Value, 1, "u1"));
            Assert.Null(await service.GetById(ahmed.CustomerId.Value, 1, "u1"));
            Assert.False(await service.Delete(ahmed.CustomerId.Value, 1, "u1"));
        }

        [Fact]
        public async Task AccountStatement_LogsRebuildDeleteAndPrint()
        {
            using var host = new TestHost();
            var log = host.Service<CustomerTransactionLogHelper>();
            var customer = AddCustomer(host, "Omar");
            var bill = AddBill(host, customer.CustomerId, 100, 10, new DateTime(2026, 1, 1));
            var check = new CustomerBankCheck { ClientId = 1, Code = 1, CustomerId = customer.CustomerId, BankCheckNo = "C1", Value = 15, ReleaseDate = new DateTime(2026, 1, 2), DueDate = new DateTime(2026, 3, 1), ClientBranchId = 1, ClientLockerId = 1,
                ClientMoneyTransaction = new() { ClientId = 1, ClientBranchId = 1, ClientLockerId = 1, In = 15 } };
            host.Db.CustomerBankChecks.Add(check);
            host.Db.SaveChanges();

            Assert.True(await log.LogSalesBill(bill.SalesBillId, 1, "u1"));
            Assert.True(await log.LogCustomerBankCheck(check.CustomerBankCheckId, 1, "u1"));
            List<float> Balances() => host.MongoDocuments<CustomerTransactionLog>("CustomerTransactionLog").OrderBy(s => s.Date).Select(s => s.Balance).ToList();
            Assert.Equal([-90f, -75f], Balances());
            Assert.Equal("Piece", host.MongoDocuments<CustomerTransactionLog>("CustomerTransactionLog")[0].Products.Single().UnitName);

            Assert.True(await log.Rebuild(customer.CustomerId, 1, "u1"));
            Assert.Equal([-90f, -75f], Balances());
            Assert.True(File.Exists(await log.PrintAccountStatement(new CustomerAccountStatementViewModel { CustomerId = customer.CustomerId }, 1, "u1")));
            Assert.True(await log.Delete(check.CustomerBankCheckId, CustomerTransactionLogTypeEnum.CustomerBankCheck, 1, "u1"));
            Assert.Equal([-90f], Balances());
        }
    }
}
