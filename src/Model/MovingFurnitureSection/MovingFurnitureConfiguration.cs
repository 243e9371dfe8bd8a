/*
 * EF Core mapping for moving orders: explicit foreign keys for the two links whose column names
 * don't fit the conventions, and seed rows for the order states. SqlContext picks up both classes
 * through ApplyConfigurationsFromAssembly.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Model.MovingFurnitureSection.Lookup;

namespace Model.MovingFurnitureSection
{
    // Status is the order's MovingFurnitureStatus; User is the user who made it (CreatedId).
    public class MovingFurnitureConfiguration : IEntityTypeConfiguration<MovingFurniture>
    {
        public void Configure(EntityTypeBuilder<MovingFurniture> builder)
        {
            // Without HasForeignKey, EF would add a shadow MovingFurnitureStatusId column instead
            // of using Status. WithMany() with no argument means a status has no list of its
            // orders.
            builder.HasOne(s => s.MovingFurnitureStatus).WithMany().HasForeignKey(s => s.Status);
            builder.HasOne(s => s.User).WithMany().HasForeignKey(s => s.CreatedId);
        }
    }

    public class MovingFurnitureStatusConfiguration : IEntityTypeConfiguration<MovingFurnitureStatus>
    {
        public void Configure(EntityTypeBuilder<MovingFurnitureStatus> builder)
        {
            // Seeded through migrations with fixed ids. Editing these ids or values produces a
            // migration that updates the stored rows.
            builder.HasData(
                new MovingFurnitureStatus { MovingFurnitureStatusId = 1, Value = "New" },
                new MovingFurnitureStatus { MovingFurnitureStatusId = 2, Value = "Done" },
                new MovingFurnitureStatus { MovingFurnitureStatusId = 3, Value = "Canceled" });
        }
    }
}
