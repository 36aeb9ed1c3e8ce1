// Stand-in for the app server's database side: Photon WebRPC methods and webhooks on a SQLite file.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebService
{
    public sealed partial class WebServer
    {
        private readonly object dbLock = new object();

        private SqliteConnection Open()
        {
            var c = new SqliteConnection($"Data Source={DatabasePath};Pooling=False");
            c.Open();
            return c;
        }

        /// <summary>Creates the database from data/schema.sql and data/seed.sql when the file is absent.</summary>
        private void InitDatabase()
        {
            if (File.Exists(DatabasePath))
            {
                return;
            }
            using var c = Open();
            using var tx = c.BeginTransaction();
            foreach (string file in new[] { "schema.sql", "seed.sql" })
            {
                Exec(c, File.ReadAllText(Path.Combine(dataDir, file)));
            }
            tx.Commit();
        }

        private static object Exec(SqliteConnection c, string sql, params object[] args)
        {
            using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
            {
                cmd.Parameters.AddWithValue("$" + i, args[i] ?? DBNull.Value);
            }
            return cmd.ExecuteScalar();
        }

        private T Db<T>(Func<SqliteConnection, T> work)
        {
            lock (dbLock)
            {
                using var c = Open();
                return work(c);
            }
        }

        private int UserId(string email, string username)
        {
            return Db(c => Convert.ToInt32(Exec(c,
                "INSERT INTO users (email, username, lastLogin) VALUES ($0, $1, $2) " +
                "ON CONFLICT(email) DO UPDATE SET username = excluded.username, lastLogin = excluded.lastLogin; " +
                "SELECT id FROM users WHERE email = $0;", email, username, DateTime.UtcNow.ToString("o"))));
        }

        /// <summary>Photon WebRPC: {ResultCode, Message, Data}; Data echoes requestId.</summary>
        private Reply WebRpc(string name, NameValueCollection p, JObject json)
        {
            var data = new JObject { ["requestId"] = (int?)json["requestId"] ?? 0 };
            string sede = p["sede"];
            switch (name.ToLowerInvariant())
            {
                case "sqlexecute":
                    try
                    {
                        data["result"] = Db(c => RunSql(c, p["sqlQuery"] ?? "", json["parameters"] as JObject));
                    }
                    catch (SqliteException e)
                    {
                        return Result(2, data, e.Message);
                    }
                    break;
                case "enternewroom":
                    int.TryParse(p["userid"], out int user);
                    Db(c => Exec(c, "INSERT INTO entries (userId, sede, prefix, time) VALUES ($0, $1, $2, $3);",
                        user, sede, p["prefix"], DateTime.UtcNow.ToString("o")));
                    break;
                case "updatebrushes":
                    var strokes = json["data"] is JArray a ? a : new JArray(json["data"]);
                    Db(c => strokes.Select(s => Exec(c, "INSERT INTO brushes (sede, data) VALUES ($0, $1);",
                        sede, s.Type == JTokenType.String ? (string)s : s.ToString(Formatting.None))).Count());
                    data["sede"] = sede;
                    break;
                case "getbrushesfromsede":
                    var rows = Db(c =>
                    {
                        var list = new List<string>();
                        using var cmd = c.CreateCommand();
                        cmd.CommandText = "SELECT data FROM brushes WHERE sede = $0 ORDER BY id;";
                        cmd.Parameters.AddWithValue("$0", sede ?? "");
                        using var r = cmd.ExecuteReader();
                        while (r.Read())
                        {
                            list.Add(r.GetString(0));
                        }
                        return list;
                    });
                    data["sede"] = sede;
                    data["data"] = "[" + string.Join(",", rows) + "]";
                    break;
                case "clearbrushes":
                    Db(c => Exec(c, "DELETE FROM brushes WHERE sede = $0;", sede));
                    data["sede"] = sede;
                    break;
            }
            return Result(0, data);
        }

        /// <summary>
        /// Runs each ';'-separated statement; per statement: false (no row), the row as column → value (one row),
        /// or row number → value (one column) / row object (several columns). Named values in parameters are bound.
        /// </summary>
        private static JArray RunSql(SqliteConnection c, string sql, JObject parameters)
        {
            var result = new JArray();
            using var tx = c.BeginTransaction();
            foreach (string statement in SplitSql(sql))
            {
                using var cmd = c.CreateCommand();
                cmd.CommandText = statement;
                foreach (var v in parameters?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    cmd.Parameters.AddWithValue(v.Name, (v.Value as JValue)?.Value ?? DBNull.Value);
                }
                using var r = cmd.ExecuteReader();
                var rows = new List<JObject>();
                while (r.Read())
                {
                    var row = new JObject();
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        row[r.GetName(i)] = r.IsDBNull(i) ? JValue.CreateNull() : JToken.FromObject(r.GetValue(i));
                    }
                    rows.Add(row);
                }
                if (rows.Count <= 1)
                {
                    result.Add(rows.Count == 0 ? new JValue(false) : rows[0]);
                    continue;
                }
                var table = new JObject();
                for (int k = 0; k < rows.Count; k++)
                {
                    table[k.ToString()] = rows[k].Count == 1 ? rows[k].Properties().First().Value : rows[k];
                }
                result.Add(table);
            }
            tx.Commit();
            return result;
        }

        private static IEnumerable<string> SplitSql(string sql)
        {
            var sb = new StringBuilder();
            char quote = '\0';
            foreach (char ch in sql + ";")
            {
                if (quote != '\0')
                {
                    quote = ch == quote ? '\0' : quote;
                }
                else if (ch == '\'' || ch == '"')
                {
                    quote = ch;
                }
                else if (ch == ';')
                {
                    if (sb.ToString().Trim().Length > 0)
                    {
                        yield return sb.ToString();
                    }
                    sb.Clear();
                    continue;
                }
                sb.Append(ch);
            }
        }

        /// <summary>Photon webhooks: GameCreate with a ClassroomName property records the room in {prefix}roomList.</summary>
        private Reply Webhook(string name, JObject json)
        {
            var props = json["Properties"] as JObject ?? json["CreateOptions"]?["CustomProperties"] as JObject;
            string className = (string)props?["ClassroomName"];
            if (name == "GameCreate" && className != null && json["GameId"] != null)
            {
                string prefix = (string)props["prefix"] ?? (string)json["prefix"] ?? "vis_";
                if (!Regex.IsMatch(prefix, "^[A-Za-z0-9_]+$"))
                {
                    return Result(2, null, "Bad prefix");
                }
                Db(c => Exec(c,
                    $"CREATE TABLE IF NOT EXISTS {prefix}roomList (name TEXT PRIMARY KEY, className TEXT, activeScene TEXT); " +
                    $"INSERT OR REPLACE INTO {prefix}roomList (name, className, activeScene) VALUES ($0, $1, $2);",
                    (string)json["GameId"], className, (string)props["SceneName"] ?? "MetaClass_Default"));
            }
            return Result(0, null, "OK");
        }
    }
}
