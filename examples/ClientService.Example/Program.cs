// The one example: wires the library as its caller does (SqlContext options, the mapper from the
// project's profiles, the Mongo settings and client) and runs a Tuning job on what it stores.
using AutoMapper;
using ClientService.TuningSection;
using Model;
using Model.TuningSection;
using Mongo;
using SqlServer;

var file = Path.Combine(Path.GetTempPath(), "clientservice-example.db");
File.Delete(file);
using var connection = SqliteDatabase.Connect(file);
using var db = SqliteDatabase.Open(connection);
var mapper = new MapperConfiguration(cfg => cfg.AddMaps(typeof(SqlContext).Assembly)).CreateMapper();
var mongo = MongoServer.InMemoryMongoClient.Create();
var settings = new ExampleMongoSettings { DatabaseName = "ClientService" };

db.Countries.AddRange(new Country { CountryId = 1, Name = "Egypt" }, new Country { CountryId = 2, Name = "Saudi Arabia" });
db.States.AddRange(new State { StateId = 1, CountryId = 1, Name = "Cairo" }, new State { StateId = 2, CountryId = 1, Name = "Giza" },
    new State { StateId = 3, CountryId = 2, Name = "Riyadh" });
db.Towns.AddRange(new Town { TownId = 1, StateId = 1, Name = "Nasr City" }, new Town { TownId = 2, StateId = 1, Name = "Heliopolis" });
db.SaveChanges();

var states = await new StateService(db, mapper, settings, mongo).GetAll(1, 1, "example-user");
Console.WriteLine("States of Egypt: " + string.Join(", ", states.Select(s => s.Name)));
var towns = await new TownService(db, mapper, settings, mongo).GetAll(1, 1, "example-user");
Console.WriteLine("Towns of Cairo: " + string.Join(", ", towns.Select(t => t.Name)));

class ExampleMongoSettings : IMongoDatabaseSettings
{
    public string ConnectionString { get; set; } = "";
    public string DatabaseName { get; set; } = "";
}
