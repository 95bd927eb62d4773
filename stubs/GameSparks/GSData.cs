// Stand-in for the GameSparks SDK's GameSparks.Core.GSData and GSRequestData (the SDK is not to be had): parsed JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
    /// <summary>A JSON object: objects are Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, numbers long or double.</summary>
    public class GSData
    {
        public GSData(string json) : this((Dictionary<string, object>)Parse(json)) { }

        public GSData(Dictionary<string, object> data) { BaseData = data; }

        public Dictionary<string, object> BaseData { get; }

        public string JSON => JsonConvert.SerializeObject(BaseData);

        public bool ContainsKey(string key) => BaseData.ContainsKey(key);

        public string GetString(string key) => Get(key) as string;

        public int? GetInt(string key) => IsNumber(Get(key)) ? Convert.ToInt32(Get(key)) : null;

        public long? GetLong(string key) => IsNumber(Get(key)) ? Convert.ToInt64(Get(key)) : null;

        public float? GetFloat(string key) => IsNumber(Get(key)) ? Convert.ToSingle(Get(key)) : null;

        public GSData GetGSData(string key) => Get(key) is Dictionary<string, object> data ? new GSData(data) : null;

        public List<GSData> GetGSDataList(string key) =>
            (Get(key) as List<object>)?.OfType<Dictionary<string, object>>().Select(d => new GSData(d)).ToList();

        public List<string> GetStringList(string key) => (Get(key) as List<object>)?.Select(o => o?.ToString()).ToList();

        public override string ToString() => JSON;

        object Get(string key) => BaseData.TryGetValue(key, out object value) ? value : null;

        static bool IsNumber(object value) => value is long || value is double;

        /// <summary>JSON text to plain values (dates stay strings).</summary>
        static object Parse(string json) => Plain(JsonConvert.DeserializeObject<JToken>(json, Settings));

        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        static object Plain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object: return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JTokenType.Array: return token.Select(Plain).ToList();
                case JTokenType.Integer: return token.Value<long>();
                case JTokenType.Float: return token.Value<double>();
                case JTokenType.Null: return null;
                default: return ((JValue)token).Value;
            }
        }
    }

    /// <summary>Data that the game puts into a request (its script data).</summary>
    public class GSRequestData : GSData
    {
        public GSRequestData(string json) : base(json) { }
    }
}
