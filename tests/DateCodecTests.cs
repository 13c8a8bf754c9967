using System;
using Renvetra;
using Xunit;

public class DateCodecTests
{
    [Fact]
    public void EncodedDateDecodesBackWithDayOfWeekAndSeconds()
    {
        WavePort port = new WavePort();
        DateTime when = new DateTime(2015, 3, 3, 14, 5, 0);
        string hex = port.encodeDate(when);
        DateTime date = DateTime.MinValue;
        short dayOfWeek = -1;

        Assert.True(port.decodeDate(hex, ref date, ref dayOfWeek));
        Assert.Equal(when, date);
        Assert.Equal((short)DayOfWeek.Tuesday, dayOfWeek);

        Assert.True(port.decodeDate(hex + "2a", ref date, ref dayOfWeek));
        Assert.Equal(when.AddSeconds(42), date);

        DateTime kept = new DateTime(2020, 1, 1);
        date = kept;
        Assert.False(port.decodeDate("ffffffffffff", ref date, ref dayOfWeek));
        Assert.False(port.decodeDate("000000000000", ref date, ref dayOfWeek));
        Assert.Equal(kept, date);
    }
}
