/*
 * Four lookup services, each only binding an entity to its view model on IBaseBusinessService and
 * adding no members of its own.
 */
using ClientModel.ProductSection;
using Model.ProductSection;

namespace ClientService.ProductSection;

public interface IUnitService : IBaseBusinessService<Unit, UnitViewModel> { }
public interface IProductPriceTypeService : IBaseBusinessService<ProductPriceType, ProductPriceTypeViewModel> { }
public interface IManufacturerService : IBaseBusinessService<Manufacturer, ManufacturerViewModel> { }
public interface IProductCategoryService : IBaseBusinessService<ProductCategory, ProductCategoryViewModel> { }
