/*
 * Location and lookup sets on SqlContext: countries, states, towns, townships and heard-about-us
 * sources.
 */
using Microsoft.EntityFrameworkCore;
using Model.TuningSection;

namespace Model
{
    public partial class SqlContext
    {
        public DbSet<Country> Countries { get; set; }
        public DbSet<State> States { get; set; }
        public DbSet<Town> Towns { get; set; }
        public DbSet<Township> Townships { get; set; }
        public DbSet<HeardAboutUs> HeardAboutUs { get; set; }
    }
}
