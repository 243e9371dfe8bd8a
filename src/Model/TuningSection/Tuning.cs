/*
 * Place lookups chained by parent id, from Country to State to Town to Township, plus a standalone
 * HeardAboutUs list. Unlike the client entities, none of these derives from BaseClientEntity, and
 * every name defaults to an empty string.
 */
namespace Model.TuningSection
{
    public class Country
    {
        public int CountryId { get; set; }
        public string Name { get; set; } = "";
    }

    public class State
    {
        public int StateId { get; set; }
        public int CountryId { get; set; }
        public string Name { get; set; } = "";
    }

    public class Town
    {
        public int TownId { get; set; }
        public int StateId { get; set; }
        public string Name { get; set; } = "";
    }

    public class Township
    {
        public int TownshipId { get; set; }
        public int TownId { get; set; }
        public string Name { get; set; } = "";
    }

    public class HeardAboutUs
    {
        public int HeardAboutUsId { get; set; }
        public string Name { get; set; } = "";
    }
}
