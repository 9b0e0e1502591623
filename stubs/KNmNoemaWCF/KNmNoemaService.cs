// Stand-in for the application server's IKNmNoemaWCF service, which can't be had here. One instance
// a session; every answer is computed from what the call sends and from one in-memory SQLite
// database for the process. object-typed results are text: rows one to a line, values joined by tabs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KNmNoemaBD.ServiceReference;

namespace KNmNoemaWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmNoemaService : IKNmNoemaWCF
    {
        static readonly SqliteConnection db = CreateDatabase();
        string usuario, empresa = "";

        static SqliteConnection CreateDatabase()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "CREATE TABLE salidas (programa, usuario, empresa);" +
                    "CREATE TABLE rmt (valor, usuario, empresa); CREATE TABLE programas (codigo, ruta)";
                command.ExecuteNonQuery();
            }
            return connection;
        }

        /// <summary>Runs sql with values bound in order to its ?; at most count rows (count &lt; 0: all).
        /// An SQLite error becomes a FaultException with its message.</summary>
        static List<object[]> Run(string sql, IEnumerable<object> values, int count = -1)
        {
            lock (db)
            {
                try
                {
                    using (SqliteCommand command = db.CreateCommand())
                    {
                        command.CommandText = sql;
                        foreach (object value in values)
                            command.Parameters.Add(new SqliteParameter { Value = value });
                        List<object[]> rows = new List<object[]>();
                        using (SqliteDataReader reader = command.ExecuteReader())
                            while (rows.Count != count && reader.Read())
                            {
                                object[] row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                rows.Add(row);
                            }
                        return rows;
                    }
                }
                catch (SqliteException ex)
                {
                    throw new FaultException(ex.Message);
                }
            }
        }

        static string Text(IEnumerable<object[]> rows)
        {
            return string.Join("\n", rows.Select(row => string.Join("\t", row)));
        }

        static string Table(string providerName)
        {
            return "\"" + providerName.Replace("\"", "\"\"") + "\"";
        }

        void RequireLogin()
        {
            if (usuario == null)
                throw new FaultException("ProgramLogin is required before any other call in this session");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = Convert.ToString(pDataIN[0]);
            pDataOUT = null;
            pStError = "";
            if (user == "")
            {
                pStError = "Usuario requerido";
                return 1;
            }
            usuario = user;
            pDataOUT = new object[] { user };
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            RequireLogin();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            RequireLogin();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            RequireLogin();
            Run("INSERT INTO salidas VALUES (?, ?, ?)", new object[] { pStCodProg, usuario, empresa });
        }

        public int GenerarRMT(object[] pDataIN)
        {
            RequireLogin();
            foreach (object valor in pDataIN)
                Run("INSERT INTO rmt VALUES (?, ?, ?)", new object[] { valor, usuario, empresa });
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            RequireLogin();
            pDataOUT = pArrPrograma.Select(codigo =>
                (object)Run("SELECT ruta FROM programas WHERE codigo = ?", new[] { codigo }, 1)
                    .Select(row => Convert.ToString(row[0])).FirstOrDefault() ?? "").ToArray();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            RequireLogin();
            pStError = "";
            try
            {
                pDataOUT = Run(Convert.ToString(pDataIN[0]), pDataIN.Skip(1))
                    .SelectMany(row => row).Select(value => value is DBNull ? null : value).ToArray();
                return 0;
            }
            catch (FaultException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            RequireLogin();
            return string.Join(",", Run("SELECT name FROM sqlite_master WHERE type = 'table'", new object[0]).Select(row => row[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RequireLogin();
            List<object[]> rows = CommandText == ""
                ? Run("SELECT * FROM " + Table(ProviderName), new object[0], Count)
                : Run(CommandText, Params, Count);
            RecsOut = rows.Count;
            return Text(rows);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            RequireLogin();
            return string.Join("\t", Run("PRAGMA table_info(" + Table(ProviderName) + ")", new object[0]).Select(row => row[1]));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            RequireLogin();
            return Text(Run("SELECT * FROM " + Table(ProviderName) + " WHERE rowid = ?", new[] { Row }));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            RequireLogin();
            return string.Join("\t", new object[] { ProviderName }.Concat(Data));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            RequireLogin();
            List<string> errors = new List<string>();
            foreach (string line in Convert.ToString(Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] values = line.Split('\t');
                try
                {
                    Run("INSERT INTO " + Table(ProviderName) + " VALUES (" + string.Join(", ", values.Select(v => "?")) + ")", values);
                }
                catch (FaultException ex)
                {
                    errors.Add(ex.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            RequireLogin();
            Run(CommandText, Params as object[] ?? (Params == null ? new object[0] : new[] { Params }));
        }
    }
}
