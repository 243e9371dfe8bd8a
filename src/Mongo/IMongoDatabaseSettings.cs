/*
 * Connection string and database name for reaching MongoDB.
 */
namespace Mongo
{
    public interface IMongoDatabaseSettings
    {
        string ConnectionString { get; set; }
        string DatabaseName { get; set; }
    }
}
