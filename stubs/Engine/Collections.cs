// Stand-in for Unity.Collections: the fixed-size strings, each a plain string here (null reads as "").
using System;

namespace Unity.Collections
{
    public struct FixedString64Bytes : IEquatable<FixedString64Bytes>
    {
        readonly string value;
        public FixedString64Bytes(string source) { value = source; }
        public string Value => value ?? "";
        /// <summary>
        /// Here and in FixedString512Bytes, Length counts UTF-16 characters and a string of any
        /// length is accepted; in Unity.Collections, Length is the UTF-8 byte count and a string
        /// over the fixed capacity throws.
        /// </summary>
        public int Length => Value.Length;
        public bool IsEmpty => Value.Length == 0;
        public static implicit operator FixedString64Bytes(string s) => new FixedString64Bytes(s);
        public static bool operator ==(FixedString64Bytes a, FixedString64Bytes b) => a.Value == b.Value;
        public static bool operator !=(FixedString64Bytes a, FixedString64Bytes b) => a.Value != b.Value;
        public bool Equals(FixedString64Bytes other) => Value == other.Value;
        public override bool Equals(object obj) => obj is FixedString64Bytes other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value;
    }

    public struct FixedString512Bytes : IEquatable<FixedString512Bytes>
    {
        readonly string value;
        public FixedString512Bytes(string source) { value = source; }
        public string Value => value ?? "";
        public int Length => Value.Length;
        public bool IsEmpty => Value.Length == 0;
        public static implicit operator FixedString512Bytes(string s) => new FixedString512Bytes(s);
        public static bool operator ==(FixedString512Bytes a, FixedString512Bytes b) => a.Value == b.Value;
        public static bool operator !=(FixedString512Bytes a, FixedString512Bytes b) => a.Value != b.Value;
        public bool Equals(FixedString512Bytes other) => Value == other.Value;
        public override bool Equals(object obj) => obj is FixedString512Bytes other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value;
    }
}
