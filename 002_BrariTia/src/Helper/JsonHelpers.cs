/*
 * Wraps Json.NET for the app: hand-built JSON from DataTables, typed and dynamic parsing, deep
 * copies and camelCase serialization. ToList, the Dynamic parsers and FromJson (unless told
 * otherwise) catch every exception and return null or a default, while JsonToDataTable and
 * ToObject let parse errors through. The DataTable writers turn every cell into a JSON string,
 * whereas ToList(DataTable) goes through Json.NET's own table format.
 */
using BrariTia.Base;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

#nullable enable
namespace BrariTia.Helper
{
    public static class JsonHelpers
    {
        #region DataTable转Json
        /// <summary>
        /// Writes {"TableName":[{"col":"val",...},...]} with the table and column names inserted
        /// unescaped. For example, one row with a=1 and b as DBNull gives {"T":[{"a":"1","b":""}]}.
        /// </summary>
        public static string DataTableToJson(DataTable dt)
        {
            var jsonBuilder = new StringBuilder();
            jsonBuilder.Append("{\"");
            jsonBuilder.Append(dt.TableName);
            jsonBuilder.Append("\":[");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                jsonBuilder.Append("{");
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    jsonBuilder.Append("\"");
                    jsonBuilder.Append(dt.Columns[j].ColumnName);
                    jsonBuilder.Append("\":");
                    // Every value is written as a quoted, escaped string.
                    jsonBuilder.Append(JsonConvert.ToString(dt.Rows[i][j].ToString()));
                    jsonBuilder.Append(",");
                }
                // Drops the comma after the row's last value.
                jsonBuilder.Remove(jsonBuilder.Length - 1, 1);
                jsonBuilder.Append("},");
            }
            // A trailing comma exists only when there are rows. Without this test the "[" would be
            // removed, and an empty table would give {"T":]}.
            if (dt.Rows.Count > 0)
            {
                jsonBuilder.Remove(jsonBuilder.Length - 1, 1);
            }
            jsonBuilder.Append("]");
            jsonBuilder.Append("}");
            return jsonBuilder.ToString();
        }
        /// <summary>
        /// Uses the same row format as DataTableToJson but returns the bare array, for example []
        /// for an empty table.
        /// </summary>
        public static string DataTableToJson_Array(DataTable dt)
        {
            var jsonBuilder = new StringBuilder();
            jsonBuilder.Append("[");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                jsonBuilder.Append("{");
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    jsonBuilder.Append("\"");
                    jsonBuilder.Append(dt.Columns[j].ColumnName);
                    jsonBuilder.Append("\":");
                    jsonBuilder.Append(JsonConvert.ToString(dt.Rows[i][j].ToString()));
                    jsonBuilder.Append(",");
                }
                jsonBuilder.Remove(jsonBuilder.Length - 1, 1);
                jsonBuilder.Append("},");
            }
            if (dt.Rows.Count > 0)
            {
                jsonBuilder.Remove(jsonBuilder.Length - 1, 1);
            }
            jsonBuilder.Append("]");
            return jsonBuilder.ToString();
        }
        #endregion

        #region Json转DataTable
        public static DataTable? JsonToDataTable(string strJson)
        {
            // An escaped backslash inside a value becomes a forward slash before parsing; other
            // escape sequences are kept.
            strJson = strJson.Replace("\\\\", "/");
            return (DataTable?)JsonConvert.DeserializeObject(strJson, typeof(DataTable));
        }
        /// <summary>
        /// Parses the string as is, unlike JsonToDataTable, so escaped backslashes survive; an
        /// invalid string throws.
        /// </summary>
        public static DataTable? JsonToDataTable2(string strJson)
        {
            return (DataTable?)JsonConvert.DeserializeObject(strJson, typeof(DataTable));
        }
        #endregion


        #region ToJson
        public static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Only the runtime type of o is used: o itself is not filled in, and a null o throws.
        /// </summary>
        public static object? ToObject(string strJson, object o)
        {
            return JsonConvert.DeserializeObject(strJson, o.GetType());
        }
        #endregion

        #region FromJson

        /// <summary>
        /// Never throws on bad JSON and yields default(T) instead, which is null for reference
        /// types and zero for numbers.
        /// </summary>
        public static T? FromJson<T>(string json)
        {
            return FromJson<T>(json, throwOnError: false);
        }

        public static T? FromJson<T>(string json, bool throwOnError)
        {
            return FromJson<T>(json, default(T)!, throwOnError);
        }

        /// <summary>
        /// defaultValue is returned only when parsing throws and throwOnError is false. The bare
        /// throw keeps the original stack trace.
        /// </summary>
        public static T? FromJson<T>(string json, T defaultValue, bool throwOnError)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception)
            {
                if (throwOnError)
                {
                    throw;
                }
                else
                {
                    return defaultValue;
                }
            }
        }
        #endregion

        #region ToList

        /// <summary>
        /// Any parse error is swallowed and yields null, which is the same result as a JSON null
        /// input.
        /// </summary>
        public static List<T>? ToList<T>(string json)
            where T : new()
        {
            try
            {
                return JsonConvert.DeserializeObject<List<T>>(json);
            }
            catch (Exception)
            {

            }
            return null;
        }
        #endregion
        #region Clone

        /// <summary>
        /// Copies deeply by serializing and parsing back, so only the members Json.NET writes and
        /// reads survive. Replace makes the parser build new collections rather than add to ones a
        /// constructor already filled, which would otherwise duplicate their items.
        /// </summary>
        public static T? Clone<T>(T entity)
        {
            if (entity == null) { return default; }
            var serializeSettings = new JsonSerializerSettings()
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(entity), serializeSettings);
        }
        #endregion

        #region DataTable（泛型）
        /// <summary>
        /// DataTable（泛型）
        /// </summary>
        public static List<T>? ToList<T>(DataTable data)
                    where T : new()
        {
            // Json.NET writes a DataTable as an array of row objects keyed by column name, so each
            // row maps to one T by property name. On failure the result is null.
            return ToList<T>(ToJson(data));
        }
        #endregion
        #region JSON处理兼容JS

        /// <summary>
        /// An extension on any object. With camelCase on, property names and dictionary keys are
        /// written camel-cased, so UserName becomes userName.
        /// </summary>
        public static string Stringify(this object obj, bool camelCase = true)
        {
            if (obj == null) { throw new ArgumentNullException("obj"); }

            if (camelCase)
            {
                var serializeSettings = new JsonSerializerSettings()
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                };
                return JsonConvert.SerializeObject(obj, serializeSettings);
            }
            else
            {
                return JsonConvert.SerializeObject(obj);
            }
        }
        #endregion
        #region StringifyJs

        public static string StringifyJs(this object obj, bool camelCase = true)
        {
            // Every "/" becomes "\/", which is still valid JSON, so a value holding "</script>" is
            // written as "<\/script>".
            return obj.Stringify(camelCase).Replace("/", "\\/");
        }
        #endregion

        #region Dynamic


        public class Dynamic
        {
            /// <summary>
            /// Object JSON comes back as a JObject and arrays as a JArray; any parse error gives
            /// null.
            /// </summary>
            public static dynamic? ToDynamic(string json)
            {
                try
                {
                    return JsonConvert.DeserializeObject<dynamic>(json);
                }
                catch
                {
                }
                return null;
            }



            public static dynamic? ToDynamic(object obj)
            {
                try
                {
                    // Round-trips obj through JSON to get the same JToken form that the string
                    // overload returns.
                    return JsonConvert.DeserializeObject<dynamic>(JsonHelpers.ToJson(obj));
                }
                catch
                {
                }

                return null;
            }

            public static List<dynamic>? ToList(string json)
            {
                try
                {
                    // Each element is a JToken, for example a JObject for each object in the
                    // array.
                    return JsonConvert.DeserializeObject<List<dynamic>>(json);
                }
                catch
                {
                }

                return null;
            }

            public static string CheckDynamicFieldToJson(dynamic? dymodel,string fieldname)
            {
                string result = string.Empty;
                // Takes a JSON object (from ToDynamic) or another dictionary of string keys; throws
                // if dymodel is null. A missing field yields an empty string.
                if (dymodel is IDictionary<string, Newtonsoft.Json.Linq.JToken?> jobject ? jobject.ContainsKey(fieldname) : ((IDictionary<string, dynamic>)dymodel).ContainsKey(fieldname))
                {
                    dynamic? dyvalue = dymodel[fieldname];
                    if (dyvalue != null)
                    {
                        // The field is serialized again, so a string value abc becomes the JSON
                        // text "abc" with its quotes, and a nested object becomes its JSON text.
                        // The result then passes through ConType.ToStr.
                        result = JsonHelpers.ToJson(dyvalue);
                        result = ConType.ToStr(result);
                    }
                }
                return result;
            }
        }
        #endregion
    }
}
#nullable restore
