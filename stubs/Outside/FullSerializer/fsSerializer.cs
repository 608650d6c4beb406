// Small replacement for FullSerializer's fsSerializer, written for this project (not the original):
// public fields by name, enums by name, nested objects, lists and arrays, numbers, bools, strings and null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace FullSerializer
{
    public class fsSerializer
    {
        /// <summary>
        /// storageType only goes into the failure message; FullSerializer adds a $type entry when
        /// the instance's runtime type differs from it, which never happens here.
        /// </summary>
        public fsResult TrySerialize(Type storageType, object instance, out fsData data)
        {
            try
            {
                data = Serialize(instance);
                return fsResult.Success;
            }
            catch (Exception e)
            {
                data = null;
                return fsResult.Fail("Cannot serialize " + storageType + ": " + e.Message);
            }
        }

        public fsResult TryDeserialize<T>(fsData data, ref T instance)
        {
            object obj = instance;
            fsResult result = TryDeserialize(data, typeof(T), ref obj);
            if (result.Succeeded)
                instance = (T)obj;
            return result;
        }

        // Fills result (an existing instance is filled in place); a member that cannot be read is left as it was and reported as a warning.
        public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
        {
            if (data == null)
                return fsResult.Fail("No data to deserialize into " + storageType);
            fsResult messages = fsResult.Success;
            try
            {
                return Deserialize(data, storageType, ref result, ref messages) + messages;
            }
            catch (Exception e)
            {
                return fsResult.Fail("Cannot deserialize " + storageType + ": " + e.Message) + messages;
            }
        }

        private static fsData Serialize(object value)
        {
            if (value == null)
                return new fsData();
            Type type = value.GetType();
            if (value is fsData)
                return (fsData)value;
            if (value is bool)
                return new fsData((bool)value);
            if (value is string || value is char)
                return new fsData(value.ToString());
            if (type.IsEnum)
                return new fsData(value.ToString());
            if (value is float)
                return new fsData(double.Parse(((float)value).ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
            if (value is double || value is decimal)
                return new fsData(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            if (value is ulong)
                return new fsData(unchecked((long)(ulong)value));
            if (type.IsPrimitive)
                return new fsData(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (value is IList)
            {
                var list = new List<fsData>();
                foreach (object item in (IList)value)
                    list.Add(Serialize(item));
                return new fsData(list);
            }
            // Any other object, dictionaries included, becomes a JSON object of its public
            // instance fields only; FullSerializer also writes properties and writes a
            // dictionary's entries.
            var dict = new Dictionary<string, fsData>();
            foreach (FieldInfo field in Fields(type))
                dict[field.Name] = Serialize(field.GetValue(value));
            return new fsData(dict);
        }

        private static fsResult Deserialize(fsData data, Type type, ref object result, ref fsResult messages)
        {
            if (type == typeof(fsData))
            {
                result = data;
                return fsResult.Success;
            }
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null && !data.IsNull)
                type = underlying;
            if (data.IsNull)
            {
                if (type.IsValueType && underlying == null)
                    return fsResult.Fail("null cannot be read into " + type);
                result = null;
                return fsResult.Success;
            }
            if (type == typeof(string))
            {
                if (!data.IsString)
                    return Mismatch(data, type);
                result = data.AsString;
                return fsResult.Success;
            }
            if (type == typeof(bool))
            {
                if (!data.IsBool)
                    return Mismatch(data, type);
                result = data.AsBool;
                return fsResult.Success;
            }
            if (type == typeof(char))
            {
                if (!data.IsString || data.AsString.Length != 1)
                    return Mismatch(data, type);
                result = data.AsString[0];
                return fsResult.Success;
            }
            if (type.IsEnum)
            {
                if (data.IsInt64)
                {
                    result = Enum.ToObject(type, data.AsInt64);
                    return fsResult.Success;
                }
                object value;
                if (data.IsString && Enum.TryParse(type, data.AsString, true, out value))
                {
                    result = value;
                    return fsResult.Success;
                }
                return Mismatch(data, type);
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                try
                {
                    object number;
                    if (data.IsInt64) number = data.AsInt64;
                    else if (data.IsDouble) number = data.AsDouble;
                    else if (data.IsString) number = double.Parse(data.AsString, CultureInfo.InvariantCulture);
                    else return Mismatch(data, type);
                    result = Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
                    return fsResult.Success;
                }
                catch (Exception e)
                {
                    return fsResult.Fail("Cannot read " + data + " into " + type + ": " + e.Message);
                }
            }
            if (type.IsArray)
            {
                if (!data.IsList)
                    return Mismatch(data, type);
                List<fsData> items = data.AsList;
                Type elementType = type.GetElementType();
                Array array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    object item = null;
                    fsResult r = Deserialize(items[i], elementType, ref item, ref messages);
                    if (r.Failed)
                        return r;
                    array.SetValue(item, i);
                }
                result = array;
                return fsResult.Success;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (!data.IsList)
                    return Mismatch(data, type);
                Type elementType = type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(type);
                foreach (fsData itemData in data.AsList)
                {
                    object item = null;
                    fsResult r = Deserialize(itemData, elementType, ref item, ref messages);
                    if (r.Failed)
                        return r;
                    list.Add(item);
                }
                result = list;
                return fsResult.Success;
            }
            // Only public instance fields are filled, and a dictionary type ends up with no
            // entries; FullSerializer also reads properties and dictionary entries.
            if (!data.IsDictionary)
                return Mismatch(data, type);
            if (result == null || !type.IsInstanceOfType(result))
                result = Activator.CreateInstance(type, true);
            Dictionary<string, fsData> dict = data.AsDictionary;
            foreach (FieldInfo field in Fields(result.GetType()))
            {
                fsData fieldData;
                if (field.IsInitOnly || !dict.TryGetValue(field.Name, out fieldData))
                    continue;
                object fieldValue = null;
                fsResult r = Deserialize(fieldData, field.FieldType, ref fieldValue, ref messages);
                if (r.Failed)
                {
                    messages += fsResult.Warn(field.Name + ": " + r.FormattedMessages);
                    continue;
                }
                field.SetValue(result, fieldValue);
            }
            return fsResult.Success;
        }

        private static fsResult Mismatch(fsData data, Type type)
        {
            return fsResult.Fail("Cannot read " + data.Type + " " + data + " into " + type);
        }

        private static FieldInfo[] Fields(Type type)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Instance);
        }
    }
}
