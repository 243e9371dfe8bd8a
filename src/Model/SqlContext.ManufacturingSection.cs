/*
 * Adds the manufacturing sets to SqlContext: manufacturing records with their input and output
 * rows.
 */
using Microsoft.EntityFrameworkCore;
using Model.ManufacturingSection;

namespace Model
{
    public partial class SqlContext
    {
        public DbSet<Model.ManufacturingSection.Manufacturing> Manufacturings { get; set; }
        public DbSet<ManufacturingInput> ManufacturingInputs { get; set; }
        public DbSet<ManufacturingOutput> ManufacturingOutputs { get; set; }
    }
}
