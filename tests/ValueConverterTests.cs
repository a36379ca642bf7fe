/// <summary>
/// Pins down the lenient conversions of ValueConverter. Fractions are cut toward zero, and
/// unreadable, null or out-of-range input gives 0. Null and DBNull become empty text or a space,
/// and two date readers differ in the formats they accept.
/// </summary>
public class ValueConverterTests {
    [Xunit.Fact]
    public void NumbersDropTheFractionAndGiveZeroForWhatDoesNotFit() {
        // "12.7" gives 12 and -3.9m gives -3, so fractions are cut toward zero, not rounded.
        Xunit.Assert.Equal(12, ValueConverter.ToInt32("12.7"));
        Xunit.Assert.Equal(-3L, ValueConverter.ToInt64(-3.9m));
        Xunit.Assert.Equal(1, ValueConverter.ToInt32(true));
        Xunit.Assert.Equal(0, ValueConverter.ToInt32("abc"));
        Xunit.Assert.Equal(0, ValueConverter.ToInt32(null));
        Xunit.Assert.Equal((short)-7, ValueConverter.ToInt16("-7"));
        // 40000 is above the short maximum of 32767 and gives 0 rather than wrapping or throwing.
        Xunit.Assert.Equal((short)0, ValueConverter.ToInt16(40000));
        Xunit.Assert.Equal((byte)7, ValueConverter.ToByte("7.9"));
        Xunit.Assert.Equal(2.5d, ValueConverter.ToDouble("2.5"));
        Xunit.Assert.Equal(1f, ValueConverter.ToSingle(true));
        Xunit.Assert.Equal(0.5f, ValueConverter.ToSingleSafe("0.5"));
        Xunit.Assert.Equal(1.25m, ValueConverter.ToDecimalSafe("1.25"));
        // DBNull and empty text both give 0m from the Safe reader.
        Xunit.Assert.Equal(0m, ValueConverter.ToDecimalSafe(System.DBNull.Value));
        Xunit.Assert.Equal(0m, ValueConverter.ToDecimalSafe(""));
    }

    [Xunit.Fact]
    public void NullAndDbNullBecomeEmptyTextAndASpace() {
        Xunit.Assert.Equal("", ValueConverter.ToSafeString(null));
        Xunit.Assert.Equal("", ValueConverter.ToSafeString(System.DBNull.Value));
        Xunit.Assert.Equal("42", ValueConverter.ToSafeString(42));
        Xunit.Assert.Equal(' ', ValueConverter.ToChar(null));
        Xunit.Assert.Equal(' ', ValueConverter.ToChar(System.DBNull.Value));
        Xunit.Assert.Equal('x', ValueConverter.ToChar("x"));
    }

    [Xunit.Fact]
    public void OnlyTheFlexibleReaderTakesATBetweenDateAndTime() {
        System.DateTime expected = new System.DateTime(2024, 5, 6, 7, 8, 9);
        Xunit.Assert.Equal(expected, ValueConverter.ToDateTimeFlexible("2024-05-06T07:08:09"));
        // The exact reader rejects the T form and returns MinValue, yet it accepts slashes with
        // one-digit month and day; the flexible reader returns MinValue for words it cannot read.
        Xunit.Assert.Equal(System.DateTime.MinValue, ValueConverter.ToDateTimeExact("2024-05-06T07:08:09"));
        Xunit.Assert.Equal(expected, ValueConverter.ToDateTimeExact("2024/5/6 07:08:09"));
        Xunit.Assert.Equal(System.DateTime.MinValue, ValueConverter.ToDateTimeFlexible("tomorrow"));
    }
}
