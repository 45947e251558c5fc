// SQL Server stand-in: not SQL Server. One client connection, spoken to in as much TDS 7.4 as
// System.Data.SqlClient needs for this library: pre-login without encryption, any login, RPC
// sp_executesql with scalar and table-valued parameters, transaction requests, result sets and errors.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Stubs.SqlServer
{
    /// <summary>
    /// Serves one client connection in a loop: each request message is read, sent by its type to a
    /// handler that writes the reply tokens into a memory buffer, and the buffer then goes out as
    /// reply packets. Statements run on a SQLite connection opened at login, not on a SQL Server
    /// engine, so SQL Server's own checks and type rules do not apply. An IOException from the
    /// socket ends the loop, and the connection and client are disposed.
    /// </summary>
    internal sealed class TdsSession
    {
        private const byte PreLogin = 0x12, Login = 0x10, Rpc = 0x03, TransactionManager = 0x0E, Reply = 0x04;
        private const byte TableType = 0xF3;
        internal const byte NVarCharType = 0xE7, IntNType = 0x26, BitNType = 0x68, DecimalNType = 0x6A;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly SqliteDatabase _database;
        private SqliteConnection? _connection;
        private int _packetSize = 4096;
        private long _transaction;

        public TdsSession(TcpClient client, SqliteDatabase database)
        {
            _client = client;
            _stream = client.GetStream();
            _database = database;
        }

        public void Run()
        {
            try
            {
                while (ReadMessage() is var (type, message))
                {
                    var reply = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                    switch (type)
                    {
                        case PreLogin: WritePreLogin(reply); break;
                        case Login: WriteLogin(reply, message); break;
                        case Rpc: Execute(reply, message); break;
                        case TransactionManager: Transact(reply, message); break;
                        default: WriteError(reply, $"The stand-in does not take TDS messages of type 0x{type:X2}.", 0xFD); break;
                    }
                    Send(((MemoryStream)reply.BaseStream).ToArray());
                }
            }
            catch (IOException)
            {
                // The client went away.
            }
            finally
            {
                _connection?.Dispose();
                _client.Dispose();
            }
        }

        /// <summary>Reads the packets of one message: an 8-byte header each, status 0x01 on the last.</summary>
        private (byte Type, byte[] Message)? ReadMessage()
        {
            var message = new MemoryStream();
            var header = new byte[8];
            byte type;
            do
            {
                if (_stream.ReadAtLeast(header, 8, false) < 8)
                {
                    return null;
                }
                type = header[0];
                var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
                _stream.ReadExactly(body);
                message.Write(body);
            }
            while ((header[1] & 0x01) == 0);
            return (type, message.ToArray());
        }

        /// <summary>Sends a reply, split into packets of the size agreed at login.</summary>
        private void Send(byte[] message)
        {
            var chunk = _packetSize - 8;
            var offset = 0;
            var packet = 1;
            do
            {
                var length = Math.Min(chunk, message.Length - offset);
                var header = new byte[8];
                header[0] = Reply;
                header[1] = (byte)(offset + length == message.Length ? 0x01 : 0x00);
                BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(2), (ushort)(length + 8));
                header[6] = (byte)packet++;
                _stream.Write(header);
                _stream.Write(message, offset, length);
                offset += length;
            }
            while (offset < message.Length);
        }

        /// <summary>VERSION, ENCRYPTION (0x02: not supported, so no TLS follows), INSTOPT, THREADID, MARS.</summary>
        private static void WritePreLogin(BinaryWriter reply)
        {
            var options = new (byte Token, byte[] Data)[]
            {
                (0x00, new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }),
                (0x01, new byte[] { 0x02 }),
                (0x02, new byte[] { 0x00 }),
                (0x03, new byte[4]),
                (0x04, new byte[] { 0x00 }),
            };
            var offset = options.Length * 5 + 1;
            foreach (var (token, data) in options)
            {
                reply.Write(token);
                reply.Write(BigEndian((ushort)offset));
                reply.Write(BigEndian((ushort)data.Length));
                offset += data.Length;
            }
            reply.Write((byte)0xFF);
            foreach (var (_, data) in options)
            {
                reply.Write(data);
            }
        }

        /// <summary>Takes any login: LOGINACK, the packet size the client asked for, the collation, DONE.</summary>
        private void WriteLogin(BinaryWriter reply, byte[] message)
        {
            // Any login is accepted, because the user name and password in the login message are
            // never read, unlike SQL Server, which rejects a login it cannot authenticate.
            var requested = (int)BinaryPrimitives.ReadUInt32LittleEndian(message.AsSpan(8));
            var program = "SQL Server stand-in";
            reply.Write((byte)0xAD);
            reply.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
            reply.Write((byte)1);
            reply.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(reply, program);
            reply.Write(new byte[] { 16, 0, 0x07, 0xD0 });
            WriteEnvChange(reply, 4, w => WriteBVarChar(w, requested.ToString(CultureInfo.InvariantCulture)), w => WriteBVarChar(w, _packetSize.ToString(CultureInfo.InvariantCulture)));
            WriteEnvChange(reply, 7, w => { w.Write((byte)Collation.Length); w.Write(Collation); }, w => w.Write((byte)0));
            WriteDone(reply, 0xFD, 0, 0);
            _packetSize = requested;
            _connection = _database.Open();
        }

        /// <summary>Begin (5), commit (7) or roll back (8) the session's transaction.</summary>
        private void Transact(BinaryWriter reply, byte[] message)
        {
            var reader = new TdsReader(message);
            reader.Skip((int)reader.UInt() - 4);
            var request = reader.UShort();
            try
            {
                // Only begin, commit and rollback are run, as plain SQLite statements; any other
                // transaction request, such as a save point, which SQL Server carries out, gets an
                // error here.
                SqliteDatabase.NonQuery(_connection!, request switch { 5 => "BEGIN", 7 => "COMMIT", 8 => "ROLLBACK", _ => throw new NotSupportedException($"The stand-in does not take transaction requests of type {request}.") });
            }
            catch (Exception e)
            {
                WriteError(reply, e.Message, 0xFD);
                return;
            }
            // The transaction descriptor is a counter that rises by one on each BEGIN, starting at
            // 1, rather than a value handed out by a SQL Server engine.
            var descriptor = BitConverter.GetBytes(request == 5 ? ++_transaction : _transaction);
            Action<BinaryWriter> value = w => { w.Write((byte)8); w.Write(descriptor); };
            Action<BinaryWriter> empty = w => w.Write((byte)0);
            WriteEnvChange(reply, (byte)(request == 5 ? 8 : request == 7 ? 9 : 10), request == 5 ? value : empty, request == 5 ? empty : value);
            WriteDone(reply, 0xFD, 0, 0);
        }

        /// <summary>An RPC of sp_executesql: the statement, its declarations, then its parameters.</summary>
        private void Execute(BinaryWriter reply, byte[] message)
        {
            StatementResult result;
            try
            {
                var reader = new TdsReader(message);
                reader.Skip((int)reader.UInt() - 4);
                // Only sp_executesql, called by its procedure id 10, is run; a call by procedure
                // name, or to any other procedure, which SQL Server would run, gets an error here.
                if (reader.UShort() != 0xFFFF || reader.UShort() != 10)
                {
                    throw new NotSupportedException("The stand-in runs only sp_executesql.");
                }
                reader.UShort();
                var values = new List<(string Name, object? Value)>();
                while (!reader.AtEnd)
                {
                    var name = reader.BVarChar();
                    reader.Byte();
                    values.Add((name, ReadParameter(reader, name)));
                }
                var sql = (string)values[0].Value!;
                result = _database.Execute(_connection!, sql,
                    values.Skip(2).Where(v => v.Value is not TableParameter).ToDictionary(v => v.Name, v => v.Value ?? DBNull.Value),
                    values.Select(v => v.Value).OfType<TableParameter>().ToList());
            }
            catch (Exception e)
            {
                WriteError(reply, e.Message, 0xFE);
                return;
            }

            if (result.Columns.Count > 0)
            {
                WriteResultSet(reply, result);
            }
            WriteDone(reply, 0xFF, 0x10, result.Columns.Count > 0 ? result.Rows.Count : result.RecordsAffected);
            reply.Write((byte)0x79);
            reply.Write(0);
            WriteDone(reply, 0xFE, 0, 0);
        }

        private static object? ReadParameter(TdsReader reader, string name)
        {
            var type = reader.Byte();
            if (type == NVarCharType)
            {
                var maxLength = reader.UShort();
                reader.Skip(Collation.Length);
                return reader.NVarChar(maxLength);
            }
            if (type != TableType)
            {
                throw new NotSupportedException($"The stand-in does not take parameters of type 0x{type:X2}.");
            }
            reader.BVarChar();
            var schema = reader.BVarChar();
            var typeName = reader.BVarChar();
            var maxLengths = new List<ushort>();
            for (int i = 0, count = reader.UShort(); i < count; i++)
            {
                reader.UInt();
                reader.UShort();
                if (reader.Byte() != NVarCharType)
                {
                    throw new NotSupportedException("The stand-in takes table-valued parameters of text columns only.");
                }
                maxLengths.Add(reader.UShort());
                reader.Skip(Collation.Length);
                reader.BVarChar();
            }
            reader.Byte();
            var rows = new List<string?[]>();
            while (reader.Byte() == 0x01)
            {
                rows.Add(maxLengths.Select(reader.NVarChar).ToArray());
            }
            return new TableParameter(name, schema, typeName, maxLengths.Count, rows);
        }

        /// <summary>COLMETADATA with each column's declared type, then a ROW token per row.</summary>
        private static void WriteResultSet(BinaryWriter reply, StatementResult result)
        {
            var types = result.Columns.Select(c => ColumnType.Of(c.Type)).ToList();
            reply.Write((byte)0x81);
            reply.Write((ushort)result.Columns.Count);
            for (var i = 0; i < types.Count; i++)
            {
                reply.Write(0u);
                reply.Write((ushort)0x0001);
                types[i].WriteTypeInfo(reply);
                WriteBVarChar(reply, result.Columns[i].Name);
            }
            foreach (var row in result.Rows)
            {
                reply.Write((byte)0xD1);
                for (var i = 0; i < types.Count; i++)
                {
                    types[i].WriteValue(reply, row[i]);
                }
            }
        }

        /// <summary>An ERROR token (class 16), then a DONE token of the given kind with the error status.</summary>
        private static void WriteError(BinaryWriter reply, string text, byte doneToken)
        {
            var server = "standin";
            reply.Write((byte)0xAA);
            reply.Write((ushort)(4 + 1 + 1 + 2 + text.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            // Every error goes out as number 50000, state 1, class 16, whatever went wrong; SQL
            // Server sends the error's own number, for instance 2627 for a duplicate key, so a
            // client that tells errors apart by number sees only 50000 here.
            reply.Write(50000);
            reply.Write((byte)1);
            reply.Write((byte)16);
            reply.Write((ushort)text.Length);
            reply.Write(Encoding.Unicode.GetBytes(text));
            WriteBVarChar(reply, server);
            WriteBVarChar(reply, "");
            reply.Write(1);
            WriteDone(reply, doneToken, 0x02, 0);
        }

        private static void WriteDone(BinaryWriter reply, byte token, ushort status, long count)
        {
            reply.Write(token);
            reply.Write(status);
            reply.Write((ushort)0);
            reply.Write(count);
        }

        private static void WriteEnvChange(BinaryWriter reply, byte type, Action<BinaryWriter> newValue, Action<BinaryWriter> oldValue)
        {
            var body = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
            body.Write(type);
            newValue(body);
            oldValue(body);
            var bytes = ((MemoryStream)body.BaseStream).ToArray();
            reply.Write((byte)0xE3);
            reply.Write((ushort)bytes.Length);
            reply.Write(bytes);
        }

        internal static void WriteBVarChar(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }

        private static byte[] BigEndian(ushort value) => new[] { (byte)(value >> 8), (byte)value };

        /// <summary>The TDS type of a declared column type: bigint, bit, decimal(p,s) or nvarchar(n).</summary>
        internal sealed record ColumnType(byte Type, int Length, byte Precision, byte Scale)
        {
            public static ColumnType Of(string declared)
            {
                var match = Regex.Match(declared.ToLowerInvariant(), @"^\s*(\w+)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?");
                int Number(int group, int otherwise) => match.Groups[group].Success ? int.Parse(match.Groups[group].Value, CultureInfo.InvariantCulture) : otherwise;
                return match.Groups[1].Value switch
                {
                    "bigint" or "integer" => new ColumnType(IntNType, 8, 0, 0),
                    "bit" => new ColumnType(BitNType, 1, 0, 0),
                    "decimal" or "numeric" => new ColumnType(DecimalNType, Number(2, 18) <= 9 ? 5 : Number(2, 18) <= 19 ? 9 : Number(2, 18) <= 28 ? 13 : 17, (byte)Number(2, 18), (byte)Number(3, 0)),
                    _ => new ColumnType(NVarCharType, Number(2, 4000) > 4000 ? 0xFFFF : Number(2, 4000) * 2, 0, 0),
                };
            }

            public void WriteTypeInfo(BinaryWriter writer)
            {
                writer.Write(Type);
                if (Type == NVarCharType)
                {
                    writer.Write((ushort)Length);
                    writer.Write(Collation);
                    return;
                }
                writer.Write((byte)Length);
                if (Type == DecimalNType)
                {
                    writer.Write(Precision);
                    writer.Write(Scale);
                }
            }

            public void WriteValue(BinaryWriter writer, object? value)
            {
                if (Type == NVarCharType)
                {
                    var bytes = value == null ? null : Encoding.Unicode.GetBytes(System.Convert.ToString(value, CultureInfo.InvariantCulture)!);
                    if (Length != 0xFFFF)
                    {
                        writer.Write((ushort)(bytes?.Length ?? 0xFFFF));
                        writer.Write(bytes ?? Array.Empty<byte>());
                        return;
                    }
                    writer.Write(bytes == null ? ulong.MaxValue : (ulong)bytes.Length);
                    if (bytes != null)
                    {
                        if (bytes.Length > 0)
                        {
                            writer.Write(bytes.Length);
                            writer.Write(bytes);
                        }
                        writer.Write(0);
                    }
                    return;
                }
                if (value == null)
                {
                    writer.Write((byte)0);
                    return;
                }
                writer.Write((byte)Length);
                if (Type == IntNType)
                {
                    writer.Write(System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
                }
                else if (Type == BitNType)
                {
                    writer.Write((byte)(System.Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0 ? 1 : 0));
                }
                else
                {
                    var number = Math.Round(System.Convert.ToDecimal(value, CultureInfo.InvariantCulture), Scale);
                    writer.Write((byte)(number < 0 ? 0 : 1));
                    var magnitude = decimal.GetBits(decimal.Truncate(Math.Abs(number) * (decimal)Math.Pow(10, Scale)));
                    var digits = new byte[16];
                    for (var i = 0; i < 3; i++)
                    {
                        BinaryPrimitives.WriteInt32LittleEndian(digits.AsSpan(i * 4), magnitude[i]);
                    }
                    writer.Write(digits, 0, Length - 1);
                }
            }
        }
    }
}
