/*
 * Per-client lookup rows that a moving order links to (workers, machines and furniture types),
 * plus the state table that MovingFurniture.Status points at. Each class's <Type>Id property is
 * its key by EF naming convention.
 */
namespace Model.MovingFurnitureSection.Lookup
{
    public class Worker : BaseClientEntity
    {
        public int WorkerId { get; set; }
        public string Name { get; set; } = "";
        public string? Mobile { get; set; }
    }

    public class Machine : BaseClientEntity
    {
        public int MachineId { get; set; }
        public string Name { get; set; } = "";
    }

    public class FurnitureType : BaseClientEntity
    {
        public int FurnitureTypeId { get; set; }
        public string Name { get; set; } = "";
    }

    // A system table: the states an order goes through, the same for every client.
    public class MovingFurnitureStatus
    {
        /// <summary>
        /// The ids are fixed by seed data in MovingFurnitureStatusConfiguration (1, 2 and 3), and
        /// this class has no client column to scope them.
        /// </summary>
        public int MovingFurnitureStatusId { get; set; }
        public string Value { get; set; } = "";
    }
}
