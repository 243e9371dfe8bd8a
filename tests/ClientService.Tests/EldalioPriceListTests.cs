/*
 * Exercises the four price-list services and their lookup services against a seeded TestHost
 * database, checking inserts, child-item edits, searches and deletes. Each test builds a fresh
 * host from Seeded, so tests share no rows. Services are taken from the host either as typed
 * instances or, where one loop covers several services, created by reflection with the constructor
 * arguments (Db, Mapper, MongoSettings, Mongo) and called through dynamic. Client 1 owns the
 * seeded data; calls made as client 2 check that rows from another client are neither found nor
 * changed.
 */
using ClientModel.EldalioSection;
using ClientModel.EldalioSection.HandlerSegment.HandlerSettings;
using ClientModel.EldalioSection.HandlerSegment.PriceList;
using ClientModel.EldalioSection.RSSegment.PriceList;
using ClientModel.EldalioSection.RSSegment.RSSettings;
using ClientModel.EldalioSection.SecuritSegment.PriceList;
using ClientModel.EldalioSection.SecuritSegment.SecuritSettings;
using ClientModel.EldalioSection.UPVCSegment.PriceList;
using ClientModel.EldalioSection.UPVCSegment.UPVCSettings;
using ClientService.EldalioSection;
using ClientService.EldalioSection.HandlerSegment;
using ClientService.EldalioSection.HandlerSegment.HandlerSettings;
using ClientService.EldalioSection.RSSegment;
using ClientService.EldalioSection.RSSegment.RSSettings;
using ClientService.EldalioSection.SecuritSegment;
using ClientService.EldalioSection.SecuritSegment.SecuritSettings;
using ClientService.EldalioSection.UPVCSegment;
using ClientService.EldalioSection.UPVCSegment.UPVCSettings;
using Model.EldalioSection.HandlerSegment.PriceList;
using Model.EldalioSection.RSSegment.PriceList;
using Model.EldalioSection.SecuritSegment.PriceList;
using Model.EldalioSection.SecuritSegment.SecuritSettings;
using Model.EldalioSection.UPVCSegment.Assay;
using Model.EldalioSection.UPVCSegment.PriceList;
using Model.EldalioSection.UPVCSegment.UPVCSettings;
using Model.ProductSection;
using Model.SupplierSection;

namespace ClientService.Tests
{
    public class EldalioPriceListTests
    {
        // Supplier 1 "Sami" (code 7, company "Alu Co") of client 1, supplier 2 of client 2, product 1 with unit 1.
        static TestHost Seeded()
        {
            var host = new TestHost();
            host.Db.SupplierCompanies.Add(new SupplierCompany { SupplierCompanyId = 1, ClientId = 1, Code = 1, Name = "Alu Co" });
            host.Db.Suppliers.AddRange(new Supplier { SupplierId = 1, ClientId = 1, Code = 7, Name = "Sami", Position = "Sales", SupplierCompanyId = 1 },
                new Supplier { SupplierId = 2, ClientId = 2, Code = 1, Name = "Other" });
            host.Db.Units.Add(new Unit { UnitId = 1, ClientId = 1, Code = 1, Name = "Piece" });
            host.Db.Products.Add(new Product { ProductId = 1, ClientId = 1, Code = 1, Name = "Glass" });
            host.Db.ProductUnits.Add(new ProductUnit { ProductUnitId = 1, ClientId = 1, Code = 1, ProductId = 1, UnitId = 1 });
            host.Db.SaveChanges();
            // Clearing the tracker after saving makes the services load their own entity
            // instances, not the ones added here, so each test sees what a service really reads
            // back from the store.
            host.Db.ChangeTracker.Clear();
            return host;
        }

        /// <summary>
        /// Search returns its rows as an untyped Data object; this helper casts it to
        /// IEnumerable&lt;T&gt;, so a wrong T fails with an invalid cast rather than an empty list.
        /// </summary>
        static List<T> Rows<T>(Core.Model.SearchResponseViewModel result) => ((IEnumerable<T>)result.Data!).ToList();

        /// <summary>
        /// Covers both child collections of a handler list. The second handler item has no unit,
        /// and the product item is the only one with a product unit.
        /// </summary>
        [Fact]
        public async Task HandlerPriceList_CrudOfBothItemKinds_SearchBySupplierAndShadowNotes()
        {
            using var host = Seeded();
            var service = host.Service<HandlerPriceListService>();
            var list = await service.Insert(new HandlerPriceListViewModel
            {
                SupplierId = 1, Notes = "Premier  Handrail",
                HandlerPriceListItem = [new() { HandlerUnitId = 1, Price = 100 }, new() { Price = 80 }],
                HandlerProductPriceListItem = [new() { ProductId = 1, ProductUnitId = 1, Price = 5 }]
            }, 1, "u1");
            // Code 1 comes from this being client 1's first handler list; the counts show both
            // item kinds were stored under the new list.
            Assert.Equal((1, 2, 1), (list.Code, list.HandlerPriceListItem!.Count, list.HandlerProductPriceListItem!.Count));

            list.Notes = "Premier Glass";
            // An item is removed by listing its id in the _Delete collection and also leaving it
            // out of the item list; the kept item has its price changed so the edit updates one
            // row and deletes another.
            list.HandlerPriceListItem_Delete = [list.HandlerPriceListItem[1].HandlerPriceListItemId!.Value];
            list.HandlerPriceListItem = [list.HandlerPriceListItem[0]];
            list.HandlerPriceListItem[0].Price = 120;
            // The added product item has no ProductUnitId, and the edited list still holds both
            // product items, prices 5 then 6.
            list.HandlerProductPriceListItem.Add(new() { ProductId = 1, Price = 6 });
            var edited = await service.Edit(list, 1, "u1");
            Assert.Equal([120f], edited.HandlerPriceListItem!.Select(i => i.Price));
            Assert.Equal([5f, 6f], edited.HandlerProductPriceListItem!.Select(i => i.Price));

            // The notes are searched with a doubled space and mixed case yet still match "Premier
            // Glass", so matching works on a normalized form of the text. The result row also
            // carries the supplier's name, code and company name, reached from the list's
            // supplier.
            var row = Assert.Single(Rows<ClientModel.EldalioSection.HandlerSegment.SqlView.SV_HandlerPriceListViewModel>(
                await service.Search(new HandlerPriceListSearchModel { Notes = "premier  GLASS", SupplierCompanyId = 1, Take = 10 }, 1, "u1")));
            Assert.Equal(("Sami", 7, "Alu Co", "Premier Glass"), (row.SupplierName, row.SupplierCode, row.SupplierCompanyName, row.Notes));
            // The old "Handrail" wording no longer matches after the edit, so the searched text
            // follows the current notes.
            Assert.Equal(0, (await service.Search(new HandlerPriceListSearchModel { Notes = "Handrail", Take = 10 }, 1, "u1")).Total);

            // Deleting as client 2 returns false and leaves the list; only the owning client's
            // delete succeeds.
            Assert.False(await service.Delete(list.HandlerPriceListId!.Value, 2, "u2"));
            Assert.True(await service.Delete(list.HandlerPriceListId.Value, 1, "u1"));
            Assert.Null(await service.GetById(list.HandlerPriceListId.Value, 1, "u1"));
            // The product items are gone with their list, so deleting a list also removes its
            // child rows.
            Assert.Empty(host.Db.HandlerProductPriceListItems);
        }

        /// <summary>
        /// Shutter price lists have one item collection, whose items can point at a unit, a motor
        /// type or a remote type.
        /// </summary>
        [Fact]
        public async Task RSPriceList_CrudOfItems_SearchByCode()
        {
            using var host = Seeded();
            var service = host.Service<RSPriceListService>();
            var list = await service.Insert(new RSPriceListViewModel
            {
                SupplierId = 1, Notes = "Shutters",
                RSPriceListItem = [new() { RSUnitId = 1, Price = 300 }, new() { RSMotorTypeId = 1, Price = 900 }]
            }, 1, "u1");
            // Items get their own codes 1 and 2 within the client, in insert order.
            Assert.Equal([1, 2], host.Db.RSPriceListItems.Select(i => i.Code));

            list.RSPriceListItem![1].Price = 950;
            list.RSPriceListItem_Delete = [list.RSPriceListItem[0].RSPriceListItemId!.Value];
            // The first item is deleted and the second kept with a new price of 950, followed by a
            // new remote-type item at 150; the edited list keeps that order.
            list.RSPriceListItem = [list.RSPriceListItem[1], new() { RSRemoteTypeId = 1, Price = 150 }];
            var edited = await service.Edit(list, 1, "u1");
            Assert.Equal([950f, 150f], edited.RSPriceListItem!.Select(i => i.Price));

            Assert.Equal(1, (await service.Search(new RSPriceListSearchModel { Code = 1, SupplierId = 1, Take = 10 }, 1, "u1")).Total);
            // The same code searched as client 2 finds nothing, because the search is limited to
            // the calling client's lists.
            Assert.Equal(0, (await service.Search(new RSPriceListSearchModel { Code = 1, Take = 10 }, 2, "u2")).Total);
            Assert.True(await service.Delete(list.RSPriceListId!.Value, 1, "u1"));
            Assert.Empty(host.Db.RSPriceListItems);
        }

        /// <summary>
        /// Covers a securit list with one color/glass-type item and one product item.
        /// </summary>
        [Fact]
        public async Task SecuritPriceList_CrudOfMeterAndProductItems()
        {
            using var host = Seeded();
            var service = host.Service<SecuritPriceListService>();
            var list = await service.Insert(new SecuritPriceListViewModel
            {
                SupplierId = 1,
                SecuritPriceListItem = [new() { SecuritColorId = 1, SecuritGlassTypeId = 1, Price = 40 }],
                SecuritProductPriceListItem = [new() { ProductId = 1, ProductUnitId = 1, Price = 9 }]
            }, 1, "u1");

            // The color id is changed on an existing item, so Edit must update that row in place
            // rather than add a new one.
            list.SecuritPriceListItem![0].SecuritColorId = 2;
            list.SecuritProductPriceListItem_Delete = [list.SecuritProductPriceListItem![0].SecuritProductPriceListItemId!.Value];
            // The product collection is set to null while its only item is in the delete list; the
            // edited result then holds an empty collection, not null.
            list.SecuritProductPriceListItem = null;
            var edited = await service.Edit(list, 1, "u1");
            Assert.Equal(2, Assert.Single(edited.SecuritPriceListItem!).SecuritColorId);
            Assert.Empty(edited.SecuritProductPriceListItem!);

            Assert.Equal(1, (await service.Search(new SecuritPriceListSearchModel { SupplierId = 1, Take = 10 }, 1, "u1")).Total);
            Assert.True(await service.Delete(list.SecuritPriceListId!.Value, 1, "u1"));
            Assert.Empty(host.Db.SecuritPriceListItems);
        }

        /// <summary>
        /// A UPVC list's products start unlocked; the assertions show that editing the list sets
        /// IsLock on the product of its item.
        /// </summary>
        [Fact]
        public async Task UPVCPriceList_EditLocksTheItemsProducts()
        {
            using var host = Seeded();
            var service = host.Service<UPVCPriceListService>();
            var list = await service.Insert(new UPVCPriceListViewModel { SupplierId = 1, UPVCPriceListItem = [new() { ProductId = 1, ProductUnitId = 1, Price = 70 }] }, 1, "u1");
            Assert.False(host.Db.Products.Single().IsLock);

            list.UPVCPriceListItem![0].UPVCUnitColorId = 3;
            var edited = await service.Edit(list, 1, "u1");
            Assert.Equal(3, Assert.Single(edited.UPVCPriceListItem!).UPVCUnitColorId);
            // The tracker is cleared so the next query reads the stored product row, not an
            // instance the edit may still be tracking.
            host.Db.ChangeTracker.Clear();
            Assert.True(host.Db.Products.Single().IsLock);

            // The search by supplier company finds the list through its supplier, which belongs to
            // company 1.
            Assert.Equal(1, (await service.Search(new UPVCPriceListSearchModel { SupplierCompanyId = 1, Take = 10 }, 1, "u1")).Total);
            Assert.True(await service.Delete(list.UPVCPriceListId!.Value, 1, "u1"));
            Assert.Empty(host.Db.UPVCPriceListItems);
        }

        /// <summary>
        /// For each of the four services, three lists are stored: client 1 with matching notes,
        /// client 2 with the same notes, and client 1 with notes "x". The search term is not
        /// spelled exactly like the stored notes, so the match depends on the normalized shadow
        /// text.
        /// </summary>
        [Fact]
        public async Task SearchByTrem_FindsThroughShadowText_PlusIncludedIds_NotAnotherClientsList()
        {
            using var host = Seeded();
            host.Db.HandlerPriceLists.AddRange(new HandlerPriceList { HandlerPriceListId = 1, ClientId = 1, Code = 1, SupplierId = 1, Notes = "سعر أحمد" },
                new HandlerPriceList { HandlerPriceListId = 2, ClientId = 2, Code = 1, SupplierId = 2, Notes = "سعر أحمد" },
                new HandlerPriceList { HandlerPriceListId = 3, ClientId = 1, Code = 2, SupplierId = 1, Notes = "x" });
            host.Db.RSPriceLists.AddRange(new RSPriceList { RSPriceListId = 1, ClientId = 1, Code = 1, SupplierId = 1, Notes = "سعر أحمد" },
                new RSPriceList { RSPriceListId = 2, ClientId = 2, Code = 1, SupplierId = 2, Notes = "سعر أحمد" },
                new RSPriceList { RSPriceListId = 3, ClientId = 1, Code = 2, SupplierId = 1, Notes = "x" });
            host.Db.SecuritPriceLists.AddRange(new SecuritPriceList { SecuritPriceListId = 1, ClientId = 1, Code = 1, SupplierId = 1, Notes = "سعر أحمد" },
                new SecuritPriceList { SecuritPriceListId = 2, ClientId = 2, Code = 1, SupplierId = 2, Notes = "سعر أحمد" },
                new SecuritPriceList { SecuritPriceListId = 3, ClientId = 1, Code = 2, SupplierId = 1, Notes = "x" });
            host.Db.UPVCPriceLists.AddRange(new UPVCPriceList { UPVCPriceListId = 1, ClientId = 1, Code = 1, SupplierId = 1, Notes = "سعر أحمد" },
                new UPVCPriceList { UPVCPriceListId = 2, ClientId = 2, Code = 1, SupplierId = 2, Notes = "سعر أحمد" },
                new UPVCPriceList { UPVCPriceListId = 3, ClientId = 1, Code = 2, SupplierId = 1, Notes = "x" });
            host.Db.SaveChanges();

            foreach (var type in new[] { typeof(HandlerPriceListService), typeof(RSPriceListService), typeof(SecuritPriceListService), typeof(UPVCPriceListService) })
            {
                // Activator picks the constructor that takes these four host objects; dynamic lets
                // one loop call SearchByTrem on services of different types.
                dynamic service = Activator.CreateInstance(type, host.Db, host.Mapper, host.MongoSettings, host.Mongo)!;
                var found = ((IEnumerable<SV_PriceListViewModel>)await service.SearchByTrem("احمد", null, 1, "u1")).ToList();
                // Only client 1's matching list comes back, with its supplier name filled in.
                Assert.Equal(("Sami", "سعر أحمد"), (Assert.Single(found).SupplierName, found[0].Notes));
                // The included ids 1, 2 and 3 add list 3 (code 2) even though "x" does not match,
                // while list 2 belongs to client 2 and stays out.
                var withIncluded = (IEnumerable<SV_PriceListViewModel>)await service.SearchByTrem("احمد", "1,2,3", 1, "u1");
                Assert.Equal([1, 2], withIncluded.Select(r => r.Code)); // list 1 is included and matches: once
            }
        }

        // Every lookup is the base business service over its own table: insert, edit, list, delete.
        [Fact]
        public async Task Lookups_InsertEditListAndDeleteTheirOwnRows()
        {
            // Each entry pairs a lookup service type with a minimal view model it can insert; the
            // RS unit and UPVC unit entries set extra fields those models carry.
            using var host = Seeded();
            (Type, object)[] lookups =
            [
                (typeof(HandlerUnitService), new HandlerUnitViewModel { Name = "A" }),
                (typeof(RSUnitService), new RSUnitViewModel { Name = "A", RSUnitTypeId = 1, UnitWeight = 5 }),
                (typeof(RSUnitTypeService), new RSUnitTypeViewModel { Name = "A" }),
                (typeof(RSMotorTypeService), new RSMotorTypeViewModel { Name = "A" }),
                (typeof(RSRemoteTypeService), new RSRemoteTypeViewModel { Name = "A" }),
                (typeof(RSUploadTypeService), new RSUploadTypeViewModel { Name = "A" }),
                (typeof(SecuritUnitService), new SecuritUnitViewModel { Name = "A", HasTypeAccessories = true }),
                (typeof(SecuritColorService), new SecuritColorViewModel { Name = "A" }),
                (typeof(SecuritGlassTypeService), new SecuritGlassTypeViewModel { Name = "A" }),
                (typeof(SecuritUnitTypeService), new SecuritUnitTypeViewModel { Name = "A" }),
                (typeof(AccessoriesStairsService), new AccessoriesStairsViewModel { Name = "A" }),
                (typeof(UPVCUnitService), new UPVCUnitViewModel { Name = "A", Config = "{\"x\":1}" }),
                (typeof(UPVCUnitTypeService), new UPVCUnitTypeViewModel { Name = "A" }),
                (typeof(UPVCUnitColorService), new UPVCUnitColorViewModel { Name = "A" }),
                (typeof(UPVCGlassTypeService), new UPVCGlassTypeViewModel { Name = "A" }),
                (typeof(SilkTypeService), new SilkTypeViewModel { Name = "A" }),
                (typeof(AsbisarTypeService), new AsbisarTypeViewModel { Name = "A" }),
                (typeof(AssayStatusService), new AssayStatusViewModel { Name = "A" }),
            ];
            foreach (var (type, model) in lookups)
            {
                dynamic service = Activator.CreateInstance(type, host.Db, host.Mapper, host.MongoSettings, host.Mongo)!;
                dynamic saved = await service.Insert((dynamic)model, 1, "u1");
                // The id property is found by name from the service type, for example
                // HandlerUnitService gives HandlerUnitId, so each view model must name its key
                // that way.
                int id = (int)((object)saved).GetType().GetProperty(type.Name.Replace("Service", "Id"))!.GetValue(saved)!;
                saved.Name = "B";
                Assert.Equal("B", (string)(await service.Edit(saved, 1, "u1")).Name);
                // Code 1 holds for every lookup because each is the first row of its kind for
                // client 1.
                Assert.Equal(1, (int)(await service.GetByCode(1, 1, "u1")).Code);
                // Reading the same id as client 2 returns null, so GetById is limited to the
                // caller's client.
                Assert.Null(await service.GetById(id, 2, "u2"));
                Assert.Equal(1, (int)(await service.GetAll(1, "u1")).Count);
                Assert.True(await service.Delete(id, 1, "u1"));
            }
        }

        /// <summary>
        /// Covers image updates on securit units, UPVC units and UPVC assay items, each also called
        /// with a missing row or the wrong client.
        /// </summary>
        [Fact]
        public async Task UnitAndAssayItemImages_UpdateTheRow_OrSayTheRowIsMissing()
        {
            using var host = Seeded();
            host.Db.SecuritUnits.Add(new SecuritUnit { SecuritUnitId = 1, ClientId = 1, Code = 1, Name = "Door" });
            host.Db.UPVCUnits.Add(new UPVCUnit { UPVCUnitId = 1, ClientId = 1, Code = 1, Name = "Window" });
            host.Db.Customers.Add(new Model.CustomerSection.Customer { CustomerId = 1, ClientId = 1, Code = 1, Name = "Customer" });
            // The assay is stored with one nested item, added through its UPVCAssayItem
            // collection.
            host.Db.UPVCAssaies.Add(new UPVCAssay { UPVCAssayId = 1, ClientId = 1, Code = 1, CustomerId = 1, UPVCAssayItem = { new UPVCAssayItem { UPVCAssayItemId = 1, ClientId = 1, Code = 1 } } });
            host.Db.SaveChanges();

            var securit = host.Service<SecuritUnitService>();
            var upvc = host.Service<UPVCUnitService>();
            // The two path arguments are stored differently: the securit unit keeps the third
            // argument in Path, while the UPVC unit keeps the second in AzurePath.
            Assert.True(await securit.UpdateSecuritUnitImage(1, "blob/door.png", "img/door.png", 1, "u1"));
            Assert.True(await upvc.UpdateUPVCUnitImage(1, "blob/w.png", "img/w.png", 1, "u1"));
            Assert.Equal(("img/door.png", "blob/w.png"), (host.Db.SecuritUnits.Single().Path, host.Db.UPVCUnits.Single().AzurePath));
            // A missing unit id, or a unit of another client, gives null rather than false.
            Assert.Null(await securit.UpdateSecuritUnitImage(9, "a", "p", 1, "u1"));
            Assert.Null(await upvc.UpdateUPVCUnitImage(1, "a", "p", 2, "u2"));

            var images = host.Service<UPVCAssayItemImageService>();
            // UpdateAssayItemImage takes the two paths before the item id and client id, unlike
            // the unit methods.
            Assert.True(await images.UpdateAssayItemImage("img/i.png", "blob/i.png", 1, 1, "u1"));
            // Deleting the image returns the stored second path and clears ImagePath on the item.
            Assert.Equal("blob/i.png", await images.DeleteAssayItemImage(1, 1, "u1"));
            Assert.Null(host.Db.UPVCAssayItems.Single().ImagePath);
            // For assay items the wrong client gives false, while a missing item id on delete
            // gives null.
            Assert.False(await images.UpdateAssayItemImage("p", "a", 1, 2, "u2"));
            Assert.Null(await images.DeleteAssayItemImage(9, 1, "u1"));
        }
    }
}
