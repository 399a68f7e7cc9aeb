namespace Server.Tests;

public class HexConverterTests
{
    [Fact]
    public void Each_pair_of_digits_becomes_one_byte()
    {
        // Hex digits are read case-insensitively, so "0f" and "A1" both parse.
        Assert.Equal(new byte[] { 0x0F, 0xA1 }, HexConverter.HexStringToBytes("0fA1"));
    }
}
