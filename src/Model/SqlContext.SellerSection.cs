/*
 * Adds the seller set to SqlContext.
 */
using Microsoft.EntityFrameworkCore;
using Model.SellerSection;

namespace Model
{
    public partial class SqlContext
    {
        public DbSet<Seller> Sellers { get; set; }
    }
}
