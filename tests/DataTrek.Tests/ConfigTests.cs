/*
 * Checks how config.txt is read and how the PostgreSQL and MongoDB missions react to disabled or
 * wrong settings. Each test goes through WithConfig, which rewrites the shipped config.txt,
 * reloads it with Config.Init, runs the test's assertions and then restores and reloads the
 * shipped text.
 */
using System;
using System.IO;
using DataTrek.Code.Challenges.Generators;
using Xunit;

namespace DataTrek.Tests
{
    /// <summary>
    /// These tests rewrite the config.txt beside the program, which every mission reads, so they
    /// run on their own, after the others.
    /// </summary>
    [CollectionDefinition("config.txt", DisableParallelization = true)]
    public class ConfigCollection
    {
    }

    [Collection("config.txt")]
    public class ConfigTests
    {
        /// <summary>
        /// This is the config.txt in the test binaries' folder, the one Config.Init reads here.
        /// </summary>
        static readonly string path = Path.Combine(AppContext.BaseDirectory, "config.txt");

        /// <summary>
        /// Runs the action with config.txt changed, then puts the shipped file back.
        /// </summary>
        static void WithConfig(Func<string, string> change, System.Action action)
        {
            string shipped = File.ReadAllText(path);
            try
            {
                // Most changes are string Replace calls on exact shipped lines such as
                // "postgresEnabled = yes". If the shipped text differs, Replace changes nothing
                // and the test runs with the shipped settings.
                File.WriteAllText(path, change(shipped));
                Config.Init();
                action();
            }
            finally
            {
                // Restoring in finally means a failed assertion still leaves the shipped file and
                // settings in place for later tests.
                File.WriteAllText(path, shipped);
                Config.Init();
            }
        }

        [Fact]
        public void ReadsKeysAndValuesAroundTheEqualsSign()
        {
            // The text covers a comment line, a blank line, padding around key and value, and a
            // key with no value. "  zoom   =   0.5  " reads as "0.5", and "battle =" yields ""
            // rather than the default.
            WithConfig(shipped => "# a comment = not a key\n\n  zoom   =   0.5  \nmusic=no\npostgresPort = 5433\nbattle =\n", () =>
            {
                Assert.Equal("0.5", Config.Get("zoom"));
                Assert.False(Config.GetBool("music"));
                Assert.Equal(5433, Config.GetInt("postgresPort"));
                Assert.Equal("", Config.Get("battle", "-"));
                Assert.Null(Config.Get("# a comment"));
                Assert.Equal("-", Config.Get("captain", "-"));
            });
        }

        [Fact]
        public void ThePostgresMissionsEndInAnErrorWhenDisabled()
        {
            WithConfig(shipped => shipped.Replace("postgresEnabled = yes", "postgresEnabled = no"), () =>
            {
                using Mission mission = new Mission(new RelationalDatabase1("KIRK", "RD1"));
                mission.AssertError("Para jugar a esta misión debes habilitar el soporte para PostgreSQL en el fichero 'config.txt'.");
            });
        }

        [Fact]
        public void AnUnreachablePostgresServerEndsInAnError()
        {
            // Port 1 stands for a server that cannot be reached.
            WithConfig(shipped => shipped.Replace("postgresPort = 5432", "postgresPort = 1"), () =>
            {
                using Mission mission = new Mission(new RelationalDatabase2("KIRK", "RD2"));
                mission.AssertError("No se ha podido establecer una conexión con PostgreSQL. Revisa las propiedades correspondientes en el fichero 'config.txt'.");
            });
        }

        [Fact]
        public void TheMongoMissionEndsInAnErrorWhenDisabled()
        {
            WithConfig(shipped => shipped.Replace("mongoEnabled = yes", "mongoEnabled = no"), () =>
            {
                using Mission mission = new Mission(new DocumentDatabase1("KIRK", "DD1"));
                mission.AssertError("Para jugar a esta misión debes habilitar el soporte para mongo DB en el fichero 'config.txt'.");
            });
        }

        [Fact]
        public void AMongoPasswordWithAtSignColonAndSlashReachesTheServer()
        {
            WithConfig(shipped => shipped.Replace("mongoAuthEnabled = no", "mongoAuthEnabled = yes").Replace("mongoAuthUser =", "mongoAuthUser = kirk")
                .Replace("mongoAuthPassword =", "mongoAuthPassword = p@ss:w/rd"), () =>
            {
                using Mission mission = new Mission(new DocumentDatabase1("KIRK", "DD1"));
                mission.AssertError("No se ha podido establecer una conexión con mongoDB.");
                // The server has no such user: the login is refused, not the connection string.
                Assert.Contains("Unable to authenticate", mission.challenge.errorMessage);
            });
        }
    }
}
