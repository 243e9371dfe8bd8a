/*
 * Holds lookup records for a location chain in which each level points to its parent by id (a
 * state to its country, a town to its state, a township to its town), plus a heard-about-us list.
 * Every Name starts as an empty string.
 */
namespace ClientModel.TuningSection
{
    public class CountryViewModel
    {
        public int CountryId { get; set; }
        public string Name { get; set; } = "";
    }

    public class StateViewModel
    {
        public int StateId { get; set; }
        public int CountryId { get; set; }
        public string Name { get; set; } = "";
    }

    public class TownViewModel
    {
        public int TownId { get; set; }
        public int StateId { get; set; }
        public string Name { get; set; } = "";
    }

    public class TownshipViewModel
    {
        public int TownshipId { get; set; }
        public int TownId { get; set; }
        public string Name { get; set; } = "";
    }

    public class HeardAboutUsViewModel
    {
        public int HeardAboutUsId { get; set; }
        public string Name { get; set; } = "";
    }
}
