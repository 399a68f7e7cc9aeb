/*
 * Converts a string of hex digit pairs into bytes. Each pair is read high nibble first, through a
 * lookup table that is built once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class HexConverter
{
	private static readonly Dictionary<char, byte> HexMap;

	static HexConverter()
		=> HexMap = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".Select((c, i) => new { Char = c, Value = (byte)i }).ToDictionary(p => p.Char, p => p.Value);

	public static byte[] HexStringToBytes(string hex)
	{
		if (hex == null)
			return null;

		// An odd trailing character is dropped by the integer division, and null input returns
		// null instead of throwing.
		var result = new byte[hex.Length / 2];
		for (int i = 0; i < result.Length; i++)
			result[i] = (byte)((GetHexVal(hex[i * 2]) << 4) + GetHexVal(hex[i * 2 + 1]));
		return result;
	}

	private static byte GetHexVal(char hex)
	{
		// Uppercasing first lets lowercase digits match, and any character missing from the map
		// throws ArgumentException.
		if (!HexMap.TryGetValue(char.ToUpper(hex), out var result))
			throw new ArgumentException($"Char must be a valid hexadecimal digit: '{hex}', '{(int)hex}'", nameof(hex));

		return result;
	}
}
