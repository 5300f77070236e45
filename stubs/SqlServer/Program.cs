// Stand-in for Microsoft SQL Server (cannot be had here). Listens on 127.0.0.1 and speaks the part of TDS
// that System.Data.SqlClient uses (PRELOGIN, LOGIN7, SQLBatch, RPC sp_executesql), handing every statement
// on to MariaDB through MySqlConnector. A batch "exec NAME args" runs as "call NAME(args)"; nothing else is
// translated. Every result column goes back as NVARCHAR(MAX). Arguments: port, MariaDB connection string.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MySqlConnector;

namespace SqlServer
{
    static class Program
    {
        static readonly byte[] Kollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static string mariadb;

        static void Main(string[] args)
        {
            mariadb = args[1];
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Verbindung(client)) { IsBackground = true }.Start();
            }
        }

        static void Verbindung(TcpClient client)
        {
            using (client)
            using (NetworkStream netz = client.GetStream())
            using (MySqlConnection db = new MySqlConnection(mariadb))
            {
                db.Open();
                byte typ;
                for (byte[] daten; (daten = Lesen(netz, out typ)) != null; )
                {
                    MemoryStream antwort = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(antwort);
                    if (typ == 0x12)
                        w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2 });  // VERSION, ENCRYPTION = NOT_SUP
                    else if (typ == 0x10)
                        Login(w);
                    else if (typ == 0x01)
                        Ausfuehren(w, db, Encoding.Unicode.GetString(daten, BitConverter.ToInt32(daten, 0), daten.Length - BitConverter.ToInt32(daten, 0)), new List<MySqlParameter>());
                    else if (typ == 0x03)
                        Rpc(w, db, new BinaryReader(new MemoryStream(daten)));
                    else
                        continue;
                    Senden(netz, antwort.ToArray());
                }
            }
        }

        // One message: packets up to the one whose status has the end-of-message bit.
        static byte[] Lesen(Stream netz, out byte typ)
        {
            MemoryStream nachricht = new MemoryStream();
            byte[] kopf = new byte[8];
            typ = 0;
            do
            {
                if (!Voll(netz, kopf))
                    return null;
                typ = kopf[0];
                byte[] teil = new byte[(kopf[2] << 8 | kopf[3]) - 8];
                if (!Voll(netz, teil))
                    return null;
                nachricht.Write(teil, 0, teil.Length);
            } while ((kopf[1] & 1) == 0);
            return nachricht.ToArray();
        }

        static bool Voll(Stream netz, byte[] puffer)
        {
            for (int n = 0, r; n < puffer.Length; n += r)
                if ((r = netz.Read(puffer, n, puffer.Length - n)) == 0)
                    return false;
            return true;
        }

        static void Senden(Stream netz, byte[] daten)
        {
            int pos = 0;
            byte nr = 1;
            do
            {
                // Every reply is cut into 4096-byte packets, whatever packet size the client asked
                // for.
                int n = Math.Min(4088, daten.Length - pos);
                byte[] paket = new byte[n + 8];
                paket[0] = 4;
                paket[1] = (byte)(pos + n == daten.Length ? 1 : 0);
                paket[2] = (byte)((n + 8) >> 8);
                paket[3] = (byte)(n + 8);
                paket[6] = nr++;
                Array.Copy(daten, pos, paket, 8, n);
                netz.Write(paket, 0, paket.Length);
                pos += n;
            } while (pos < daten.Length);
        }

        static void Login(BinaryWriter w)
        {
            const string name = "SqlServer stand-in";
            w.Write(new byte[] { 0xE3, 8, 0, 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 });  // ENVCHANGE: collation
            w.Write(new byte[] { 0xAD, (byte)(10 + name.Length * 2), 0, 1, 0x74, 0, 0, 4 });  // LOGINACK, TDS 7.4
            BVarchar(w, name);
            w.Write(new byte[] { 15, 0, 0, 0 });
            Done(w, 0, 0);
        }

        // sp_executesql: the statement, the parameter declarations, then the named values.
        static void Rpc(BinaryWriter w, MySqlConnection db, BinaryReader r)
        {
            r.BaseStream.Position = r.ReadInt32();
            ushort name = r.ReadUInt16();
            r.ReadBytes(name == 0xFFFF ? 2 : name * 2);
            r.ReadUInt16();
            string sql = null;
            List<MySqlParameter> parameter = new List<MySqlParameter>();
            for (int i = 0; r.BaseStream.Position < r.BaseStream.Length; i++)
            {
                string pname = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                object wert = Wert(r);
                if (i == 0)
                    sql = (string)wert;
                else if (i > 1)
                    parameter.Add(new MySqlParameter(pname, wert ?? DBNull.Value));
            }
            Ausfuehren(w, db, sql, parameter);
        }

        // INTN, or NVARCHAR (PLP when its maximum length is MAX).
        static object Wert(BinaryReader r)
        {
            // Only INTN and NVARCHAR parameters are understood. A parameter of any other type is
            // read as if it had the NVARCHAR layout.
            if (r.ReadByte() == 0x26)
            {
                r.ReadByte();
                switch (r.ReadByte())
                {
                    case 0: return null;
                    case 1: return r.ReadByte();
                    case 2: return r.ReadInt16();
                    case 4: return r.ReadInt32();
                    default: return r.ReadInt64();
                }
            }
            ushort max = r.ReadUInt16();
            r.ReadBytes(5);
            if (max != 0xFFFF)
            {
                ushort n = r.ReadUInt16();
                return n == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(n));
            }
            if (r.ReadUInt64() == ulong.MaxValue)
                return null;
            MemoryStream text = new MemoryStream();
            for (int n; (n = r.ReadInt32()) != 0; )
                text.Write(r.ReadBytes(n), 0, n);
            return Encoding.Unicode.GetString(text.ToArray());
        }

        static void Ausfuehren(BinaryWriter w, MySqlConnection db, string sql, List<MySqlParameter> parameter)
        {
            Match exec = Regex.Match(sql, @"^\s*exec\s+(\w+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (exec.Success)
                sql = "call " + exec.Groups[1].Value + "(" + exec.Groups[2].Value + ")";
            try
            {
                MySqlCommand cmd = new MySqlCommand(sql, db);
                cmd.Parameters.AddRange(parameter.ToArray());
                using (MySqlDataReader r = cmd.ExecuteReader())
                    do
                    {
                        long zeilen = 0;
                        if (r.FieldCount > 0)
                        {
                            w.Write((byte)0x81);  // COLMETADATA
                            w.Write((ushort)r.FieldCount);
                            for (int i = 0; i < r.FieldCount; i++)
                            {
                                w.Write(0);
                                w.Write((ushort)1);
                                // Unlike SQL Server, every column type here is NVARCHAR(MAX), with
                                // values written as invariant-culture text, so a DataTable filled
                                // from this reply has only string columns.
                                w.Write((byte)0xE7);
                                w.Write((ushort)0xFFFF);
                                w.Write(Kollation);
                                BVarchar(w, r.GetName(i));
                            }
                            for (; r.Read(); zeilen++)
                            {
                                w.Write((byte)0xD1);  // ROW
                                for (int i = 0; i < r.FieldCount; i++)
                                    Plp(w, r.IsDBNull(i) ? null : Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture));
                            }
                        }
                        else
                            zeilen = Math.Max(r.RecordsAffected, 0);
                        Done(w, 0x11, zeilen);
                    } while (r.NextResult());
                Done(w, 0, 0);
            }
            catch (Exception e)
            {
                w.Write((byte)0xAA);  // ERROR, class 16
                w.Write((ushort)(14 + e.Message.Length * 2));
                // The error number is MariaDB's, or 50000 for any other exception, never SQL
                // Server's own. The severity class is always 16.
                w.Write((e as MySqlException)?.Number ?? 50000);
                w.Write(new byte[] { 1, 16 });
                w.Write((ushort)e.Message.Length);
                w.Write(Encoding.Unicode.GetBytes(e.Message));
                w.Write(new byte[6]);
                Done(w, 2, 0);
            }
        }

        static void Plp(BinaryWriter w, string wert)
        {
            if (wert == null)
            {
                w.Write(ulong.MaxValue);
                return;
            }
            byte[] b = Encoding.Unicode.GetBytes(wert);
            w.Write((ulong)b.Length);
            if (b.Length > 0)
            {
                w.Write(b.Length);
                w.Write(b);
            }
            w.Write(0);
        }

        static void BVarchar(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        static void Done(BinaryWriter w, ushort status, long zeilen)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(zeilen);
        }
    }
}
