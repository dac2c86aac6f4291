// Stand-in for the application service behind IKNmCendoWCF. Its data lives in one in-memory
// SQLite database shared by every session; a provider is a table of that name. Data packets are
// plain text: one row a line, fields separated by tabs. The business calls are only recorded in
// the table calls, since their rules live in the real server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KNmCendoBD.ServiceReference;
//----------------------------------------------------------------------------------------------
//----------------------------------------------------------------------------------------------
namespace KNmCendoWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Service : IKNmCendoWCF
    {
        static readonly SqliteConnection db = OpenDb();
        bool logged;

        static SqliteConnection OpenDb()
        {
            SqliteConnection cn = new SqliteConnection("Data Source=:memory:");
            cn.Open();
            new SqliteCommand("CREATE TABLE calls (operation TEXT, input TEXT)", cn).ExecuteNonQuery();
            return cn;
        }
        //----------------------------------------------------------------------------------------------
        /// <summary>
        /// Runs sql with the values bound as @p1, @p2, ...; returns at most count rows (all when
        /// count is -1), an SQL NULL as null.
        /// </summary>
        static List<object[]> Query(string sql, IList<object> values, int count = -1)
        {
            lock (db)
            {
                SqliteCommand cmd = new SqliteCommand(sql, db);
                for (int i = 0; values != null && i < values.Count; i++)
                    cmd.Parameters.AddWithValue("@p" + (i + 1), values[i]);
                List<object[]> rows = new List<object[]>();
                using (SqliteDataReader rd = cmd.ExecuteReader())
                    while (rows.Count != count && rd.Read())
                    {
                        object[] row = new object[rd.FieldCount];
                        rd.GetValues(row);
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
                return rows;
            }
        }

        static string Packet(IEnumerable<object[]> rows)
        {
            return string.Join("\n", rows.Select(r => string.Join("\t", r)));
        }

        static string Table(string provider)
        {
            return "\"" + provider.Replace("\"", "\"\"") + "\"";
        }

        static string[] Columns(string provider)
        {
            return Query("PRAGMA table_info(" + Table(provider) + ")", null).Select(r => (string)r[1]).ToArray();
        }

        void Check()
        {
            if (!logged) throw new FaultException("La sesion no ha iniciado: llame primero a ProgramLogin");
        }

        void Record(string operation, params object[] input)
        {
            Check();
            Query("INSERT INTO calls VALUES (@p1, @p2)", new object[] { operation, string.Join("\t", input) });
        }
        //----------------------------------------------------------------------------------------------
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave vacios";
                return 1;
            }
            logged = true;
            pDataOUT = new object[] { pDataIN[0] };
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Check();
            pDataOUT = new object[0];
            pStError = "";
            try
            { pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1).ToList()).ToArray<object>(); }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
            return 0;
        }

        public object AS_GetProviderNames()
        {
            Check();
            return Packet(Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Check();
            List<object[]> rows = Query(CommandText != "" ? CommandText : "SELECT * FROM " + Table(ProviderName), Params, Count);
            RecsOut = rows.Count;
            return Packet(rows);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Check();
            List<object[]> errors = new List<object[]>();
            foreach (string line in ((string)Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = line.Split('\t');
                try
                { Query("INSERT INTO " + Table(ProviderName) + " VALUES (" + string.Join(", ", fields.Select((f, i) => "@p" + (i + 1))) + ")", fields); }
                catch (SqliteException ex)
                { errors.Add(new object[] { ex.Message }); }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : Packet(errors);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Check();
            return string.Join("\t", Columns(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Check();
            return Packet(Query("SELECT * FROM " + Table(ProviderName) + " WHERE " + Table(Columns(ProviderName)[0]) + " = @p1", new[] { Row }));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Check();
            return string.Join("\t", Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Check();
            Query(CommandText, Params == null || "".Equals(Params) ? null : new[] { Params });
        }

        public DateTime BuscarFechaServidor()
        {
            Check();
            return DateTime.Now;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Check();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }
        //----------------------------------------------------------------------------------------------
        public void ActualizarSalidas(string pStCodProg)
        {
            Record("ActualizarSalidas", pStCodProg);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Record("AsignaEmpresa", pDataIN);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Record("GenerarRMT", pDataIN);
            return Convert.ToInt32(Query("SELECT COUNT(*) FROM calls WHERE operation = 'GenerarRMT'", null)[0][0]);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Record("BuscarPathProgramaArreglo", pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray());
            pDataOUT = pArrPrograma.Select(c => (object)(c + ".exe")).ToArray();
        }
    }
}
