/*
 * Holds only a nullable ParentId, for types arranged as a tree.
 */
namespace Model
{
    public class TreeModel
    {
        public int? ParentId { get; set; }
    }
}
