// Stand-in for Kernys.Bson (SimpleBSON): values, objects and arrays as GameData uses them; Dump and Load read and write real BSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Kernys.Bson {
	public class BSONValue {
		/// <summary>
		/// Only five kinds exist in this stub, while Kernys.Bson also has kinds such as Boolean,
		/// Int64, Binary and null.
		/// </summary>
		public enum ValueType { Double, String, Array, Object, Int32 }

		public ValueType valueType { get; private set; }
		double doubleValue;
		int int32Value;
		string text;

		protected BSONValue(ValueType type) {
			valueType = type;
		}

		BSONValue(double v) : this(ValueType.Double) { doubleValue = v; }
		BSONValue(int v) : this(ValueType.Int32) { int32Value = v; }
		BSONValue(string v) : this(ValueType.String) { text = v; }

		// Numbers give their text, culture-invariant.
		public string stringValue {
			get {
				switch (valueType) {
					case ValueType.String:
						return text;
					case ValueType.Int32:
						return int32Value.ToString(CultureInfo.InvariantCulture);
					case ValueType.Double:
						return doubleValue.ToString(CultureInfo.InvariantCulture);
					default:
						throw new InvalidCastException("BSON " + valueType + " has no string value");
				}
			}
		}

		public virtual BSONValue this[string key] {
			get { return null; }
			set {}
		}

		public virtual bool ContainsKey(string key) {
			return false;
		}

		public virtual void Add(BSONValue value) {
		}

		public static implicit operator BSONValue(double v) { return new BSONValue(v); }
		public static implicit operator BSONValue(int v) { return new BSONValue(v); }
		public static implicit operator BSONValue(string v) { return new BSONValue(v); }
		public static explicit operator string(BSONValue v) { return v.stringValue; }

		internal void Write(BinaryWriter w) {
			switch (valueType) {
				case ValueType.Double:
					w.Write(doubleValue);
					break;
				case ValueType.Int32:
					w.Write(int32Value);
					break;
				case ValueType.String:
					byte[] bytes = Encoding.UTF8.GetBytes(text);
					w.Write(bytes.Length + 1);
					w.Write(bytes);
					w.Write((byte)0);
					break;
			}
		}

		internal static BSONValue Read(BinaryReader r, byte type) {
			switch (type) {
				case 0x01:
					return r.ReadDouble();
				case 0x02:
					int length = r.ReadInt32();
					string s = Encoding.UTF8.GetString(r.ReadBytes(length - 1));
					r.ReadByte();
					return s;
				case 0x03:
					return BSONObject.Read(r);
				case 0x04:
					BSONArray array = new BSONArray();
					foreach (BSONValue v in BSONObject.Read(r).map.Values) array.Add(v);
					return array;
				case 0x10:
					return r.ReadInt32();
				default:
					// Any other type code, such as BSON boolean 0x08 or int64 0x12, throws here,
					// while Kernys.Bson reads them.
					throw new InvalidDataException("BSON type " + type + " not supported");
			}
		}

		internal static byte TypeCode(BSONValue v) {
			switch (v.valueType) {
				case ValueType.Double: return 0x01;
				case ValueType.String: return 0x02;
				case ValueType.Object: return 0x03;
				case ValueType.Array: return 0x04;
				default: return 0x10;
			}
		}
	}

	public class BSONObject : BSONValue {
		internal readonly Dictionary<string, BSONValue> map = new Dictionary<string, BSONValue>();

		public BSONObject() : base(ValueType.Object) {
		}

		public ICollection<string> Keys { get { return map.Keys; } }

		public override BSONValue this[string key] {
			get { return map[key]; }
			set { map[key] = value; }
		}

		public override bool ContainsKey(string key) {
			return map.ContainsKey(key);
		}

		internal static void WriteDocument(BinaryWriter w, IEnumerable<KeyValuePair<string, BSONValue>> items) {
			long start = w.BaseStream.Position;
			w.Write(0);
			foreach (KeyValuePair<string, BSONValue> item in items) {
				w.Write(TypeCode(item.Value));
				w.Write(Encoding.UTF8.GetBytes(item.Key));
				w.Write((byte)0);
				if (item.Value is BSONObject) {
					WriteDocument(w, ((BSONObject)item.Value).map);
				} else if (item.Value is BSONArray) {
					WriteDocument(w, ((BSONArray)item.Value).Indexed());
				} else {
					item.Value.Write(w);
				}
			}
			w.Write((byte)0);
			long end = w.BaseStream.Position;
			w.BaseStream.Position = start;
			w.Write((int)(end - start));
			w.BaseStream.Position = end;
		}

		internal static BSONObject Read(BinaryReader r) {
			BSONObject obj = new BSONObject();
			r.ReadInt32();
			byte type;
			while ((type = r.ReadByte()) != 0) {
				List<byte> name = new List<byte>();
				byte b;
				while ((b = r.ReadByte()) != 0) name.Add(b);
				obj.map[Encoding.UTF8.GetString(name.ToArray())] = Read(r, type);
			}
			return obj;
		}
	}

	public class BSONArray : BSONValue, IEnumerable<BSONValue> {
		readonly List<BSONValue> list = new List<BSONValue>();

		public BSONArray() : base(ValueType.Array) {
		}

		public override void Add(BSONValue value) {
			list.Add(value);
		}

		public IEnumerator<BSONValue> GetEnumerator() {
			return list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return list.GetEnumerator();
		}

		internal IEnumerable<KeyValuePair<string, BSONValue>> Indexed() {
			for (int i = 0; i < list.Count; i++) {
				yield return new KeyValuePair<string, BSONValue>(i.ToString(CultureInfo.InvariantCulture), list[i]);
			}
		}
	}

	public static class SimpleBSON {
		public static byte[] Dump(BSONObject obj) {
			using (MemoryStream ms = new MemoryStream())
			using (BinaryWriter w = new BinaryWriter(ms)) {
				BSONObject.WriteDocument(w, obj.map);
				w.Flush();
				return ms.ToArray();
			}
		}

		public static BSONObject Load(byte[] buf) {
			using (BinaryReader r = new BinaryReader(new MemoryStream(buf))) {
				return BSONObject.Read(r);
			}
		}
	}
}
