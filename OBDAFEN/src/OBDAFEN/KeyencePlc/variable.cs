/*
 * Holds one PLC symbol: its device, address, name, data type, size and a typed raw value, built
 * from a comma-separated definition line or copied from another instance. Text assigned to Value
 * is parsed by ParseRawValue into a typed array, or a truncated string, according to Type and
 * Size. Reading Value formats that array back into text. Equals compares the stored arrays element
 * by element, and SizeInBytes derives a byte count from Type and Size. Type and Size must be set
 * before Value is assigned, because parsing reads both.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBDAFEN.KeyencePlc
{
	/// <summary>
	/// Symbol 정보를 담는 Variable
	/// </summary>
	public class Variable
	{
		/// <summary>
		/// Cleared to an empty string by every Value assignment and filled when parsing fails; it
		/// stays null until Value is first assigned.
		/// </summary>
		public string ErrMsg { get; set; }

		/// <summary>
		/// 변수 이름
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// 변수의 설명
		/// </summary>
		public string Desc { get; set; }

		/// <summary>
		/// PLC Device 종류
		/// </summary>
		public string Device { get; set; }

		/// <summary>
		/// Bit is the first member, so a Variable whose type token never parsed keeps Type as Bit;
		/// Unknown has no case in parsing or formatting.
		/// </summary>
		public enum DataType { Bit, Byte, Int16, UInt16, Int32, UInt32, Float, Double, String, Unknown }

		/// <summary>
		/// 값 타입
		/// </summary>
		public DataType Type { get; set; }

		/// <summary>
		/// 시작 주소
		/// </summary>
		public int StartAddr { get; set; }

		/// <summary>
		/// Bit 타입이었을 때 Bit 위치
		/// </summary>
		public byte BitAddr { get; set; }

		public enum StringFormat { NONE, UNICODE, ASCII }
		/// <summary>
		/// 스트링일 때 문자 종류
		/// </summary>
		public StringFormat StringType { get; set; }

		/// <summary>
		/// 크기 (Bit 타입일 때는 Bit 개수. UInt 타입일때는 Int형 개수)
		/// </summary>
		public int Size { get; set; }

		/// <summary>
		/// 값 스트링
		/// </summary>
		public string Value
		{
			// Each array element is appended after the table string 322, and the first character
			// of the result is then removed; a String value is returned as stored, without any of
			// this.
			get
			{
				string str = "";
				if (rawValue == null) return str;
				try
				{
					switch (Type)
					{
						case DataType.Bit:
							// ParseRawValue always yields an array for this type, so the scalar
							// branch is reached only when rawValue was filled some other way, such
							// as a copy from another Variable.
							if (rawValue is Array)
							{
								bool[] arr = rawValue as bool[];
								if (arr != null)
								{
									for (int i = 0; i < arr.Length; i++)
										str += LocalizedStrings.StringTable.Get(322) + arr[i].ToString();
								}
							}
							else str = LocalizedStrings.StringTable.Get(322) + rawValue.ToString();
							break;
						case DataType.Byte:
							if (rawValue is Array)
							{
								byte[] arr = rawValue as byte[];
								if (arr != null)
								{
									for (int i = 0; i < arr.Length; i++)
										str += LocalizedStrings.StringTable.Get(322) + arr[i].ToString();
								}
							}
							else str += LocalizedStrings.StringTable.Get(322) + ((byte)rawValue).ToString();
							break;
						case DataType.Int16:
							if (rawValue is Array)
							{
								Int16[] arr = rawValue as Int16[];
								if (arr != null)
								{
									for (int i = 0; i < arr.Length; i++)
										str += LocalizedStrings.StringTable.Get(322) + arr[i].ToString();
								}
							}
							else str += LocalizedStrings.StringTable.Get(322) + ((Int16)rawValue).ToString();
							break;
						case DataType.Int32:
							if (rawValue is Array)
							{
								Int32[] arr = rawValue as Int32[];
								if (arr != null)
								{
									for (int i = 0; i < arr.Length; i++)
										str += LocalizedStrings.StringTable.Get(322) + arr[i].ToString();
								}
							}
							else str = LocalizedStrings.StringTable.Get(322) + rawValue.ToString();
							break;
						case DataType.UInt16:
							if (rawValue is Array)
							{
								UInt16[] arr = rawValue as UInt16[];
								for (int i = 0; i < arr.Length; i++)
									str += LocalizedStrings.StringTable.Get(322) + arr[i].ToString();
							}
							else str = LocalizedStrings.StringTable.Get(322) + rawValue.ToString();
							break;
						case DataType.UInt32:
							if (rawValue is Array)
							{
								UInt32[] arr = rawValue as UInt32[];
								for (int i = 0; i < arr.Length; i++)
									str += LocalizedStrings.StringTable.Get(322) + arr[i].ToString();
							}
							else str = LocalizedStrings.StringTable.Get(322) + rawValue.ToString();
							break;
						case DataType.Float:
							if (rawValue is Array)
							{
								float[] arr = rawValue as float[];
								for (int i = 0; i < arr.Length; i++)
									str += LocalizedStrings.StringTable.Get(322) + arr[i].ToString();
							}
							else str = LocalizedStrings.StringTable.Get(322) + rawValue.ToString();
							break;
						case DataType.Double:
							if (rawValue is Array)
							{
								double[] arr = rawValue as double[];
								for (int i = 0; i < arr.Length; i++)
									str += LocalizedStrings.StringTable.Get(322) + arr[i].ToString();
							}
							else str = LocalizedStrings.StringTable.Get(322) + rawValue.ToString();
							break;
						// Returns the stored string unchanged, skipping the prefix handling; it
						// yields null if rawValue is not a string.
						case DataType.String:
							return rawValue as string;
					}
				}
				catch (Exception e)
				{
					// Any exception is only printed, and the text built so far is still returned
					// by the line below.
					Console.WriteLine(e.Message);
				}
				// Drops only the first character of the joined text, which belongs to the prefix
				// placed before the first element.
				return str.Length > 0 ? str.Substring(1) : "";
			}
			// rawValue is replaced even when parsing fails, so a bad entry leaves a partly filled
			// array in place; callers must check ErrMsg afterwards.
			set
			{
				ErrMsg = "";
				rawValue = ParseRawValue(value);
				// Adds the variable name and table string 328 in front of the parser's message.
				if (ErrMsg.Length > 0) ErrMsg = Name + LocalizedStrings.StringTable.Get(328) + ErrMsg;
			}
		}

		/// <summary>
		/// Rebuilt for every instance from pairs of table strings; the entries keyed by 510 and 532
		/// map to the same value, 518.
		/// </summary>
		private Dictionary<string, string> __TypeNames = new Dictionary<string, string>
		{
			{ LocalizedStrings.StringTable.Get(334), LocalizedStrings.StringTable.Get(340) }, { LocalizedStrings.StringTable.Get(350), LocalizedStrings.StringTable.Get(356) }, { LocalizedStrings.StringTable.Get(370), LocalizedStrings.StringTable.Get(378) }, { LocalizedStrings.StringTable.Get(396), LocalizedStrings.StringTable.Get(404) },
			{ LocalizedStrings.StringTable.Get(418), LocalizedStrings.StringTable.Get(426) }, { LocalizedStrings.StringTable.Get(440), LocalizedStrings.StringTable.Get(448) }, { LocalizedStrings.StringTable.Get(462), LocalizedStrings.StringTable.Get(470) }, { LocalizedStrings.StringTable.Get(484), LocalizedStrings.StringTable.Get(492) },
			{LocalizedStrings.StringTable.Get(510), LocalizedStrings.StringTable.Get(518) }, { LocalizedStrings.StringTable.Get(532), LocalizedStrings.StringTable.Get(518) }, { LocalizedStrings.StringTable.Get(540), LocalizedStrings.StringTable.Get(546) }, { LocalizedStrings.StringTable.Get(560), LocalizedStrings.StringTable.Get(568) },
			{ LocalizedStrings.StringTable.Get(586), LocalizedStrings.StringTable.Get(592) }, { LocalizedStrings.StringTable.Get(602), LocalizedStrings.StringTable.Get(608) }
		};

		/// <summary>
		/// rawValue starts as null, so the getter's null shortcut gives "" before a value is set.
		/// </summary>
		internal object rawValue = null;
		internal int sequence = 0;
		internal string valueText = "";
		internal int writeCount = 0;
		internal byte[] buffer;

		public override int GetHashCode()
		{
			// Equal values give equal text, so the hash follows Equals.
			return Value.GetHashCode();
		}

		/// <summary>
		/// Compares values only: Device, address, Name and Size play no part, and only this
		/// instance's Type picks the comparison.
		/// </summary>
		public override bool Equals(object var)
		{
			// Variable does not overload ==, so this is a reference check that short-cuts
			// comparing an instance with itself.
			if (this == var) return true;
			Variable t = var as Variable;
			if (t == null) return false;
			// Two variables whose values were never set are equal; one that was set is not equal
			// to one that was not.
			if (rawValue == null || t.rawValue == null) return rawValue == t.rawValue;

			try
			{
				switch (Type)
				{
					case DataType.Bit:
						if (rawValue is Array)
						{
							bool[] arr1 = rawValue as bool[];
							bool[] arr2 = t.rawValue as bool[];
							// If the other value holds a different array type, arr2 is null,
							// SequenceEqual throws, and the catch turns that into false.
							return arr1.SequenceEqual(arr2);
						}
						else
						{
							// The unboxing casts throw when the two boxed types differ; that
							// exception is caught and the method returns false.
							return (bool)rawValue == (bool)t.rawValue;
						}
					case DataType.Byte:
						if (rawValue is Array)
						{
							Byte[] arr1 = rawValue as Byte[];
							Byte[] arr2 = t.rawValue as Byte[];
							return arr1.SequenceEqual(arr2);
						}
						else
						{
							return (byte)rawValue == (byte)t.rawValue;
						}
					case DataType.Int16:
						if (rawValue is Array)
						{
							Int16[] arr1 = rawValue as Int16[];
							Int16[] arr2 = t.rawValue as Int16[];
							return arr1.SequenceEqual(arr2);
						}
						else
						{
							return (Int16)rawValue == (Int16)t.rawValue;
						}
					case DataType.Int32:
						if (rawValue is Array)
						{
							Int32[] arr1 = rawValue as Int32[];
							Int32[] arr2 = t.rawValue as Int32[];
							return arr1.SequenceEqual(arr2);
						}
						else
						{
							return (Int32)rawValue == (Int32)t.rawValue;
						}
					case DataType.UInt16:
						if (rawValue is Array)
						{
							UInt16[] arr1 = rawValue as UInt16[];
							UInt16[] arr2 = t.rawValue as UInt16[];
							return arr1.SequenceEqual(arr2);
						}
						else
						{
							return (UInt16)rawValue == (UInt16)t.rawValue;
						}
					case DataType.UInt32:
						if (rawValue is Array)
						{
							UInt32[] arr1 = rawValue as UInt32[];
							UInt32[] arr2 = t.rawValue as UInt32[];
							return arr1.SequenceEqual(arr2);
						}
						else
						{
							return (UInt32)rawValue == (UInt32)t.rawValue;
						}
					case DataType.Float:
						if (rawValue is Array)
						{
							Single[] arr1 = rawValue as Single[];
							Single[] arr2 = t.rawValue as Single[];
							return arr1.SequenceEqual(arr2);
						}
						else
						{
							return (Single)rawValue == (Single)t.rawValue;
						}
					case DataType.Double:
						if (rawValue is Array)
						{
							Double[] arr1 = rawValue as Double[];
							Double[] arr2 = t.rawValue as Double[];
							return arr1.SequenceEqual(arr2);
						}
						else
						{
							return (Double)rawValue == (Double)t.rawValue;
						}
					case DataType.String:
						// Both operands are typed as string, so this is a value comparison, and
						// two nulls count as equal.
						return rawValue as String == t.rawValue as String;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
			// Unknown compares unequal once it holds a value, even with itself through another
			// reference.
			return false;
		}

		/// <summary>
		/// Expects fields in this order: device, address, name, type, string format or bit
		/// position, size, then an optional value. For example "X,100,Speed,Int16,NONE,2,10,20"
		/// gives StartAddr 100, Size 2 and the value [10, 20].
		/// </summary>
		public Variable(string value)
		{
			// 변수 생성시에는 Bit Type이 아닌 이상 BitAddr을 0으로 한다.
			string[] tokens = value.Split(new char[] { ',' });
			// With fewer than six fields every property keeps its default, so Name is null and
			// Type is Bit.
			if (tokens.Length < 6) return;

			Device = tokens[0].Trim();
			// Unlike the other numeric fields, this one uses Convert.ToInt32, which throws on
			// non-numeric text instead of keeping a default.
			StartAddr = Convert.ToInt32(tokens[1]);
			Name = tokens[2];
			DataType type = DataType.Int16;
			// When TryParse fails, Type is left at its default of Bit.
			if (Enum.TryParse(tokens[3], out type)) Type = type;

			StringFormat fmt = StringFormat.ASCII;
			if (Enum.TryParse(tokens[4], out fmt)) StringType = fmt;

			// The fifth field does double duty: for Bit variables it is read again as the bit
			// position, and for other types it names the string format.
			if (Type == DataType.Bit)
			{
				byte b = 0;
				if (byte.TryParse(tokens[4], out b)) BitAddr = b;
			}
			else BitAddr = 0;

			int i = 0;
			// Size keeps 0 when the sixth field is not an integer, which makes a later String
			// value truncate to "".
			if (int.TryParse(tokens[5], out i)) Size = i;

			// Value is assigned last because parsing depends on Type and, for strings, on Size.
			// Every field from the seventh on is part of it, as an array value holds commas too.
			if (tokens.Length > 6 && tokens[6].Length > 0)
				Value = string.Join(",", tokens, 6, tokens.Length - 6);
		}

		/// <summary>
		/// Copies only the definition and the value; Desc, ErrMsg and the internal fields other
		/// than rawValue start fresh.
		/// </summary>
		public Variable(Variable var)
		{
			Device = var.Device;
			StartAddr = var.StartAddr;
			Name = var.Name;
			Type = var.Type;
			StringType = var.StringType;
			BitAddr = var.BitAddr;
			Size = var.Size;
			// The value is copied by reference, so both instances share the same array, and
			// changing its elements through one changes the other.
			rawValue = var.rawValue;
		}

		/// <summary>
		/// Joins Device, StartAddr, Name, Type, BitAddr, Size and Value with table string 322;
		/// StringType is not included.
		/// </summary>
		public override String ToString()
		{
			return Device + LocalizedStrings.StringTable.Get(322) + StartAddr + LocalizedStrings.StringTable.Get(322) + Name + LocalizedStrings.StringTable.Get(322) + Type + LocalizedStrings.StringTable.Get(322) + BitAddr + LocalizedStrings.StringTable.Get(322) + Size + LocalizedStrings.StringTable.Get(322) + Value;
		}

		/// <summary>
		/// Counts the bytes taken by Size elements of Type; value is read only for strings.
		/// </summary>
		public int SizeInBytes(string value = "")
		{
			// The starting 1 is what Unknown returns, since it has no case.
			int ret = 1;
			switch (Type)
			{
				case DataType.Bit:
					// Worked numbers: Size 7 gives 1, Size 8 gives 1, Size 9 gives 2, Size 16
					// gives 2, Size 0 gives 0.
					ret = (Size + 7) / 8;           // 1 byte 단위로 올림
					break;
				case DataType.Byte:
					ret = Size;
					break;
				case DataType.Int16:
					// Size 3 gives 6 bytes.
					ret = Size * 2;
					break;
				case DataType.UInt16:
					ret = Size * 2;
					break;
				case DataType.Int32:
					ret = Size * 4;
					break;
				case DataType.UInt32:
					ret = Size * 4;
					break;
				case DataType.Float:
					ret = Size * 4;
					break;
				case DataType.Double:
					ret = Size * 8;
					break;
				case DataType.String:
					// For example Size 10 with value "abc" gives 3 + 2 = 5, and the default empty
					// value gives 2.
					ret = Math.Min(Size, value.Length) + 2; // 뒤에 2개는 null charactor
					break;
			}

			return ret;
		}

		/// <summary>
		/// Sets ErrMsg on bad input but still returns the array, with unparsed slots left at their
		/// default. Only the Value setter clears ErrMsg first, so a direct call adds to whatever is
		/// already there.
		/// </summary>
		internal object ParseRawValue(string text)
		{
			object o = null;
			string[] tokens;

			switch (Type)
			{
				case DataType.Bit:
					// Empty text splits into one empty token, which fails to parse for every
					// numeric type and gives a one-element array plus an error.
					tokens = text.Split(',');
					bool[] oc = new bool[tokens.Length];

					for (int i = 0; i < tokens.Length; i++)
					{
						string str = tokens[i].ToLower();
						// Tokens are lowered before they are compared with table entries 180 and
						// 618 for false and 146 and 632 for true; an unmatched token stays false,
						// the loop goes on, and ErrMsg keeps the message set last.
						if (str == LocalizedStrings.StringTable.Get(180) || str == LocalizedStrings.StringTable.Get(618))
							oc[i] = false;
						else if (str == LocalizedStrings.StringTable.Get(146) || str == LocalizedStrings.StringTable.Get(632))
							oc[i] = true;
						else ErrMsg = LocalizedStrings.StringTable.Get(644) + text;
					}

					o = oc;
					break;
				case DataType.Byte:
					tokens = text.Split(',');
					Byte[] ba = new Byte[tokens.Length];
					for (int i = 0; i < tokens.Length; i++)
						if (!Byte.TryParse(tokens[i], out ba[i])) { ErrMsg = LocalizedStrings.StringTable.Get(660) + text; break; }
					o = ba;
					break;
				case DataType.Int16:
					tokens = text.Split(',');
					Int16[] sha = new Int16[tokens.Length];
					for (int i = 0; i < tokens.Length; i++)
						if (!Int16.TryParse(tokens[i], out sha[i])) { ErrMsg = LocalizedStrings.StringTable.Get(660) + text; break; }
					o = sha;
					break;
				case DataType.UInt16:
					tokens = text.Split(',');
					UInt16[] usha = new UInt16[tokens.Length];
					for (int i = 0; i < tokens.Length; i++)
						if (!UInt16.TryParse(tokens[i], out usha[i])) { ErrMsg = LocalizedStrings.StringTable.Get(678); break; }
					o = usha;
					break;
				case DataType.Int32:
					tokens = text.Split(',');
					Int32[] inta = new Int32[tokens.Length];
					for (int i = 0; i < tokens.Length; i++)
						if (!Int32.TryParse(tokens[i], out inta[i])) { ErrMsg = LocalizedStrings.StringTable.Get(708) + text; break; }
					o = inta;
					break;
				case DataType.UInt32:
					tokens = text.Split(',');
					UInt32[] uinta = new UInt32[tokens.Length];
					for (int i = 0; i < tokens.Length; i++)
						if (!UInt32.TryParse(tokens[i], out uinta[i])) { ErrMsg = LocalizedStrings.StringTable.Get(728) + text; break; }
					o = uinta;
					break;
				case DataType.Float:
					tokens = text.Split(',');
					float[] fa = new float[tokens.Length];
					for (int i = 0; i < tokens.Length; i++)
						if (!Single.TryParse(tokens[i], out fa[i])) { ErrMsg = LocalizedStrings.StringTable.Get(748) + text; break; }
					o = fa;
					break;
				case DataType.Double:
					tokens = text.Split(',');
					double[] da = new double[tokens.Length];
					for (int i = 0; i < tokens.Length; i++)
						if (!Double.TryParse(tokens[i], out da[i])) { ErrMsg = LocalizedStrings.StringTable.Get(770) + text; break; }
					o = da;
					break;
				case DataType.String:
					// No splitting is done, so commas stay in the string; for example "abcdef"
					// with Size 4 is stored as "abcd".
					o = text.Length > Size ? text.Substring(0, Size) : text;
					break;
			}

			// Unknown has no case here and returns null, which the Value getter turns into an
			// empty string.
			return o;
		}
	}
}
