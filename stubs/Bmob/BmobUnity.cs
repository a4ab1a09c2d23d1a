// Stands in for the Bmob SDK and its cloud server: the tables live in one JSON file on this machine,
// read and written on each call. A file that can't be read or written is an unreachable server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using cn.bmob.exception;
using cn.bmob.http;
using cn.bmob.io;
using cn.bmob.response;
using UnityEngine;

namespace cn.bmob.api
{
    public class BmobUnity : MonoBehaviour
    {
        // The file named by BMOB_TABLES, else bmob.json in the working folder: each table's rows by its name
        public static string path = Environment.GetEnvironmentVariable("BMOB_TABLES") ?? "bmob.json";

        // The rows whose fields equal every WhereEqualTo, best first, at most Limit of them
        public void Find<T>(string table, BmobQuery query, BmobCallback<QueryCallbackData<T>> callback) where T : BmobTable, new()
        {
            Call(table, false, callback, rows =>
            {
                IEnumerable<JsonObject> found = rows.Select(r => r.AsObject()).Where(r => query.where.All(w => JsonNode.DeepEquals(r[w.Key], w.Value)));
                if (query.order != null)
                {
                    found = found.OrderBy(r => r[query.order] is null).ThenByDescending(r => r[query.order]?.GetValue<double>());
                }
                List<T> results = new List<T>();
                foreach (JsonObject row in found.Take(query.limit))
                {
                    T obj = new T();
                    obj.readFields(new BmobInput(row));
                    results.Add(obj);
                }
                return new QueryCallbackData<T> { results = results };
            });
        }

        public void Create(string table, BmobTable obj, BmobCallback<CreateCallbackData> callback)
        {
            Call(table, true, callback, rows =>
            {
                JsonObject row = new JsonObject { ["objectId"] = Guid.NewGuid().ToString("N").Substring(0, 10) };
                Write(obj, row, true);
                rows.Add(row);
                return new CreateCallbackData();
            });
        }

        // Writes the object's fields into the row; those it leaves null stay as they are
        public void Update(string table, string objectId, BmobTable obj, BmobCallback<UpdateCallbackData> callback)
        {
            Call(table, true, callback, rows =>
            {
                JsonNode row = rows.FirstOrDefault(r => (string)r["objectId"] == objectId);
                if (row is null)
                {
                    throw new BmobException("no object " + objectId + " in " + table);
                }
                Write(obj, row.AsObject(), false);
                return new UpdateCallbackData();
            });
        }

        static void Write(BmobTable obj, JsonObject row, bool all)
        {
            BmobOutput output = new BmobOutput();
            obj.write(output, all);
            foreach (KeyValuePair<string, JsonNode> field in output.fields)
            {
                row[field.Key] = field.Value;
            }
        }

        // Runs the request on the table's rows, then calls back with its answer or the reason it failed
        static void Call<R>(string table, bool writes, BmobCallback<R> callback, Func<JsonArray, R> request)
        {
            R resp;
            try
            {
                if (!File.Exists(path))
                {
                    File.WriteAllText(path, "{}");
                }
                JsonObject tables = JsonNode.Parse(File.ReadAllText(path)).AsObject();
                JsonArray rows = tables[table] as JsonArray ?? new JsonArray();
                tables[table] = rows;
                resp = request(rows);
                if (writes)
                {
                    File.WriteAllText(path, tables.ToJsonString());
                }
            }
            catch (Exception e)
            {
                callback(default, e as BmobException ?? new BmobException(e.Message));
                return;
            }
            callback(resp, null);
        }
    }
}

namespace cn.bmob.http
{
    public delegate void BmobCallback<T>(T resp, cn.bmob.exception.BmobException exception);
}

namespace cn.bmob.exception
{
    public class BmobException : Exception
    {
        public BmobException(string message) : base(message)
        {
        }
    }
}

namespace cn.bmob.response
{
    public class QueryCallbackData<T>
    {
        public List<T> results;
    }

    public class CreateCallbackData
    {
    }

    public class UpdateCallbackData
    {
    }
}
