// Stand-in for Microsoft SQL Server, which can't be had on this machine.
// It speaks the part of TDS 7.4 that System.Data.SqlClient sends here (pre-login, login, SQL batches,
// sp_executesql with string parameters, begin / commit / rollback) and runs each statement on SQLite:
// one database file a catalog, <folder>/<Initial Catalog>.db, made from the schema file when it is new.
// Usage: dotnet SqlServer.dll <port> <folder> <schema.sql>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

class Program
{
	static void Main(string[] args)
	{
		var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
		listener.Start();
		while (true)
		{
			var client = listener.AcceptTcpClient();
			new Thread(() => new Session(client, args[1], args[2]).Run()) { IsBackground = true }.Start();
		}
	}
}

class Session
{
	const RegexOptions I = RegexOptions.IgnoreCase;
	// the T-SQL of the project's statements, rewritten for SQLite
	static readonly (Regex, string)[] TSql =
	{
		(new Regex(@"\bN'"), "'"),
		(new Regex(@"'\s*\+"), "'||"),
		(new Regex(@"\+\s*'"), "||'"),
		(new Regex(@"\bisnull\s*\(", I), "ifnull("),
		(new Regex(@"\bdatediff\s*\(\s*(\w+)\s*,", I), "datediff('$1',"),
		(new Regex(@"\b(\w+)\s*=\s*(sum\([^()]*\))", I), "$2 as $1"),
		(new Regex(@"(^|;)\s*delete\s+(?!from\s)", I), "$1delete from "),
		(new Regex(@"\bselect\s+top\s+(\d+)\s+([^;]*)", I), "select $2 limit $1"),
	};
	static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
	static readonly object Creating = new object();

	readonly TcpClient client;
	readonly Stream net;
	readonly string folder, schema;
	readonly MemoryStream reply = new MemoryStream();
	readonly BinaryWriter w;
	SqliteConnection db;
	bool inTran;
	long tranId;
	byte packetId;

	public Session(TcpClient client, string folder, string schema)
	{
		this.client = client;
		this.folder = folder;
		this.schema = schema;
		net = client.GetStream();
		w = new BinaryWriter(reply);
	}

	public void Run()
	{
		try
		{
			while (true)
			{
				var msg = new MemoryStream();
				byte type, status;
				do
				{
					byte[] head = ReadExact(8);
					type = head[0];
					status = head[1];
					// a pooled connection's next request: roll back what its last user left open
					if (msg.Length == 0 && (status & 0x08) != 0 && inTran) EndTransaction("ROLLBACK");
					msg.Write(ReadExact((head[2] << 8 | head[3]) - 8));
				} while ((status & 1) == 0);
				try
				{
					Handle(type, new BinaryReader(new MemoryStream(msg.ToArray())));
				}
				catch (Exception ex) when (ex is not IOException)
				{
					Error(ex.Message);
				}
				Send();
			}
		}
		catch (IOException)
		{
		}
		finally
		{
			if (db != null)
			{
				if (inTran) EndTransaction("ROLLBACK");
				db.Dispose();
			}
			client.Close();
		}
	}

	byte[] ReadExact(int n)
	{
		var b = new byte[n];
		for (int at = 0, got; at < n; at += got)
			if ((got = net.Read(b, at, n - at)) == 0) throw new IOException("closed");
		return b;
	}

	void Handle(byte type, BinaryReader r)
	{
		switch (type)
		{
			case 0x12: // PRELOGIN: VERSION, ENCRYPTION not supported, INSTOPT, THREADID, MARS off
				w.Write(new byte[] { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2, 0, 0 });
				break;
			case 0x10:
				Login(r.ReadBytes((int)r.BaseStream.Length));
				break;
			case 0x01: // SQL batch
				SkipHeaders(r);
				Execute(Encoding.Unicode.GetString(r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position))), new Dictionary<string, string>());
				break;
			case 0x03:
				Rpc(r);
				break;
			case 0x0E:
				Transaction(r);
				break;
			default:
				throw new NotSupportedException("TDS message type " + type);
		}
	}

	void Login(byte[] b)
	{
		// Only the catalog is taken from the login record, and user name and password are never
		// checked, so any login succeeds where SQL Server would refuse bad credentials.
		string catalog = Encoding.Unicode.GetString(b, b[68] | b[69] << 8, 2 * (b[70] | b[71] << 8));
		string file = Path.Combine(folder, catalog + ".db");
		lock (Creating)
		{
			bool isNew = !File.Exists(file);
			db = new SqliteConnection("Data Source=" + file + ";Default Timeout=30");
			db.Open();
			// The unit argument is ignored and every call counts days, whereas SQL Server's
			// datediff honors month, hour and its other units.
			db.CreateFunction("datediff", (string unit, string from, string to) => from == null || to == null ? (long?)null : (long)(Day(to) - Day(from)).TotalDays);
			if (isNew)
			{
				Command("PRAGMA journal_mode=WAL").ExecuteNonQuery();
				Command(Translate(File.ReadAllText(schema))).ExecuteNonQuery();
			}
		}
		Token(0xAD, t =>
		{
			t.Write(new byte[] { 1, 0x74, 0, 0, 4 });
			BVarChar(t, "SqlServer");
			t.Write(new byte[] { 16, 0, 0, 0 });
		});
		EnvChange(7, Collation, new byte[0]);
		Done(0, 0, 0);
	}

	// datediff(day, ...) counts the day boundaries crossed; the project asks for no other unit
	static DateTime Day(string s) => DateTime.Parse(s, CultureInfo.InvariantCulture).Date;

	static void SkipHeaders(BinaryReader r) => r.ReadBytes(r.ReadInt32() - 4);

	void Rpc(BinaryReader r)
	{
		SkipHeaders(r);
		int nameLength = r.ReadUInt16();
		if (nameLength == 0xFFFF) r.ReadUInt16(); // proc id: sp_executesql
		else throw new NotSupportedException("stored procedure " + Encoding.Unicode.GetString(r.ReadBytes(2 * nameLength)));
		r.ReadUInt16(); // option flags
		string sql = null;
		var parameters = new Dictionary<string, string>();
		for (int i = 0; r.BaseStream.Position < r.BaseStream.Length; i++)
		{
			string name = Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadByte()));
			r.ReadByte(); // status
			string value = ReadNVarChar(r);
			if (i == 0) sql = value; // the statement; then its declarations, then the values
			else if (i > 1) parameters[name] = value;
		}
		Execute(sql, parameters);
	}

	static string ReadNVarChar(BinaryReader r)
	{
		if (r.ReadByte() != 0xE7) throw new NotSupportedException("only NVARCHAR parameters");
		int max = r.ReadUInt16();
		r.ReadBytes(5); // collation
		if (max != 0xFFFF)
		{
			int n = r.ReadUInt16();
			return n == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(n));
		}
		if (r.ReadUInt64() == ulong.MaxValue) return null;
		var s = new MemoryStream();
		for (int n; (n = r.ReadInt32()) != 0;) s.Write(r.ReadBytes(n));
		return Encoding.Unicode.GetString(s.ToArray());
	}

	void Transaction(BinaryReader r)
	{
		SkipHeaders(r);
		int request = r.ReadUInt16(); // 5 begin, 7 commit, 8 rollback
		if (request == 5)
		{
			Command("BEGIN").ExecuteNonQuery();
			inTran = true;
			EnvChange(8, BitConverter.GetBytes(++tranId), new byte[0]);
		}
		else
		{
			EndTransaction(request == 7 ? "COMMIT" : "ROLLBACK");
			EnvChange(request == 7 ? 9 : 10, new byte[0], BitConverter.GetBytes(tranId));
		}
		Done(0, 0, 0);
	}

	void EndTransaction(string sql)
	{
		inTran = false;
		Command(sql).ExecuteNonQuery();
	}

	SqliteCommand Command(string sql)
	{
		var command = db.CreateCommand();
		command.CommandText = sql;
		return command;
	}

	static string Translate(string sql)
	{
		foreach (var (pattern, replacement) in TSql) sql = pattern.Replace(sql, replacement);
		return sql;
	}

	void Execute(string sql, Dictionary<string, string> parameters)
	{
		using var command = Command(Translate(sql));
		foreach (var p in parameters) command.Parameters.AddWithValue(p.Key, (object)p.Value ?? DBNull.Value);
		using var r = command.ExecuteReader();
		do
		{
			if (r.FieldCount == 0) continue;
			var rows = new List<object[]>();
			while (r.Read())
			{
				var row = new object[r.FieldCount];
				r.GetValues(row);
				rows.Add(row);
			}
			ResultSet(r, rows);
		} while (r.NextResult());
		Done(r.RecordsAffected >= 0 ? 0x10 : 0, 0, Math.Max(r.RecordsAffected, 0));
	}

	// columns typed from their values: integers as BIGINT, numbers as FLOAT, the rest as NVARCHAR
	void ResultSet(SqliteDataReader r, List<object[]> rows)
	{
		var types = new byte[r.FieldCount];
		w.Write((byte)0x81);
		w.Write((ushort)types.Length);
		for (int c = 0; c < types.Length; c++)
		{
			bool integers = true, numbers = true;
			foreach (var row in rows)
			{
				if (row[c] is DBNull) continue;
				integers &= row[c] is long;
				numbers &= row[c] is long || row[c] is double;
			}
			// Types come from the values, not from a schema as in SQL Server. A column with no
			// rows or only nulls goes out as BIGINT, and a column mixing integers with text goes
			// out as NVARCHAR.
			types[c] = integers ? (byte)0x26 : numbers ? (byte)0x6D : (byte)0xE7;
			w.Write(0); // user type
			w.Write((ushort)1); // nullable
			w.Write(types[c]);
			if (types[c] == 0xE7)
			{
				w.Write((ushort)8000);
				w.Write(Collation);
			}
			else w.Write((byte)8);
			BVarChar(w, r.GetName(c));
		}
		foreach (var row in rows)
		{
			w.Write((byte)0xD1);
			for (int c = 0; c < types.Length; c++)
			{
				object v = row[c];
				if (types[c] == 0xE7)
				{
					byte[] text = v is DBNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
					w.Write((ushort)(text == null ? 0xFFFF : text.Length));
					if (text != null) w.Write(text);
				}
				else if (v is DBNull) w.Write((byte)0);
				else
				{
					w.Write((byte)8);
					if (types[c] == 0x26) w.Write((long)v);
					else w.Write(Convert.ToDouble(v));
				}
			}
		}
		Done(0x11, 0xC1, rows.Count); // more results follow; a select's count
	}

	void Error(string message)
	{
		Token(0xAA, t =>
		{
			// Every failure is reported as error 50000, class 16, carrying the SQLite message,
			// whereas SQL Server sends its own error number and severity.
			t.Write(50000);
			t.Write(new byte[] { 1, 16 }); // state, class
			t.Write((ushort)message.Length);
			t.Write(Encoding.Unicode.GetBytes(message));
			t.Write(new byte[] { 0, 0 }); // server, procedure
			t.Write(0);
		});
		Done(2, 0, 0);
	}

	void Done(int status, int command, long count)
	{
		w.Write((byte)0xFD);
		w.Write((ushort)status);
		w.Write((ushort)command);
		w.Write(count);
	}

	void EnvChange(int type, byte[] newValue, byte[] oldValue)
	{
		Token(0xE3, t =>
		{
			t.Write((byte)type);
			t.Write((byte)newValue.Length);
			t.Write(newValue);
			t.Write((byte)oldValue.Length);
			t.Write(oldValue);
		});
	}

	void Token(byte token, Action<BinaryWriter> body)
	{
		var data = new MemoryStream();
		body(new BinaryWriter(data));
		w.Write(token);
		w.Write((ushort)data.Length);
		w.Write(data.ToArray());
	}

	static void BVarChar(BinaryWriter t, string s)
	{
		t.Write((byte)s.Length);
		t.Write(Encoding.Unicode.GetBytes(s));
	}

	void Send()
	{
		byte[] data = reply.ToArray();
		reply.SetLength(0);
		for (int at = 0; ; at += 4088)
		{
			int n = Math.Min(4088, data.Length - at);
			bool last = at + n == data.Length;
			net.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, ++packetId, 0 });
			net.Write(data, at, n);
			if (last) break;
		}
	}
}
