/*
 * Checks rules that hold without a serial link. These are which limit floats
 * RegisterServer.ReadLimits returns for a register window, and how LogServer clamps its read time
 * range. They also cover how BlueAPI encodes an attribute read and parses it back, how GATTValue
 * picks a type for hex text, and which registered message a wire header matches.
 */
using Xunit;

namespace BlueGigaDotNet.Tests;

/// <summary>The rules the jobs rest on.</summary>
public class RuleTests {
    [Fact]
    public void ReadLimitsReturnsWholeFloatsUpToTheLastLimit() {
        var server = new RegisterServer();
        // Writes the register control as a big-endian address, a zero byte and a length, then
        // decodes the returned bytes as consecutive 4-byte floats; a length that is not a multiple
        // of four fails the test.
        float[] Limits(ushort address, byte length) {
            server.WriteRegisterControl(new[] { (byte)(address >> 8), (byte)address, (byte)0, length });
            var bytes = server.ReadLimits();
            Assert.Equal(0, bytes.Length % 4);
            return Enumerable.Range(0, bytes.Length / 4).Select(i => BitConverter.ToSingle(bytes, 4 * i)).ToArray();
        }

        // From 0x3000, length 0 still yields one float and 8 bytes yield two, while 6 bytes yield
        // only the one whole float that fits (6 / 4 = 1); 0x300C with 20 bytes gives 245 and 705.
        Assert.Equal(new[] { 408f }, Limits(0x3000, 0));
        Assert.Equal(new[] { 408f, 2718f }, Limits(0x3000, 8));
        Assert.Equal(new[] { 408f }, Limits(0x3000, 6));
        Assert.Equal(new[] { 245f, 705f }, Limits(0x300C, 20));
    }

    [Fact]
    public void LogReadTimesClampToFirstAndLastRecords() {
        var log = new LogServer();
        // Two records give distinct first and last times to clamp to.
        log.GenerateRandomLog(2);
        var first = new EpochTime(log.LogReadStartTime);
        var last = new EpochTime(log.LogReadEndTime);
        // Both records are read, so the read position is past the end; setting the times must
        // rewind it, which the check on the next record read below shows.
        log.ReadLogEntry();
        log.ReadLogEntry();

        // Out-of-range times are clamped: 0 becomes the first record's time and uint.MaxValue the
        // last record's.
        log.LogReadStartTime = new EpochTime(0);
        log.LogReadEndTime = new EpochTime(uint.MaxValue);

        Assert.True(log.LogReadStartTime == first);
        Assert.True(log.LogReadEndTime == last);
        Assert.Equal(first.GetBytes(), log.ReadLogEntry().Take(6)); // the next record read is the first again

        // Reversed bounds are clamped the same way and are not swapped back.
        log.LogReadStartTime = new EpochTime(uint.MaxValue);
        log.LogReadEndTime = new EpochTime(0);
        Assert.True(log.LogReadStartTime == last);
        Assert.True(log.LogReadEndTime == first);
    }

    [Fact]
    public void AttributeReadIsSentAndAPacketParsesBackToItsOwnBytes() {
        var api = new BlueAPI();
        byte[] sent = null;
        api.Output = packet => sent = packet.GetMessagePayload();
        api.ReadAttribute(21, 2);
        // The last four bytes carry the two arguments, 21 and 2, each as a little-endian 16-bit
        // value.
        Assert.Equal(new byte[] { 0x00, 0x04, 0x02, 0x01, 21, 0, 2, 0 }, sent);

        var parsed = new CommandPacket(sent);
        Assert.Equal(BGCommandResponse.AttributesRead, parsed.header.CommandResponse);
        Assert.Equal(sent, parsed.GetMessagePayload());
    }

    [Fact]
    public void OddLengthHexTakesTheSmallestTypeThatHoldsIt() {
        var value = new GATTValue();
        // One hex digit fits a byte, while three digits need a short, so the value's type follows
        // the digit count.
        Assert.True(value.StringToHex("7"));
        Assert.Equal((byte)7, value.Value);
        Assert.True(value.StringToHex("1A2"));
        Assert.Equal((short)0x1A2, value.Value);
    }

    [Theory]
    [InlineData(new byte[] { 0x00, 0x06, 0x00, 0x02 }, BGMessageIndex.ResponseSystemAddressGet)] // length differs from the registered one
    [InlineData(new byte[] { 0x00, 0x02, 0x02, 0x00 }, BGMessageIndex.ResponseAttributesWrite)]  // not the command, nor the event 2,0
    [InlineData(new byte[] { 0x80, 0x0C, 0x02, 0x00 }, BGMessageIndex.EventAttributesValue)]
    public void HeaderFromTheWireMatchesOnlyItsRegisteredMessage(byte[] wire, BGMessageIndex expected) {
        // Direction 1 is set on the parsed header before comparing; Single fails if no message or
        // more than one matches, so each case also proves the match is unique.
        var header = new MessageHeader(wire) { Direction = 1 };
        Assert.Equal(expected, new BlueAPI().API.Single(x => x.Value.Header.Equals(header)).Key);
    }
}
