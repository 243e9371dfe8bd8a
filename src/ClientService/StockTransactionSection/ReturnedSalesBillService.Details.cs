using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using ClientModel.StockTransactionSection.Sales;
using Model.StockTransactionSection.Sales;

namespace ClientService.StockTransactionSection;

/// <summary>
/// ReturnedSalesBill service implementation for managing sales return operations
/// Provides business logic for returning sold products to inventory
/// </summary>
public partial class ReturnedSalesBillService : BaseBusinessService<ReturnedSalesBill, ReturnedSalesBillViewModel>, IReturnedSalesBillService
{
    /// <summary>
    /// Gets a returned sales bill by its ID with the original sales bill, customer, seller,
    /// price type, sales bill items and return items, together with the other returned
    /// sales bills of the same sales bill
    /// </summary>
    /// <returns>The returned sales bill and the other returns of its sales bill, or null if not found or on error</returns>
    public async Task<object> GetById(long clientId, long clientUserId, int id)
    {
        // UsedCount sums all returns of each sales bill item, including the items of this returned
        // bill itself. When editing this bill, its own quantity is therefore available again. For
        // example, Count 10, this return 3 and another return 2 give UsedCount 5, and this bill
        // may raise that item to 8. ReturnedSalesBillItem_Delete always starts empty, and nothing
        // here fills it.
        try
        {
            // Get the returned sales bill of the client with all related data loaded
            var returned = await db.ReturnedSalesBills
                .Where(s => s.ClientId == clientId && s.ReturnedSalesBillId == id)
                .Include(s => s.SalesBill).ThenInclude(s => s.Customer) // Include sales bill and customer info
                .Include(s => s.SalesBill).ThenInclude(s => s.Seller) // Include sales bill and seller info
                .Include(s => s.SalesBill).ThenInclude(s => s.SalesBillItem).ThenInclude(s => s.Product) // Include product info
                .Include(s => s.SalesBill).ThenInclude(s => s.SalesBillItem).ThenInclude(s => s.ProductUnit).ThenInclude(s => s.Unit) // Include product unit and unit info
                .Include(s => s.ReturnedSalesBillItem).ThenInclude(s => s.SalesBillItem) // Include return items
                .Include(s => s.SalesBill).ThenInclude(s => s.SalesBillItem).ThenInclude(s => s.ReturnedSalesBillItem) // Include returns of each sales bill item
                .Select
                (s => new
                {
                    // Main return information
                    s.ReturnedSalesBillId, // ID
                    s.Code, // Return bill code
                    s.SalesBillId, // Original sales bill ID
                    s.ReleaseDate, // Return release date
                    s.Notes, // Return notes
                    s.Total, // Return total
                    // Original sales bill information
                    SalesBill = new
                    {
                        s.SalesBillId, // Original sales bill ID
                        s.SalesBill.Code, // Original bill code
                        s.SalesBill.ReleaseDate, // Original bill date
                        s.SalesBill.Notes, // Original bill notes
                        s.SalesBill.Total, // Original bill total
                        s.SalesBill.IsPaid, // Original bill paid status
                        // Customer information
                        Customer = s.SalesBill.Customer.Name,
                        s.SalesBill.Customer.CustomerId,
                        // Seller information
                        Seller = s.SalesBill.Seller.Name,
                        // Price type information
                        ProductPriceType = s.SalesBill.ProductPriceType.Name,
                        // Original sales bill items with already returned quantities
                        SalesBillItem = s.SalesBill.SalesBillItem.Select(m => new
                        {
                            m.SalesBillItemId, // ID
                            m.Code, // Original bill item code
                            m.ProductId, // Product ID
                            Product = m.Product.Name, // Product name
                            Unit = m.ProductUnit.Unit.Name, // Unit name
                            m.Product.BarCode, // Product barcode
                            m.ProductUnitId, // Product unit ID
                            m.Count, // Original bill quantity
                            UsedCount = m.ReturnedSalesBillItem.Sum(x => x.Count), // Quantity already returned
                            m.ItemPrice, // Original bill item price
                            m.ItemDiscount, // Original bill item discount
                            m.ItemVat, // Original bill item VAT
                            m.Notes, // Original bill item notes
                            m.ExpirationDate, // Original bill item expiration date
                        }),
                    },
                    // Return items with their original sales bill item
                    ReturnedSalesBillItem = s.ReturnedSalesBillItem.Select(m =>
                    new
                    {
                        // Return item information
                        m.ReturnedSalesBillItemId, // ID
                        m.Code, // Return item code
                        m.SalesBillItemId, // Original sales bill item ID
                        m.Count, // Return amount
                        m.ItemPrice, // Return item price
                        m.Notes, // Return item notes
                        // Original sales bill item information
                        SalesBillItem = new
                        {
                            m.SalesBillItem.SalesBillItemId, // ID
                            m.SalesBillItem.Code, // Original bill item code
                            m.SalesBillItem.ProductId, // Product ID
                            m.SalesBillItem.ProductUnitId, // Product unit ID
                            m.SalesBillItem.Count, // Original bill quantity
                            m.SalesBillItem.ItemPrice, // Original bill item price
                            m.SalesBillItem.ItemDiscount, // Original bill item discount
                            m.SalesBillItem.ItemVat, // Original bill item VAT
                            m.SalesBillItem.Notes, // Original bill item notes
                            m.SalesBillItem.ExpirationDate, // Original bill item expiration date
                        },
                    }),
                    // Return items marked for deletion
                    ReturnedSalesBillItem_Delete = new List<object>(),
                })
                .FirstOrDefaultAsync();

            // A missing id, or an id that belongs to another client, gives null without logging,
            // the same result the caller gets for a failure.
            if (returned == null)
                return null;

            // Get the other returned sales bills of the same sales bill
            var returnedSalesBills = await db.ReturnedSalesBills
                .Include(s => s.SalesBill)
                .Where(s => s.SalesBill.SalesBillId == returned.SalesBillId
                && s.ClientId == clientId
                && s.ReturnedSalesBillId != id)
                .Select(s => new
                {
                    s.ReturnedSalesBillId,
                    s.Code,
                    s.SalesBillId,
                    s.ReleaseDate,
                    s.Notes,
                    s.Total,
                }).ToListAsync();

            // returnedSalesBills leaves out this id, so it holds only the other returns of the
            // same sales bill and is empty when this is the only one.
            return new { returned, returnedSalesBills };
        }
        catch (Exception error)
        {
            // Logged under the GetObjectById tag with the client id narrowed to int. The caller
            // sees the same null as for a missing id.
            await LogError(error, $"{GetType().Name}/GetObjectById", (int)clientId, clientUserId.ToString(), id);
            return null;
        }
    }
}
