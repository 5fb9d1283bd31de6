/*
 * Turns the rows of a DataTable into a list of objects by copying each column into the property
 * with the same name through reflection. Int, decimal, Guid, string, bool and DateTime values go
 * through ConType conversion helpers first.
 */
using BrariTia.Base;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace BrariTia.Helper
{
    public static class DataTableHelper
    {
        public static List<T> ToList<T>(this DataTable dt) where T : class, new()
        {
            List<T> list = new List<T>();
            // An empty table returns an empty list before any reflection work is done.
            if (dt.Rows.Count == 0)
            {
                return list;
            }
            // Matching properties are collected once per call, so each row only visits properties
            // that have a column, and properties without a column keep their defaults.
            List<PropertyInfo> prlist = new List<PropertyInfo>();
            Array.ForEach<PropertyInfo>(typeof(T).GetProperties(), delegate (PropertyInfo p)
            {
                if (dt.Columns.IndexOf(p.Name) != -1) prlist.Add(p);
            });
            foreach (DataRow row in dt.Rows)
            {
                T item = Activator.CreateInstance<T>();
                prlist.ForEach(delegate (PropertyInfo p)
                {
                    // DBNull cells are skipped, which leaves the property at whatever the
                    // parameterless constructor set.
                    if (row[p.Name] != DBNull.Value)
                    {
                        if (p.PropertyType == typeof(int))
                        {
                            p.SetValue(item, ConType.ToInt32(row[p.Name]), null);
                        }
                        else if (p.PropertyType == typeof(decimal))
                        {
                            p.SetValue(item, ConType.ToDecimal(row[p.Name]), null);
                        }
                        else if (p.PropertyType == typeof(Guid))
                        {
                            p.SetValue(item, ConType.ToGuid(row[p.Name]), null);
                        }
                        else if (p.PropertyType == typeof(string))
                        {
                            p.SetValue(item, ConType.ToStr(row[p.Name]), null);
                        }
                        else if (p.PropertyType == typeof(bool))
                        {
                            p.SetValue(item, ConType.ToBoolean(row[p.Name]), null);
                        }
                        else if (p.PropertyType == typeof(DateTime))
                        {
                            p.SetValue(item, ConType.ToDateTime(row[p.Name]), null);
                        }
                        else
                        {
                            // Any other type, including nullable types such as int?, gets the raw
                            // cell value, so that value must already be assignable or SetValue
                            // throws ArgumentException.
                            p.SetValue(item, row[p.Name], null);
                        }
                    }
                });
                list.Add(item);
            }
            return list;
        }

    }
}
