// Stand-in for the SQL Server at db.gateway.example,1444: speaks the part of TDS 7.4 that Mono's
// SqlClient uses on 127.0.0.1:1444 and runs each statement, with its parameters, on an SQLite file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

/// <summary>
/// Statements run as SQLite SQL, not T-SQL, so a statement SQL Server accepts may fail here and the
/// reverse; the tests depend on this when they create a trigger with raise(abort, ...).
/// </summary>
class TdsServer
{
    static string connectionString;

    // Usage: TdsServer.exe [database file]; a missing file is created from schema.sql beside the program.
    static void Main(string[] args)
    {
        string file = args.Length > 0 ? args[0] : "Trans.db";
        bool create = !File.Exists(file);
        connectionString = "Data Source=" + file;
        if (create)
        {
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql"));
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                foreach (string batch in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    if (batch.Trim() != "") new SqliteCommand(batch, connection).ExecuteNonQuery();
            }
        }
        TcpListener listener = new TcpListener(IPAddress.Loopback, 1444);
        listener.Start();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        using (client)
        {
            NetworkStream stream = client.GetStream();
            byte type;
            byte[] message;
            while ((message = ReadMessage(stream, out type)) != null)
            {
                MemoryStream answer = new MemoryStream();
                BinaryWriter w = new BinaryWriter(answer);
                BinaryReader r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
                switch (type)
                {
                    case 0x12: // PRELOGIN: VERSION and ENCRYPTION (not supported), so LOGIN7 comes in the clear
                        w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2 });
                        break;
                    case 0x10: // LOGIN7: name and password are not checked
                        const string program = "SQLite";
                        w.Write((byte)0xAD);
                        w.Write((ushort)(10 + 2 * program.Length));
                        w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
                        BVarChar(w, program);
                        w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
                        w.Write(new byte[] { 0xE3, 8, 0, 7, 5, 0x09, 0x04, 0xD0, 0, 0, 0 });
                        Done(w, 0xFD, 0, 0);
                        break;
                    case 0x01: // SQL batch
                        r.ReadBytes(r.ReadInt32() - 4);
                        Execute(w, new string(r.ReadChars((message.Length - (int)r.BaseStream.Position) / 2)), null, 0xFD);
                        break;
                    case 0x03: // RPC: sp_executesql with the statement, the declarations, then the named parameters
                        r.ReadBytes(r.ReadInt32() - 4);
                        // Any RPC other than sp_executesql is refused here, whereas SQL Server
                        // runs any stored procedure it is sent.
                        if (r.ReadUInt16() != 0xFFFF || r.ReadUInt16() != 10) throw new NotSupportedException("Only sp_executesql is served.");
                        r.ReadUInt16();
                        List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
                        while (r.BaseStream.Position < message.Length)
                        {
                            string name = new string(r.ReadChars(r.ReadByte()));
                            r.ReadByte();
                            parameters.Add(new KeyValuePair<string, object>(name, ReadValue(r)));
                        }
                        Execute(w, (string)parameters[0].Value, parameters.GetRange(2, parameters.Count - 2), 0xFE);
                        break;
                    default:
                        continue;
                }
                Send(stream, answer.ToArray());
            }
        }
    }

    // Reads one client message, which may span several packets; null when the client has gone.
    static byte[] ReadMessage(Stream stream, out byte type)
    {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        do
        {
            if (!ReadFully(stream, header, 8)) return null;
            type = header[0];
            byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadFully(stream, data, data.Length)) return null;
            message.Write(data, 0, data.Length);
        } while ((header[1] & 0x01) == 0);
        return message.ToArray();
    }

    static bool ReadFully(Stream stream, byte[] buffer, int count)
    {
        for (int read = 0, n; read < count; read += n)
            if ((n = stream.Read(buffer, read, count - read)) <= 0) return false;
        return true;
    }

    // Sends an answer as packets of type 0x04 of at most 4096 bytes, the last one with status 0x01.
    static void Send(Stream stream, byte[] answer)
    {
        byte id = 1;
        int offset = 0;
        do
        {
            int length = Math.Min(4088, answer.Length - offset);
            byte[] packet = new byte[8 + length];
            packet[0] = 0x04;
            packet[1] = (byte)(offset + length == answer.Length ? 1 : 0);
            packet[2] = (byte)(packet.Length >> 8);
            packet[3] = (byte)packet.Length;
            packet[6] = id++;
            Array.Copy(answer, offset, packet, 8, length);
            stream.Write(packet, 0, packet.Length);
            offset += length;
        } while (offset < answer.Length);
    }

    static object ReadValue(BinaryReader r)
    {
        switch (r.ReadByte())
        {
            case 0x26: // INTN
                r.ReadByte();
                switch (r.ReadByte())
                {
                    case 0: return DBNull.Value;
                    case 1: return (int)r.ReadByte();
                    case 2: return (int)r.ReadInt16();
                    case 4: return r.ReadInt32();
                    default: return r.ReadInt64();
                }
            case 0xE7: // NVARCHAR
                r.ReadBytes(7);
                ushort length = r.ReadUInt16();
                return length == 0xFFFF ? (object)DBNull.Value : new string(r.ReadChars(length / 2));
            default:
                // Only int and nvarchar parameters are read, whereas SQL Server accepts parameters
                // of any of its types.
                throw new NotSupportedException("Parameter type not served.");
        }
    }

    // Runs one statement on SQLite; rows come back as COLMETADATA and ROW tokens, an error as ERROR.
    static void Execute(BinaryWriter answer, string sql, List<KeyValuePair<string, object>> parameters, byte done)
    {
        MemoryStream result = new MemoryStream();
        BinaryWriter w = new BinaryWriter(result);
        try
        {
            // Each statement opens its own SQLite connection, so, unlike a SQL Server session,
            // nothing such as an open transaction or a temporary table carries over to the next
            // statement on the same client connection.
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                SqliteCommand command = new SqliteCommand(sql, connection);
                if (parameters != null)
                    foreach (KeyValuePair<string, object> parameter in parameters) command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    long rows = reader.RecordsAffected;
                    if (reader.FieldCount > 0)
                    {
                        w.Write((byte)0x81);
                        w.Write((ushort)reader.FieldCount);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            w.Write(0);
                            w.Write((ushort)1);
                            Type type = reader.GetFieldType(i);
                            // Every column that is not int or long is described as nvarchar and
                            // sent as text, so dates, decimals and binary values reach the client
                            // as strings, unlike SQL Server, which sends each column in its own
                            // type.
                            if (type == typeof(int) || type == typeof(long))
                                w.Write(new byte[] { 0x26, (byte)(type == typeof(int) ? 4 : 8) });
                            else
                                w.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0, 0 });
                            BVarChar(w, reader.GetName(i));
                        }
                        for (rows = 0; reader.Read(); rows++)
                        {
                            w.Write((byte)0xD1);
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                Type type = reader.GetFieldType(i);
                                if (type == typeof(int) || type == typeof(long))
                                {
                                    if (reader.IsDBNull(i)) w.Write((byte)0);
                                    else if (type == typeof(int)) { w.Write((byte)4); w.Write(reader.GetInt32(i)); }
                                    else { w.Write((byte)8); w.Write(reader.GetInt64(i)); }
                                }
                                else if (reader.IsDBNull(i))
                                    w.Write((ushort)0xFFFF);
                                else
                                {
                                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i)));
                                    w.Write((ushort)text.Length);
                                    w.Write(text);
                                }
                            }
                        }
                    }
                    Done(w, done, rows >= 0 ? 0x10 : 0, Math.Max(rows, 0));
                }
            }
            answer.Write(result.ToArray());
        }
        catch (Exception ex)
        {
            // Every failure is reported with this fixed server name, a fixed error number and the
            // SQLite message, not SQL Server's own error numbers and texts.
            string server = "db.gateway.example";
            answer.Write((byte)0xAA);
            answer.Write((ushort)(14 + 2 * (ex.Message.Length + server.Length)));
            answer.Write(50000);
            answer.Write(new byte[] { 1, 16 });
            answer.Write((ushort)ex.Message.Length);
            answer.Write(Encoding.Unicode.GetBytes(ex.Message));
            BVarChar(answer, server);
            BVarChar(answer, "");
            answer.Write(1);
            Done(answer, done, 0x02, 0);
        }
    }

    static void Done(BinaryWriter w, byte token, int status, long rows)
    {
        w.Write(token);
        w.Write((ushort)status);
        w.Write((ushort)0);
        w.Write(rows);
    }

    static void BVarChar(BinaryWriter w, string s)
    {
        w.Write((byte)s.Length);
        w.Write(Encoding.Unicode.GetBytes(s));
    }
}
