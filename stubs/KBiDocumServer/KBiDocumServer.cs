// Stand-in for the application server that KBiDocumBD calls: a small WCF service for the
// IKBiDocumWCF contract over net.tcp, on one in-memory SQLite database shared by all sessions.
// Built with Mono's mcs (build.sh) and started as: mono KBiDocumServer.exe HOST PORT
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using Mono.Data.Sqlite;
using KBiDocumBD.ServiceReference;

namespace KBiDocumServer
{
    public class KBiDocumService : IKBiDocumWCF
    {
        static readonly SqliteConnection db = Open();
        string user, company;

        static SqliteConnection Open()
        {
            var connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            new SqliteCommand("CREATE TABLE SALIDAS (CODPROG TEXT, USUARIO TEXT, FECHA TEXT); CREATE TABLE RMT (VALOR)", connection).ExecuteNonQuery();
            return connection;
        }

        /// <summary>Runs sql with args bound in order as positional parameters; returns its rows.</summary>
        static object[] Query(string sql, IEnumerable<object> args)
        {
            lock (db)
            {
                var command = new SqliteCommand(sql, db);
                foreach (var arg in args ?? new object[0])
                    command.Parameters.Add(new SqliteParameter { Value = arg });
                var rows = new List<object>();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
                return rows.ToArray();
            }
        }

        static string Quote(string name) { return "\"" + name.Replace("\"", "\"\"") + "\""; }

        static object[] Columns(string table)
        {
            return Query("PRAGMA table_info(" + Quote(table) + ")", null).Select(r => ((object[])r)[1]).ToArray();
        }

        static string Text(object[] data) { return data == null || data.Length == 0 ? null : Convert.ToString(data[0]); }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            var name = Text(pDataIN);
            if (string.IsNullOrEmpty(name))
            {
                pStError = "No user given";
                return 1;
            }
            user = name;
            pStError = "";
            pDataOUT = new object[] { user, Guid.NewGuid().ToString() };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            var name = Text(pDataIN);
            if (string.IsNullOrEmpty(name))
                throw new FaultException("No company given");
            company = name;
        }

        public DateTime BuscarFechaServidor() { return DateTime.Now; }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                pDataOUT = Query(Text(pDataIN), pDataIN.Skip(1));
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("No program code given");
            Query("INSERT INTO SALIDAS VALUES (?, ?, ?)", new object[] { pStCodProg, user, DateTime.Now.ToString("s") });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(code => (object)(company + "/" + code + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            foreach (var value in pDataIN)
                Query("INSERT INTO RMT VALUES (?)", new[] { value });
            return pDataIN.Length;
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null).Select(r => ((object[])r)[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var rows = string.IsNullOrEmpty(CommandText) ? Query("SELECT * FROM " + Quote(ProviderName), null) : Query(CommandText, Params);
            var taken = Count == -1 ? rows : rows.Take(Count).ToArray();
            RecsOut = taken.Length;
            return taken;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData) { return Columns(ProviderName); }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            var sql = "SELECT * FROM " + Quote(ProviderName) + " WHERE " + Quote((string)Columns(ProviderName)[0]) + " = ?";
            return Query(sql, new[] { Row }).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data) { return Data; }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var failures = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                if (MaxErrors != -1 && failures.Count > MaxErrors)
                    break;
                try
                {
                    Query("INSERT INTO " + Quote(ProviderName) + " VALUES (" + string.Join(", ", row.Select(v => "?")) + ")", row);
                }
                catch (SqliteException ex)
                {
                    failures.Add(ex.Message);
                }
            }
            ErrorCount = failures.Count;
            return failures.Count == 0 ? null : failures.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                Query(CommandText, Params as object[]);
            }
            catch (SqliteException ex)
            {
                throw new FaultException(ex.Message);
            }
        }
    }

    /// <summary>
    /// Mono copies [ServiceKnownType] into the serializer only for async operations, so this
    /// behaviour adds object[] to the known types of every serializer that it creates.
    /// </summary>
    class ObjectArrayKnownBehavior : DataContractSerializerOperationBehavior
    {
        public ObjectArrayKnownBehavior(OperationDescription operation) : base(operation) { }

        static IList<Type> With(IList<Type> knownTypes) { return (knownTypes ?? new Type[0]).Concat(new[] { typeof(object[]) }).ToList(); }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, With(knownTypes));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, With(knownTypes));
        }
    }

    /// <summary>
    /// Mono's own fault reply has no RelatesTo header, so the client never matches it to its call
    /// and times out. This one carries the request's MessageID.
    /// </summary>
    class FaultReplies : IErrorHandler
    {
        public bool HandleError(Exception error) { return true; }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            var reason = MessageFault.CreateFault(new FaultCode("Receiver"), error.Message);
            fault = Message.CreateMessage(version, reason, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            var address = "net.tcp://" + args[0] + ":" + args[1] + "/IKBiDocumWCF";
            var host = new ServiceHost(typeof(KBiDocumService));
            var endpoint = host.AddServiceEndpoint(typeof(IKBiDocumWCF), new NetTcpBinding(SecurityMode.None), address);
            foreach (var operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new ObjectArrayKnownBehavior(operation));
            }
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(new FaultReplies());
            Console.WriteLine("KBiDocumServer listening at " + address);
            Console.In.ReadToEnd();
            host.Close();
        }
    }
}
