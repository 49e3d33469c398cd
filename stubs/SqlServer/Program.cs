// Stand-in for Microsoft SQL Server, for this project's runs and tests on Mono.
// It speaks the part of TDS 7.4 that System.Data.SqlClient uses (PRELOGIN without encryption, LOGIN7,
// SQL batches, RPC sp_executesql with output parameters, errors) and runs the SQL on SQLite (Engine.cs).
// Usage: mono SqlServer.exe [--port N] script.sql ...   (listens on 127.0.0.1, port 1433 by default)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStub
{
    public class Program
    {
        public static int Main(string[] args)
        {
            int port = 1433;
            List<string> scripts = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else scripts.Add(args[i]);
            }
            Server server = new Server(scripts.ToArray());
            server.Start(port);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }

    public class Server
    {
        private readonly Engine engine;
        private TcpListener listener;
        public int Port { get; private set; }

        public Server(params string[] scripts)
        {
            engine = new Engine();
            foreach (string script in scripts) engine.RunScript(File.ReadAllText(script));
        }

        public Engine Engine { get { return engine; } }

        // Listens on 127.0.0.1 (port 0: a free port) and serves each connection on its own thread.
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread accept = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        Thread t = new Thread(() => new TdsSession(client, engine).Run());
                        t.IsBackground = true;
                        t.Start();
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            });
            accept.IsBackground = true;
            accept.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }
    }

    // One client connection: reads TDS messages and answers them.
    class TdsSession
    {
        /// <summary>
        /// Replies always use 4096-byte packets, and the login reports this size whatever packet
        /// size the client asked for, unlike SQL Server, which honours the request.
        /// </summary>
        private const int PacketSize = 4096;
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly Engine engine;

        public TdsSession(TcpClient client, Engine engine)
        {
            this.client = client;
            this.stream = client.GetStream();
            this.engine = engine;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(out type)) != null)
                {
                    switch (type)
                    {
                        case 0x12: Send(PreloginReply()); break;
                        // Any login is accepted: the user name and password are not read or
                        // checked, unlike SQL Server, which authenticates the login.
                        case 0x10: Send(LoginReply(message)); break;
                        case 0x01: Send(Batch(message)); break;
                        case 0x03: Send(Rpc(message)); break;
                        // An attention is acknowledged with the DONE attention flag. Nothing is
                        // cancelled, because each batch runs to its end before the next message is
                        // read.
                        case 0x06: Send(Done(0xFD, 0x20, 0)); break;
                        default: Send(Error("Unsupported TDS message " + type, 0xFD)); break;
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            finally
            {
                client.Close();
            }
        }

        private byte[] ReadMessage(out byte type)
        {
            MemoryStream body = new MemoryStream();
            type = 0;
            while (true)
            {
                byte[] header = ReadExactly(8);
                if (header == null) return null;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] data = ReadExactly(length - 8);
                if (data == null) return null;
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0) return body.ToArray();
            }
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) return null;
                read += n;
            }
            return buffer;
        }

        // Writes a reply (packet type 4) split into packets of the negotiated size.
        private void Send(byte[] payload)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int chunk = Math.Min(PacketSize - 8, payload.Length - offset);
                bool last = offset + chunk >= payload.Length;
                byte[] packet = new byte[chunk + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((chunk + 8) >> 8);
                packet[3] = (byte)(chunk + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(payload, offset, packet, 8, chunk);
                stream.Write(packet, 0, packet.Length);
                offset += chunk;
            } while (offset < payload.Length);
            stream.Flush();
        }

        private static byte[] PreloginReply()
        {
            // VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID, MARS, terminator
            byte[][] values = { new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            byte[] tokens = { 0, 1, 2, 3, 4 };
            TdsWriter w = new TdsWriter();
            int offset = tokens.Length * 5 + 1;
            for (int i = 0; i < tokens.Length; i++)
            {
                w.Byte(tokens[i]);
                w.UShortBE(offset);
                w.UShortBE(values[i].Length);
                offset += values[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] v in values) w.Bytes(v);
            return w.ToArray();
        }

        private byte[] LoginReply(byte[] login)
        {
            int dbOffset = login[68] | (login[69] << 8);
            int dbLength = login[70] | (login[71] << 8);
            // The requested database name is only echoed back. Every name reaches the same SQLite
            // data, whereas SQL Server keeps databases apart and rejects unknown ones.
            string database = Encoding.Unicode.GetString(login, dbOffset, dbLength * 2);
            if (database == "") database = "master";
            TdsWriter w = new TdsWriter();
            EnvChange(w, 1, Encoding.Unicode.GetBytes(database), Encoding.Unicode.GetBytes("master"), true);
            EnvChange(w, 7, TdsType.Collation, new byte[0], false);
            EnvChange(w, 4, Encoding.Unicode.GetBytes(PacketSize.ToString()), Encoding.Unicode.GetBytes(PacketSize.ToString()), true);
            TdsWriter ack = new TdsWriter();
            ack.Byte(1);
            ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.BVarChar("Microsoft SQL Server");
            ack.Bytes(new byte[] { 16, 0, 0x07, 0xD0 });
            byte[] ackBytes = ack.ToArray();
            w.Byte(0xAD);
            w.UShort(ackBytes.Length);
            w.Bytes(ackBytes);
            if ((login[27] & 0x10) != 0)
            {
                w.Byte(0xAE);
                w.Byte(0xFF);
            }
            w.Bytes(Done(0xFD, 0, 0));
            return w.ToArray();
        }

        private static void EnvChange(TdsWriter w, byte type, byte[] newValue, byte[] oldValue, bool chars)
        {
            int divisor = chars ? 2 : 1;
            w.Byte(0xE3);
            w.UShort(3 + newValue.Length + oldValue.Length);
            w.Byte(type);
            w.Byte(newValue.Length / divisor);
            w.Bytes(newValue);
            w.Byte(oldValue.Length / divisor);
            w.Bytes(oldValue);
        }

        private static int SkipAllHeaders(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        private byte[] Batch(byte[] message)
        {
            int start = SkipAllHeaders(message);
            string sql = Encoding.Unicode.GetString(message, start, message.Length - start);
            TdsWriter w = new TdsWriter();
            try
            {
                List<Result> results = engine.Execute(sql, new Dictionary<string, Value>(StringComparer.OrdinalIgnoreCase));
                WriteResults(w, results, 0xFD);
                w.Bytes(Done(0xFD, 0, 0));
            }
            catch (Exception exc)
            {
                w.Bytes(Error(exc.Message, 0xFD));
            }
            return w.ToArray();
        }

        private byte[] Rpc(byte[] message)
        {
            TdsReader r = new TdsReader(message, SkipAllHeaders(message));
            TdsWriter w = new TdsWriter();
            try
            {
                int nameLength = r.UShort();
                string procName;
                if (nameLength == 0xFFFF)
                {
                    int procId = r.UShort();
                    procName = procId == 10 ? "sp_executesql" : "proc#" + procId;
                }
                else procName = r.Chars(nameLength);
                r.UShort(); // option flags
                List<RpcParam> parameters = new List<RpcParam>();
                while (r.More)
                {
                    RpcParam p = new RpcParam();
                    p.Name = r.Chars(r.Byte());
                    p.Output = (r.Byte() & 0x01) != 0;
                    p.Value = r.TypedValue();
                    parameters.Add(p);
                }
                // Only sp_executesql is served over RPC. A procedure created by a script is
                // reported missing when called this way, although SQL Server would run it.
                if (!procName.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                    throw new Exception("Could not find stored procedure '" + procName + "'.");

                string stmt = (string)parameters[0].Value.Data;
                List<Declared> declared = parameters.Count > 1 ? Engine.ParseDeclarations((string)parameters[1].Value.Data) : new List<Declared>();
                Dictionary<string, Value> vars = new Dictionary<string, Value>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < declared.Count; i++)
                {
                    RpcParam p = parameters[i + 2];
                    string name = p.Name != "" ? p.Name : declared[i].Name;
                    vars[name] = p.Value;
                }
                List<Result> results = engine.Execute(stmt, vars);
                WriteResults(w, results, 0xFF);
                // The RETURNSTATUS token always carries 0, because no return value is taken from
                // the statement.
                w.Byte(0x79);
                w.Int(0);
                for (int i = 0; i < declared.Count; i++)
                {
                    if (!parameters[i + 2].Output) continue;
                    Value v = vars[declared[i].Name];
                    TdsType type = TdsType.ForDeclared(declared[i].Type, v);
                    w.Byte(0xAC);
                    w.UShort(i + 2);
                    w.BVarChar(declared[i].Name);
                    w.Byte(0x01);
                    w.Int(0);
                    w.UShort(0);
                    type.WriteInfo(w);
                    type.WriteValue(w, v.Data);
                }
                w.Bytes(Done(0xFE, 0, 0));
            }
            catch (Exception exc)
            {
                w.Bytes(Error(exc.Message, 0xFE));
            }
            return w.ToArray();
        }

        private static void WriteResults(TdsWriter w, List<Result> results, byte doneToken)
        {
            foreach (Result result in results)
            {
                if (result.Columns == null)
                {
                    int command = result.Verb == "INSERT" ? 0xC3 : result.Verb == "DELETE" ? 0xC4 : 0xC5;
                    w.Bytes(Done(doneToken, 0x01 | 0x10, result.RowsAffected, command));
                    continue;
                }
                TdsType[] types = new TdsType[result.Columns.Count];
                w.Byte(0x81);
                w.UShort(types.Length);
                for (int c = 0; c < types.Length; c++)
                {
                    types[c] = TdsType.ForColumn(result.Columns[c].DeclaredType, result.Rows, c);
                    w.Int(0);
                    w.UShort(0x0001 | 0x0008);
                    types[c].WriteInfo(w);
                    w.BVarChar(result.Columns[c].Name);
                }
                foreach (object[] row in result.Rows)
                {
                    w.Byte(0xD1);
                    for (int c = 0; c < types.Length; c++) types[c].WriteValue(w, row[c]);
                }
                w.Bytes(Done(doneToken, 0x01 | 0x10, result.Rows.Count));
            }
        }

        private static byte[] Done(byte token, int status, long rows, int command = 0xC1)
        {
            TdsWriter w = new TdsWriter();
            w.Byte(token);
            w.UShort(status);
            w.UShort(command);
            w.Long(rows);
            return w.ToArray();
        }

        private static byte[] Error(string message, byte doneToken)
        {
            TdsWriter e = new TdsWriter();
            e.Int(50000);
            e.Byte(1);
            e.Byte(16);
            e.UShort(message.Length);
            e.Bytes(Encoding.Unicode.GetBytes(message));
            e.BVarChar("SqlServerStub");
            e.BVarChar("");
            e.Int(1);
            byte[] body = e.ToArray();
            TdsWriter w = new TdsWriter();
            w.Byte(0xAA);
            w.UShort(body.Length);
            w.Bytes(body);
            w.Bytes(Done(doneToken, 0x02, 0));
            return w.ToArray();
        }

        class RpcParam
        {
            public string Name;
            public bool Output;
            public Value Value;
        }
    }
}
