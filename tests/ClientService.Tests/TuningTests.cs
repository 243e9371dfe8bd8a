/*
 * Seeds two unrelated Country, State, Town and Township chains through a test host, then checks
 * that the country lookup returns every country while each child lookup, given a parent id as its
 * first argument, returns only that parent's child.
 */
using ClientService.TuningSection;
using Model.TuningSection;

namespace ClientService.Tests
{
    public class TuningTests
    {
        [Fact]
        public async Task Lookups_ReturnOnlyTheChildrenOfTheParentAsked()
        {
            using var host = new TestHost();
            host.Db.Countries.AddRange(new Country { CountryId = 1, Name = "Egypt" }, new Country { CountryId = 2, Name = "Oman" });
            host.Db.States.AddRange(new State { StateId = 1, CountryId = 1, Name = "Cairo" }, new State { StateId = 2, CountryId = 2, Name = "Muscat" });
            host.Db.Towns.AddRange(new Town { TownId = 1, StateId = 1, Name = "Nasr City" }, new Town { TownId = 2, StateId = 2, Name = "Seeb" });
            host.Db.Townships.AddRange(new Township { TownshipId = 1, TownId = 1, Name = "District 7" }, new Township { TownshipId = 2, TownId = 2, Name = "Mabela" });
            // The services query the database, so the seeded rows must be saved first.
            host.Db.SaveChanges();

            Assert.Equal(2, (await host.Service<CountryService>().GetAll()).Count);
            // Country 2 owns only Muscat, so Cairo, which is linked to country 1, must be filtered
            // out.
            Assert.Equal(["Muscat"], (await host.Service<StateService>().GetAll(2, 1, "u1")).Select(s => s.Name));
            Assert.Equal(["Nasr City"], (await host.Service<TownService>().GetAll(1, 1, "u1")).Select(s => s.Name));
            Assert.Equal(["Mabela"], (await host.Service<TownshipService>().GetAll(2, 1, "u1")).Select(s => s.Name));
        }
    }
}
