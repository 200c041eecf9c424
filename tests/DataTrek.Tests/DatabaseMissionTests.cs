using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DataTrek.Code.Challenges.Generators;
using MongoDB.Bson;
using MongoDB.Driver;
using Npgsql;
using Xunit;

namespace DataTrek.Tests
{
    /// <summary>
    /// RD1 and RD2 on the PostgreSQL server that config.txt names. Both missions use the same
    /// tables, so they run one after another in this one class.
    /// </summary>
    public class RelationalDatabaseMissionTests
    {
        const string captain = "KIRK";

        /// <summary>
        /// At [READY] the player reads planetas through a connection of its own, inserts the jumps
        /// into saltos, then presses the button.
        /// </summary>
        static void PlanJumps(Mission m, System.Func<List<int[]>, int[][]> plan)
        {
            m.WaitFor("Pulse \\[READY\\] cuando haya introducido los saltos");
            using NpgsqlConnection connection = new NpgsqlConnection("Host=" + Config.Get("postgresHost") + ";Port=" + Config.Get("postgresPort") +
                ";Database=" + Config.Get("postgresDatabase") + ";Username=" + Config.Get("postgresUser") + ";Password=" + Config.Get("postgresPassword"));
            connection.Open();
            List<int[]> planets = new List<int[]>();
            using (NpgsqlCommand query = new NpgsqlCommand("SELECT * FROM planetas ORDER BY id", connection))
            using (NpgsqlDataReader reader = query.ExecuteReader())
            {
                while (reader.Read())
                    planets.Add(Enumerable.Range(0, reader.FieldCount).Where(i => i != 1).Select(reader.GetInt32).ToArray());
            }
            foreach (int[] jump in plan(planets))
            {
                using NpgsqlCommand insert = new NpgsqlCommand(jump.Length == 2 ? "INSERT INTO saltos (id, idPlaneta) VALUES (@id, @planet)"
                    : "INSERT INTO saltos (id, idPlaneta, accion) VALUES (@id, @planet, @action)", connection);
                insert.Parameters.AddWithValue("id", jump[0]);
                insert.Parameters.AddWithValue("planet", jump[1]);
                if (jump.Length == 3)
                    insert.Parameters.AddWithValue("action", jump[2]);
                insert.ExecuteNonQuery();
            }
            m.pressButtons = true;
        }

        /// <summary>
        /// RD2's planets with alfas (column 1) or betas (column 2), in id order.
        /// </summary>
        static int[] With(List<int[]> planets, int column)
        {
            return planets.Where(planet => planet[column] == 1).Select(planet => planet[0]).ToArray();
        }

        [Fact]
        public void RD1_ReleasesEachKelOnACompatiblePlanet()
        {
            using Mission mission = new Mission(new RelationalDatabase1(captain, "RD1"), pressButtons: false);
            mission.Play(m => PlanJumps(m, planets =>
            {
                // planets: id, argon, xenon, radon. Planted gases are above 20, fillers below.
                int[] Where(System.Func<int[], bool> rule) => planets.Where(rule).Select(planet => planet[0]).ToArray();
                int withArgon = Where(p => p[1] > 20).Length;
                int a, b, c;
                if (withArgon == 1)
                    (a, b, c) = (Where(p => p[1] > 20)[0], Where(p => p[2] > 20)[0], Where(p => p[3] > 20)[0]);
                else if (withArgon == 2)
                    (a, b, c) = (Where(p => p[1] > 20 && p[2] > 20)[0], Where(p => p[2] > 20 && p[3] > 20)[0], Where(p => p[1] > 20 && p[3] > 20)[0]);
                else
                    (a, b, c) = (Where(p => p[1] > 20)[0], Where(p => p[1] > 20)[1], Where(p => p[1] <= 20).Single());
                return new[] { new[] { 1, a }, new[] { 2, b }, new[] { 3, c } };
            }));
            mission.AssertSuccess();
        }

        [Fact]
        public void RD2_GathersTheKelsOnOnePlanet()
        {
            using Mission mission = new Mission(new RelationalDatabase2(captain, "RD2"), pressButtons: false);
            mission.Play(m => PlanJumps(m, planets =>
            {
                int[] A = With(planets, 1), B = With(planets, 2);
                // The rows go in from the last jump to the first: the jumps are replayed in id order.
                return new[] { new[] { 1, B[0], 0 }, new[] { 2, A[0], 1 }, new[] { 3, A[1], 0 }, new[] { 4, B[1], 0 }, new[] { 5, A[0], 1 },
                    new[] { 6, A[2], 0 }, new[] { 7, B[2], 0 }, new[] { 8, A[0], 1 }, new[] { 9, A[3], 0 }, new[] { 10, B[3], 0 }, new[] { 11, A[0], 1 } }
                    .OrderByDescending(jump => jump[0]).ToArray();
            }));
            mission.Finish();
            Assert.Equal(ChallengeResult.success, mission.challenge.result);
            Assert.Matches("^[A-Z0-9]{8}$", mission.generator.GetResultCode());
        }

        [Fact]
        public void RD2_ARouteThatOverloadsTheShipFailsWithItsMessage()
        {
            using Mission mission = new Mission(new RelationalDatabase2(captain, "RD2"), pressButtons: false);
            mission.Play(m => PlanJumps(m, planets =>
            {
                int[] A = With(planets, 1);
                return new[] { new[] { 1, A[0], 0 }, new[] { 2, A[1], 0 }, new[] { 3, A[2], 0 } };
            }));
            mission.AssertFailed("No podemos cargar tantos alfas");
        }
    }

    /// <summary>
    /// DD1 on the MongoDB server that config.txt names (here, the stand-in in stubs/). Both tests
    /// use the same collections, so they run one after another in this one class.
    /// </summary>
    public class DocumentDatabaseMissionTests
    {
        const string captain = "KIRK";

        /// <summary>
        /// At [READY] the player sums each citizen's notes through a client of its own, finds the
        /// declaration that deviates most, and marks the citizen chosen among them.
        /// </summary>
        static void MarkEvader(Mission m, System.Func<List<string>, string> choose)
        {
            m.WaitFor("diferencia máxima del (\\d+)%");
            m.WaitFor("Pulse \\[READY\\]");
            IMongoDatabase database = new MongoClient("mongodb://" + Config.Get("mongoHost") + ":" + Config.Get("mongoPort")).GetDatabase(Config.Get("mongoDatabase"));
            Dictionary<string, (int income, int expense)> real = new Dictionary<string, (int, int)>();
            foreach (BsonDocument note in database.GetCollection<BsonDocument>("anotaciones").Find(new BsonDocument()).ToList())
            {
                real.TryGetValue(note["idCiudadano"].AsString, out (int income, int expense) sums);
                int amount = note["importe"].AsInt32;
                real[note["idCiudadano"].AsString] = note["esIngreso"].AsBoolean ? (sums.income + amount, sums.expense) : (sums.income, sums.expense + amount);
            }
            IMongoCollection<BsonDocument> declarations = database.GetCollection<BsonDocument>("declaraciones");
            List<string> byDeviation = declarations.Find(new BsonDocument()).ToList().OrderByDescending(declaration =>
            {
                (int income, int expense) sums = real[declaration["idCiudadano"].AsString];
                return System.Math.Max(System.Math.Abs(declaration["ingresos"].AsInt32 - sums.income) / (double)System.Math.Max(1, sums.income),
                    System.Math.Abs(declaration["gastos"].AsInt32 - sums.expense) / (double)System.Math.Max(1, sums.expense));
            }).Select(declaration => declaration["idCiudadano"].AsString).ToList();
            declarations.UpdateOne(new BsonDocument("idCiudadano", choose(byDeviation)), new BsonDocument("$set", new BsonDocument("esEvasor", true)));
            m.pressButtons = true;
        }

        [Fact]
        public void DD1_MarksTheTaxEvader()
        {
            using Mission mission = new Mission(new DocumentDatabase1(captain, "DD1"), pressButtons: false);
            mission.Play(m => MarkEvader(m, byDeviation => byDeviation[0]));
            mission.AssertSuccess();
        }

        [Fact]
        public void DD1_MarkingAnotherCitizenFailsWithItsMessage()
        {
            using Mission mission = new Mission(new DocumentDatabase1(captain, "DD1"), pressButtons: false);
            mission.Play(m => MarkEvader(m, byDeviation => byDeviation[1]));
            mission.AssertFailed("Nuestra computadora ha revisado el cálculo y dice que el evasor no puede ser ése, capitán");
        }
    }
}
