/*
 * Runs the program's jobs end to end. Each test builds a Rig, disposed when the test ends, and
 * acts through rig.Module or by writing attribute handles with rig.Write. It then checks what the
 * phone side recorded, read through Phone.Commands or by command name through Phone.Named. When a
 * result is not there at once, the test first passes rig.Pump the condition its assertions depend
 * on.
 */
using System.IO.Ports;
using Xunit;

namespace BlueGigaDotNet.Tests;

/// <summary>One test per job, the program driving the module stand-in over a serial pair.</summary>
public class JobTests {
    [Fact]
    public void AttachReadsAddressWritesStringsAndAdvertises() {
        using var rig = new Rig();
        rig.Module.Advertise();

        Assert.True(rig.Module.IsAttached);
        Assert.Equal("06:05:04:03:02:01", rig.Module.HardwareAddress.ToString());
        Assert.True(rig.Module.IsAdvertising && rig.Phone.Advertising);
        var commands = rig.Phone.Commands;
        // Indexes 7 and 8 below point into this sequence, so adding or moving a command here
        // shifts those two payload checks as well.
        Assert.Equal(new[] { "system_address_get", "connection_get_status", "attributes_write", "attributes_write", "attributes_write",
            "attributes_write", "attributes_write", "gap_set_adv_parameters", "gap_set_mode" }, commands.Select(c => c.Name));
        Assert.Equal(new[] { "3 ELBERA MD46 EMU", "8 MD46 EMU", "11 CallaVo Instruments and Avionics", "14 A18-10000", "17 1.0.0" },
            commands.Where(c => c.Name == "attributes_write").Select(c => c.Handle + " " + Rig.Ascii(c.Data)));
        Assert.Equal(new byte[] { 200, 0, 200, 0, 7 }, commands[7].Payload);
        Assert.Equal(new byte[] { 2, 1 }, commands[8].Payload);
    }

    [Fact]
    public void KeysDisconnectResetAdvertiseQuit() {
        using var rig = new Rig(connected: true);
        var (module, phone) = (rig.Module, rig.Phone);

        module.Disconnect(); module.Advertise(); // d
        rig.Pump(() => phone.Advertising);
        Assert.False(module.IsConnected || phone.Connected);

        module.Reset(); // r
        rig.Pump(() => phone.Named("system_reset").Length == 1);
        Assert.False(phone.Advertising);

        module.Advertise(); // a
        rig.Pump(() => phone.Advertising);

        if (module.IsAdvertising) module.StopAdvertising(); // q
        module.Disconnect();
        // Two disconnects are expected here: the one at the start of this test and the one just
        // above.
        rig.Pump(() => phone.Named("connection_disconnect").Length == 2);
        Assert.False(phone.Advertising || module.IsAdvertising);
    }

    [Fact]
    public void PhoneReadsModelAndLimitsThroughRegisterControlAndData() {
        using var rig = new Rig(connected: true);

        Assert.Equal("MD46 EMU", Rig.Ascii(rig.Read(8)));
        // The last byte, 0x14 or 20, matches the five 4-byte floats that the read of handle 25
        // returns below.
        rig.Write(21, 0x30, 0x00, 0x00, 0x14);
        Assert.Equal(new byte[] { 0x30, 0x00, 0x00, 0x14 }, rig.Read(21));
        var limits = rig.Read(25);
        Assert.Equal(new[] { 408f, 2718f, 260f, 245f, 705f }, Enumerable.Range(0, limits.Length / 4).Select(i => BitConverter.ToSingle(limits, 4 * i)));
    }

    [Fact]
    public void LogStartTimeWriteThenDumpNotifiesRecordsFromThatTime() {
        using var rig = new Rig(connected: true);
        uint start = rig.Module.Server.LogServer.LogReadStartTime.Seconds + 100; // the first flight has 150+ records, 1 s apart
        static byte[] Time(uint s) => BitConverter.GetBytes(s).Concat(new byte[2]).ToArray();

        // Time gives 6 bytes, the 4 BitConverter bytes of the seconds and 2 zero bytes. Padded
        // with 34 zeros that makes 40 bytes, and the second half is written at offset 20.
        byte[] block = Time(start).Concat(new byte[34]).ToArray(); // the whole 40-byte register block, in two 20-byte chunks
        rig.Write(21, 0x50, 0x20, 0, 6); rig.Write(25, block.Take(20).ToArray()); rig.Write(25, block.Skip(20).ToArray(), 20);
        // With records one second apart, an end of start + 3 allows at most four records, the
        // upper bound checked below.
        rig.Write(21, 0x50, 0x30, 0, 6); rig.Write(25, Time(start + 3));
        // The test relies on this write of 1 to start the dump, then pumps until LogDumpEnabled
        // reads false.
        rig.Write(21, 0x51, 0x00, 0, 1); rig.Write(25, 1);
        rig.Pump(() => !rig.Module.Server.LogDumpEnabled);

        var chunks = rig.Phone.Named("attributes_send");
        Assert.All(chunks, c => Assert.Equal(25, c.Handle));
        Assert.Equal(Enumerable.Range(0, chunks.Length).Select(i => (byte)(i % 3)), chunks.Select(c => c.Data[0])); // each record in 3 numbered chunks
        // Chunk(3) groups the notifications by record and drops each chunk's leading sequence byte
        // before joining the data.
        var records = chunks.Chunk(3).Select(record => record.SelectMany(c => c.Data.Skip(1)).ToArray()).ToArray();
        Assert.InRange(records.Length, 2, 4); // stopped at the end time
        Assert.Equal(start, BitConverter.ToUInt32(records[0], 0));
        var log = new RegisterServer().LogServer; // the same generated log
        log.LogReadStartTime = new EpochTime(start);
        // ReadLogEntry is called once per record, in order, on a fresh server holding the same
        // log, so the records must arrive in log order.
        Assert.All(records, record => Assert.Equal(log.ReadLogEntry(), record));
        Assert.All(records, record => Assert.Equal(record, new LogEntry(record).GetBytes())); // whole entries, that parse back
    }

    [Fact]
    public void SerialPassThroughBothWays() {
        using var rig = new Rig(connected: true);
        var (programEnd, terminalEnd) = rig.Pair("spp");
        using var spp = new SerialPort(programEnd);
        using var terminal = new SerialPort(terminalEnd);
        spp.Open(); terminal.Open();
        rig.Module.SerialSPP = spp;

        // Phone writes to handle 30 must come out at the terminal. Text typed at the terminal must
        // reach the phone as writes to handle 33.
        rig.Write(30, "hello"u8.ToArray());
        rig.Pump(() => terminal.BytesToRead >= 5);
        Assert.Equal("hello", terminal.ReadExisting());

        // short bursts while the program's loop runs: each reaches the phone whole, and no write is empty
        string sent = string.Concat(Enumerable.Range(0, 100).Select(i => "ping" + i));
        var writer = Task.Run(() => {
            for (int i = 0; i < 100; i++) {
                terminal.Write("ping" + i);
                Thread.Sleep(2);
            }
        });
        // The condition stays false while any byte of the sent text is missing or out of order in
        // the joined handle-33 data.
        rig.Pump(() => writer.IsCompleted && Rig.Ascii(rig.Phone.Named("attributes_write").Where(c => c.Handle == 33).SelectMany(c => c.Data)) == sent);
        Assert.DoesNotContain(rig.Phone.Named("attributes_write"), c => c.Handle == 33 && c.Data.Length == 0);
    }
}
