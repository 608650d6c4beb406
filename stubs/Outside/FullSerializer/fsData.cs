// Small replacement for FullSerializer's fsData, written for this project (not the original): one JSON value.
using System;
using System.Collections.Generic;

namespace FullSerializer
{
    public enum fsDataType { Array, Object, Double, Int64, Boolean, String, Null }

    /// <summary>
    /// Compares by reference, unlike FullSerializer's fsData, which overrides Equals and == to
    /// compare type and value.
    /// </summary>
    public sealed class fsData
    {
        private readonly object _value;

        public fsData() { _value = null; }
        public fsData(bool boolean) { _value = boolean; }
        public fsData(double f) { _value = f; }
        public fsData(long i) { _value = i; }
        public fsData(string str) { _value = str; }
        public fsData(Dictionary<string, fsData> dict) { _value = dict; }
        public fsData(List<fsData> list) { _value = list; }

        public fsDataType Type
        {
            get
            {
                if (_value == null) return fsDataType.Null;
                if (_value is bool) return fsDataType.Boolean;
                if (_value is double) return fsDataType.Double;
                if (_value is long) return fsDataType.Int64;
                if (_value is string) return fsDataType.String;
                if (_value is Dictionary<string, fsData>) return fsDataType.Object;
                return fsDataType.Array;
            }
        }

        public bool IsNull { get { return _value == null; } }
        public bool IsBool { get { return _value is bool; } }
        public bool IsDouble { get { return _value is double; } }
        public bool IsInt64 { get { return _value is long; } }
        public bool IsString { get { return _value is string; } }
        public bool IsDictionary { get { return _value is Dictionary<string, fsData>; } }
        public bool IsList { get { return _value is List<fsData>; } }

        public bool AsBool { get { return Cast<bool>(); } }
        public double AsDouble { get { return Cast<double>(); } }
        public long AsInt64 { get { return Cast<long>(); } }
        public string AsString { get { return Cast<string>(); } }
        public Dictionary<string, fsData> AsDictionary { get { return Cast<Dictionary<string, fsData>>(); } }
        public List<fsData> AsList { get { return Cast<List<fsData>>(); } }

        private T Cast<T>()
        {
            if (_value is T)
                return (T)_value;
            throw new InvalidCastException("fsData of type " + Type + " is not a " + typeof(T).Name);
        }

        public override string ToString()
        {
            return fsJsonPrinter.CompressedJson(this);
        }
    }
}
