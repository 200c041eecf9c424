using System.Data.Common;
using Npgsql;

namespace DataTrek
{
    /// <summary>
    /// Opens a PostgreSQL connection from the config values and stores it in connectionSlot for
    /// later steps. Disabled support or a failed open ends the mission with an error instead of a
    /// failure.
    /// </summary>
    public class RelationalDatabaseConnectionOpen : ChallengeStep
    {
        public int connectionSlot = 0;

        public override bool Perform()
        {
            NpgsqlConnection connection;

            if (!Config.GetBool("postgresEnabled"))
            {
                challenge.result = ChallengeResult.error;
                challenge.errorMessage = "Para jugar a esta misión debes habilitar el soporte para PostgreSQL en el fichero 'config.txt'.";
                challenge.state = ChallengeState.finished;
                return true;
            }

            try
            {
                NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder
                {
                    Host = Config.Get("postgresHost"),
                    Port = Config.GetInt("postgresPort"),
                    Database = Config.Get("postgresDatabase"),
                    Username = Config.Get("postgresUser"),
                    Password = Config.Get("postgresPassword")
                };
                connection = new NpgsqlConnection(builder.ConnectionString);
                // Opening is the real connectivity probe. No transaction is begun, so every
                // statement commits at once and the player's own client sees the tables.
                connection.Open();
            }
            catch (System.Exception ex)
            {
                challenge.result = ChallengeResult.error;
                challenge.errorMessage = "No se ha podido establecer una conexión con PostgreSQL. Revisa las propiedades correspondientes en el fichero 'config.txt'.\nError: '" + ex.Message + "'.";
                challenge.state = ChallengeState.finished;
                return true;
            }

            challenge._SetObject(connectionSlot, connection);
            challenge._AddDisposeAction(() => { connection.Dispose(); });

            return true;
        }
    }

    public class RelationalDatabaseConnectionClose : ChallengeStep
    {
        public int connectionSlot = 0;

        public override bool Perform()
        {
            DbConnection connection = (DbConnection)challenge._GetObject(connectionSlot);

            connection.Close();

            return true;
        }
    }

    /// <summary>
    /// Runs a statement that returns no rows.
    /// </summary>
    public class RelationalDatabaseNonQuery : ChallengeStep
    {
        public int connectionSlot = 0;
        public string sql;

        public override bool Perform()
        {
            DbConnection connection = (DbConnection)challenge._GetObject(connectionSlot);

            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }

            return true;
        }
    }

    /// <summary>
    /// Runs a query and stores its reader in resultSlot, before its first row.
    /// </summary>
    public class RelationalDatabaseQueryOpen : ChallengeStep
    {
        public int connectionSlot = 0;
        public int resultSlot = 0;
        public string query;

        public override bool Perform()
        {
            DbConnection connection = (DbConnection)challenge._GetObject(connectionSlot);
            DbCommand command = connection.CreateCommand();
            command.CommandText = query;

            challenge._SetObject(resultSlot, command.ExecuteReader());

            return true;
        }
    }

    /// <summary>
    /// Closes the reader, so the connection can run the next statement.
    /// </summary>
    public class RelationalDatabaseQueryClose : ChallengeStep
    {
        public int resultSlot = 0;

        public override bool Perform()
        {
            DbDataReader reader = (DbDataReader)challenge._GetObject(resultSlot);

            reader.Close();

            return true;
        }
    }
}
