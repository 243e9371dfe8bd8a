/*
 * Declares the country and heard-about-us services as system lookups, each adding nothing to
 * IBaseSystemLookupService.
 */
using ClientModel.TuningSection;
using Model.TuningSection;

namespace ClientService.TuningSection
{
    public interface ICountryService : IBaseSystemLookupService<Country, CountryViewModel> { }
    public interface IHeardAboutUsService : IBaseSystemLookupService<HeardAboutUs, HeardAboutUsViewModel> { }
}
