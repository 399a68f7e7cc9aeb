/*
 * Loads four tables of int, long, float and double constants from an embedded manifest resource on
 * first use, and rebuilds single typed arrays from byte blobs on request. The nested ArrayTables
 * singleton is built in its static constructor: it gets the resource name through a delegate to
 * GetResourceName, passes the resource stream through StreamWrapper.Wrap, and reads the four
 * sections in a fixed order. The Get methods index those tables, so the first call to any of them
 * triggers the load. LoadArray passes a byte array through the same wrapper and decodes one array
 * header and its elements.
 */
using System;

internal class ConstantDecoder
{
	private sealed class ArrayTables
	{
		private static readonly ConstantDecoder.ResourceNameProvider NameProvider;

		public static readonly ConstantDecoder.ArrayTables Instance;

		internal int[] Ints;

		internal long[] Longs;

		internal float[] Floats;

		internal double[] Doubles;

		static ArrayTables()
		{
			// NameProvider must be assigned before Instance, because the private constructor calls
			// it.
			NameProvider = new ConstantDecoder.ResourceNameProvider(ConstantDecoder.GetResourceName);
			Instance = new ConstantDecoder.ArrayTables();
		}

		private ArrayTables()
		{
			System.IO.Stream stream = StreamWrapper.Wrap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(NameProvider()));
			ReadTables(stream);
		}

		private void ReadTables(System.IO.Stream input)
		{
			int count;
			System.IO.BinaryReader binaryReader = new(input);

			// Each section starts with a masked count. A count of zero or less leaves that table
			// null, so a later Get on it throws NullReferenceException. The sections share one
			// stream, so their read order must match the resource layout.
			count = binaryReader.ReadInt32() ^ ~(-2134563660 ^ 673680608);
			if (count > 0)
			{
				Ints = new int[count];
				// Filling runs from the last index down, so with a count of 3 the reads land at
				// indexes 2, 1, then 0.
				while ((count = count - 1) >= 0)
				{
					Ints[count] = binaryReader.ReadInt32() ^ 1300995054;
				}
			}

			count = binaryReader.ReadInt32() ^ ~-1123056811;
			if (count > 0)
			{
				Longs = new long[count];
				while ((count = count - 1) >= 0)
				{
					Longs[count] = binaryReader.ReadInt64() ^ unchecked((1355858627 ^ 656018637) - -26221966);
				}
			}

			count = binaryReader.ReadInt32() ^ (131045386 ^ 58910619);
			if (count > 0)
			{
				Floats = new float[count];
				while ((count = count - 1) >= 0)
				{
					// Float and double entries are stored without a mask, unlike ints and longs.
					Floats[count] = binaryReader.ReadSingle();
				}
			}

			count = binaryReader.ReadInt32() ^ (300488088 ^ 313443059);
			if (count > 0)
			{
				Doubles = new double[count];
				while ((count = count - 1) >= 0)
				{
					Doubles[count] = binaryReader.ReadDouble();
				}
			}
		}

		internal static Array ReadArray(System.IO.Stream input)
		{
			System.IO.BinaryReader binaryReader = new(input);
			// The header is a masked length, an element type name, then a kind byte.
			int length = binaryReader.ReadInt32() ^ 876847770;
			string typeName = binaryReader.ReadString();
			byte kind = binaryReader.ReadByte();

			// Kinds 1 and 2 return byte and char arrays directly and never resolve typeName.
			if (kind == 1)
			{
				byte[] bytes = new byte[length];
				binaryReader.Read(bytes, 0, length);
				return bytes;
			}

			if (kind == 2)
			{
				return binaryReader.ReadChars(length);
			}

			// Type.GetType with throwOnError true throws if typeName cannot be resolved.
			Array array = Array.CreateInstance(Type.GetType(typeName, true), length);
			FillArray(kind, array, length, binaryReader);
			return array;
		}

		private static void FillArray(byte kind, Array array, int length, System.IO.BinaryReader reader)
		{
			for (int index = 0; index < length; index++)
			{
				object value;
				switch (kind)
				{
				case 3:
					value = reader.ReadBoolean();
					break;
				case 4:
					value = reader.ReadDouble();
					break;
				case 5:
					value = reader.ReadInt16();
					break;
				case 6:
					value = reader.ReadInt32();
					break;
				case 7:
					value = reader.ReadInt64();
					break;
				case 8:
					value = reader.ReadSByte();
					break;
				case 9:
					value = reader.ReadSingle();
					break;
				case 10:
					value = reader.ReadUInt16();
					break;
				case 11:
					value = reader.ReadUInt32();
					break;
				case 12:
					value = reader.ReadUInt64();
					break;
				case 13:
					value = reader.ReadDecimal();
					break;
				// An unknown kind throws only when length is at least 1, because with length 0 the
				// loop body never runs.
				default:
					throw new InvalidOperationException();
				}

				// SetValue throws if the boxed value cannot be stored as the array's element type.
				array.SetValue(value, index);
			}
		}
	}

	private delegate string ResourceNameProvider();

	/// <summary>
	/// An index outside the table throws IndexOutOfRangeException.
	/// </summary>
	public static int GetInt(int index)
	{
		return ArrayTables.Instance.Ints[index];
	}

	public static long GetLong(int index)
	{
		return ArrayTables.Instance.Longs[index];
	}

	public static float GetFloat(int index)
	{
		return ArrayTables.Instance.Floats[index];
	}

	public static double GetDouble(int index)
	{
		return ArrayTables.Instance.Doubles[index];
	}

	public static Array LoadArray(byte[] data)
	{
		System.IO.Stream stream = StreamWrapper.Wrap(new System.IO.MemoryStream(data));
		try
		{
			return ArrayTables.ReadArray(stream);
		}
		finally
		{
			// The finally block disposes the stream even when ReadArray throws.
			if (stream != null)
			{
				stream.Dispose();
			}
		}
	}

	public static string GetResourceName()
	{
		// Each char of the stored string is XORed with 118, from last to first, to form the
		// resource name.
		char[] chars = "%\u0003\u00187".ToCharArray();
		int num = chars.Length;
		while ((num = num - 1) >= 0)
		{
			chars[num] = (char)(chars[num] ^ 118);
		}

		return new string(chars);
	}
}
