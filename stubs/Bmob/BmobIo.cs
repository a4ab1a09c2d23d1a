// Stands in for the Bmob SDK and its server: queries, table objects and their fields.
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace cn.bmob.io
{
    public class BmobQuery
    {
        internal Dictionary<string, JsonNode> where = new Dictionary<string, JsonNode>();
        internal string order;
        internal int limit = int.MaxValue;

        public void WhereEqualTo(string field, object value)
        {
            where[field] = JsonSerializer.SerializeToNode(value);
        }

        public void Limit(int n)
        {
            limit = n;
        }

        public void OrderByDescending(string field)
        {
            order = field;
        }
    }

    public class BmobTable
    {
        public string objectId { get; set; }

        public virtual void readFields(BmobInput input)
        {
            objectId = input.getString("objectId");
        }

        public virtual void write(BmobOutput output, bool all)
        {
        }
    }

    public class BmobInput
    {
        JsonObject row;

        internal BmobInput(JsonObject row)
        {
            this.row = row;
        }

        public string getString(string field)
        {
            return (string)row[field];
        }

        // null where the row has no such field
        public BmobInt getInt(string field)
        {
            return row[field] is null ? null : (int)row[field];
        }
    }

    public class BmobOutput
    {
        internal Dictionary<string, JsonNode> fields = new Dictionary<string, JsonNode>();

        // A null value is not written
        public void Put(string field, object value)
        {
            if (value != null)
            {
                fields[field] = JsonSerializer.SerializeToNode(value is BmobInt n ? n.value : value);
            }
        }
    }

    public class BmobInt
    {
        internal int value;

        public static implicit operator BmobInt(int value)
        {
            return new BmobInt { value = value };
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
