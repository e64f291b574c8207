// Plain stand-in for the VARIO SQL Server, the remote SQL Server Express instance VARIOSQLEXPRESS
// that ImageHandling.hideStudy reaches through SqlClient. It is no SQL Server: it speaks only the
// part of TDS that this client uses (the SQL Browser's instance lookup on UDP 1434, pre-login
// without encryption, a login that it accepts whatever the user, and sp_executesql calls with
// NVARCHAR parameters), runs each statement with its parameters against a SQLite file that holds
// tblStudies (StudyUID, FkeyStatusID), and answers with the real count of rows changed.
// Start: mono VarioServer.exe <SQLite file> [TCP port, 1433]; it listens on 127.0.0.1 only.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace VarioServer
{
    static class Program
    {
        const string Instance = "VARIOSQLEXPRESS";
        static string connectionString;

        static void Main(string[] args)
        {
            connectionString = "Data Source=" + args[0];
            int port = args.Length > 1 ? int.Parse(args[1]) : 1433;
            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                new SqliteCommand("CREATE TABLE IF NOT EXISTS tblStudies (StudyUID TEXT, FkeyStatusID INTEGER)", connection).ExecuteNonQuery();
            }
            new Thread(() => AnswerInstanceLookups(port)) { IsBackground = true }.Start();
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("VARIO SQL Server stand-in: " + Instance + " on 127.0.0.1:" + port + ", data in " + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>SQL Browser: a lookup of the instance is answered with the TCP port.</summary>
        static void AnswerInstanceLookups(int port)
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434)))
            {
                byte[] text = Encoding.ASCII.GetBytes("ServerName;VARIO;InstanceName;" + Instance + ";IsClustered;No;Version;15.0.2000.5;tcp;" + port + ";;");
                var reply = new MemoryStream();
                reply.WriteByte(0x05);
                reply.Write(BitConverter.GetBytes((ushort)text.Length), 0, 2);
                reply.Write(text, 0, text.Length);
                while (true)
                {
                    var sender = new IPEndPoint(IPAddress.Any, 0);
                    byte[] request = udp.Receive(ref sender);
                    if (request.Length > 0 && request[0] == 0x04)
                        udp.Send(reply.ToArray(), (int)reply.Length, sender);
                }
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        var reply = new MemoryStream();
                        switch (type)
                        {
                            case 0x12: // PRELOGIN: ENCRYPTION at offset 6, length 1, value 2 (not supported)
                                reply.Write(new byte[] { 0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02 }, 0, 7);
                                break;
                            case 0x10: // LOGIN7: the collation, LOGINACK and DONE
                                WriteToken(reply, 0xE3, new byte[] { 0x07, 0x05, 0x09, 0x04, 0xD0, 0x00, 0x34, 0x00 });
                                var ack = new MemoryStream();
                                ack.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 }, 0, 5);
                                WriteBVarChar(ack, "VARIO stand-in");
                                ack.Write(new byte[] { 15, 0, 0, 0 }, 0, 4);
                                WriteToken(reply, 0xAD, ack.ToArray());
                                WriteDone(reply, 0x0000, 0);
                                break;
                            case 0x03: // RPC
                                try
                                {
                                    WriteDone(reply, 0x0010, Execute(message));
                                }
                                catch (Exception e)
                                {
                                    WriteError(reply, e.Message);
                                }
                                break;
                            default:
                                WriteError(reply, "The VARIO stand-in does not take TDS messages of type " + type + ".");
                                break;
                        }
                        WritePacket(stream, reply.ToArray());
                    }
                }
                catch (IOException)
                {
                    // the client went away
                }
            }
        }

        /// <summary>One message, made of packets up to the one whose status has end of message.</summary>
        static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header, 8))
                    return null;
                type = header[0];
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, data, data.Length))
                    return null;
                message.Write(data, 0, data.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0)
                    return false;
            return true;
        }

        /// <summary>
        /// sp_executesql: the statement, the declarations, then the named parameters, all NVARCHAR.
        /// The statement runs against the SQLite file; the answer is the count of rows changed.
        /// </summary>
        static int Execute(byte[] message)
        {
            var reader = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            reader.BaseStream.Position = reader.ReadInt32(); // ALL_HEADERS
            if (reader.ReadUInt16() != 0xFFFF || reader.ReadUInt16() != 10)
                throw new NotSupportedException("The VARIO stand-in runs only sp_executesql.");
            reader.ReadUInt16(); // option flags
            using (var connection = new SqliteConnection(connectionString))
            using (var command = new SqliteCommand(connection))
            {
                for (int i = 0; reader.BaseStream.Position < message.Length; i++)
                {
                    string name = new string(reader.ReadChars(reader.ReadByte()));
                    reader.ReadByte(); // status
                    if (reader.ReadByte() != 0xE7)
                        throw new NotSupportedException("The VARIO stand-in takes only NVARCHAR parameters.");
                    ushort maxLength = reader.ReadUInt16();
                    reader.ReadBytes(5); // collation
                    string value = maxLength == 0xFFFF ? ReadPlp(reader) : ReadText(reader, reader.ReadUInt16(), 0xFFFF);
                    if (i == 0)
                        command.CommandText = value;
                    else if (i > 1)
                        command.Parameters.Add(new SqliteParameter(name, value));
                }
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        static string ReadPlp(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue)
                return null;
            var text = new StringBuilder();
            for (uint chunk; (chunk = reader.ReadUInt32()) > 0;)
                text.Append(ReadText(reader, chunk, uint.MaxValue));
            return text.ToString();
        }

        static string ReadText(BinaryReader reader, uint length, uint nullLength)
        {
            return length == nullLength ? null : Encoding.Unicode.GetString(reader.ReadBytes((int)length));
        }

        static void WriteToken(MemoryStream reply, byte token, byte[] data)
        {
            reply.WriteByte(token);
            reply.Write(BitConverter.GetBytes((ushort)data.Length), 0, 2);
            reply.Write(data, 0, data.Length);
        }

        static void WriteBVarChar(MemoryStream stream, string text)
        {
            stream.WriteByte((byte)text.Length);
            stream.Write(Encoding.Unicode.GetBytes(text), 0, text.Length * 2);
        }

        static void WriteDone(MemoryStream reply, ushort status, long rowCount)
        {
            reply.WriteByte(0xFD);
            reply.Write(BitConverter.GetBytes(status), 0, 2);
            reply.Write(new byte[2], 0, 2);
            reply.Write(BitConverter.GetBytes(rowCount), 0, 8);
        }

        /// <summary>An ERROR token and a DONE with its error bit: the client throws a SqlException.</summary>
        static void WriteError(MemoryStream reply, string text)
        {
            var error = new MemoryStream();
            error.Write(BitConverter.GetBytes(50000), 0, 4); // number
            error.Write(new byte[] { 1, 16 }, 0, 2); // state, class
            error.Write(BitConverter.GetBytes((ushort)text.Length), 0, 2);
            error.Write(Encoding.Unicode.GetBytes(text), 0, text.Length * 2);
            WriteBVarChar(error, "VARIO");
            WriteBVarChar(error, "");
            error.Write(BitConverter.GetBytes(1), 0, 4); // line
            WriteToken(reply, 0xAA, error.ToArray());
            WriteDone(reply, 0x0002, 0);
        }

        static void WritePacket(Stream stream, byte[] data)
        {
            int length = data.Length + 8;
            byte[] header = { 0x04, 0x01, (byte)(length >> 8), (byte)length, 0, 0, 1, 0 };
            stream.Write(header, 0, 8);
            stream.Write(data, 0, data.Length);
        }
    }
}
