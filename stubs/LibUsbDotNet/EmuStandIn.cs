// Stands in for the EMU device itself, the one device on the stand-in bus: it answers the register
// protocol behind the endpoints as EMU-DEVICE.md describes it (CRC-8 frames, the
// 64-record log block read with its CRC-32, application and bootloader registers, re-enumeration).
// The state is static: it lives in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LibUsbDotNet.DeviceNotify;
using Utilities;

namespace LibUsbDotNet
{
    internal static class EmuStandIn
    {
        public const int VID = 0xFFFF;
        public const int APPL_PID = 0x0046;
        public const int BTLR_PID = 0x0911;
        public const int Rev = 1300;
        public const string Serial = "EMU000000000001";
        public const string Manufacturer = "EMU Stand-In";
        public const int RECORD_SIZE = 48;
        public const int BLOCK_RECORDS = 64;
        public const int REENUMERATE_MS = 300;

        public static string Product(int pid) => pid == BTLR_PID ? "R22R44 EMU Bootloader" : "R22R44 EMU";

        private static readonly object sync = new object();
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // Bus
        private static bool present = true;
        private static bool bootloader = false;
        private static int generation = 0;      // changes each time the device leaves the bus

        // Registers
        private static byte bootMode = 0;
        private static readonly byte[] version = { 0x18, 0x00, 0x03, 0x01 };   // 1.3.0.24
        private static readonly byte[] apiVersion = { 0x00, 0x01, 0x00, 0x00 };
        private static readonly byte[] identifier = new byte[20];
        private static uint flightTime = 0;
        private static long clockOffsetTicks = 0;                            // device clock = host UTC + offset
        private static readonly byte[] limits = new byte[20];                // 0x3000..0x3013
        private static byte exceedFlags = 0;
        private static readonly byte[] mechanicReset = new byte[6];
        private static readonly byte[] tcr = new byte[4];
        private static readonly byte[] rtcCalibration = new byte[6];
        private static int calStatus = 0;
        private static uint flashAddress = 0;
        private static uint flashCRC = 0xFFFFFFFF;

        // Log
        private static readonly List<byte[]> log = new List<byte[]>();
        private static uint logStart, logStop, logIncrement;
        private static int readPos;
        private static long lastRead = -1;

        static EmuStandIn()
        {
            string path = Environment.GetEnvironmentVariable("EMU_STANDIN_LOG");
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                byte[] bytes = File.ReadAllBytes(path);
                for (int i = 0; i + RECORD_SIZE <= bytes.Length; i += RECORD_SIZE)
                    log.Add(Slice(bytes, i, RECORD_SIZE));
            }
            readPos = log.Count;
        }

        public static bool OnBus(out int pid, out int gen)
        {
            lock (sync)
            {
                pid = bootloader ? BTLR_PID : APPL_PID;
                gen = generation;
                return present;
            }
        }

        public static bool IsAttached(int gen)
        {
            lock (sync)
                return present && gen == generation;
        }

        // One frame from the host. False when the device is not there (for this handle);
        // reply is the answer frame, or null when there is nothing to answer.
        public static bool Transfer(int gen, byte[] frame, out byte[] reply)
        {
            reply = null;
            lock (sync)
            {
                if (!present || gen != generation)
                    return false;
                if (frame.Length < 5)
                    return true;
                int n = (frame[1] & 0x7F) + 1;
                ushort addr = (ushort)(frame[2] | (frame[3] << 8));
                if ((frame[1] & 0x80) != 0)
                {
                    if (frame.Length == n + 5 && frame[n + 4] == CRC8.BufferCRC8(frame, 1, (uint)n + 3))
                    {
                        byte[] data = Slice(frame, 4, n);
                        if (bootloader)
                            WriteBootloader(addr, data);
                        else
                            WriteApplication(addr, data);
                    }
                    return true;
                }
                if (frame[4] != CRC8.BufferCRC8(frame, 1, 3))
                    return true;
                if (!bootloader && addr == 0x5100 && n == BLOCK_RECORDS)
                {
                    reply = BlockRead(frame[0]);
                    return true;
                }
                byte[] value = bootloader ? ReadBootloader(addr) : ReadApplication(addr, n);
                if (value != null)
                {
                    reply = new byte[n + 5];
                    Array.Copy(frame, reply, 4);
                    Array.Copy(value, 0, reply, 4, Math.Min(n, value.Length));
                    reply[n + 4] = CRC8.BufferCRC8(reply, 1, (uint)n + 3);
                }
                return true;
            }
        }

        private static byte[] ReadBootloader(ushort addr)
        {
            switch (addr)
            {
                case 0x0040: return new[] { bootMode };
                case 0x0060: return BigEndian(~flashCRC);
                case 0x0100: return version;
                default: return null;
            }
        }

        private static void WriteBootloader(ushort addr, byte[] data)
        {
            switch (addr)
            {
                case 0x0000:
                    if (data.Length >= 4)
                    {
                        flashAddress = (uint)(data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3]);
                        flashCRC = 0xFFFFFFFF;
                    }
                    break;
                case 0x0010:    // block erase: nothing to keep
                    break;
                case 0x0020:
                    flashCRC = CRC32.CalcCRC32(data, data.Length, flashCRC);
                    flashAddress += (uint)data.Length;
                    break;
                case 0x0030: Reset(); break;
                case 0x0040: bootMode = data[0]; break;
            }
        }

        private static byte[] ReadApplication(ushort addr, int n)
        {
            if (addr >= 0x3000 && addr <= 0x3010 && (addr & 3) == 0)
                return Slice(limits, addr - 0x3000, 4);
            switch (addr)
            {
                case 0x0040: return new[] { bootMode };
                case 0x0060: return n >= 68 && n <= 77 ? ConvSensor() : null;
                case 0x00c1:
                    {
                        long ticks = (Now() - EPOCH).Ticks;
                        uint fraction = (uint)(ticks % TimeSpan.TicksPerSecond * 32768 / TimeSpan.TicksPerSecond);
                        return Concat(BigEndian((uint)(ticks / TimeSpan.TicksPerSecond)), new[] { (byte)(fraction >> 8), (byte)fraction });
                    }
                case 0x00c2:
                    {
                        byte[] r = (byte[])tcr.Clone();
                        if (tcr[3] > 0)
                            tcr[3]--;
                        return r;
                    }
                case 0x00ca: return rtcCalibration;
                case 0x00cc:
                    {
                        byte[] r = { (byte)calStatus, 0, 0, 0 };
                        if (calStatus > 0)
                            calStatus = (calStatus + 1) % 5;
                        return r;
                    }
                case 0x0100: return version;
                case 0x1000: return apiVersion;
                case 0x1010: return identifier;
                case 0x2000: return BitConverter.GetBytes(flightTime);
                case 0x2010:
                    {
                        long ticks = (Now() - EPOCH).Ticks;
                        uint ms = (uint)(ticks % TimeSpan.TicksPerSecond / TimeSpan.TicksPerMillisecond);
                        return Concat(BigEndian((uint)(ticks / TimeSpan.TicksPerSecond)), new[] { (byte)(ms >> 8), (byte)ms });
                    }
                case 0x4000: return new[] { exceedFlags };
                case 0x5010: return BitConverter.GetBytes((uint)log.Count);
                case 0x5020: return BitConverter.GetBytes(logStart);
                case 0x5030: return BitConverter.GetBytes(logStop);
                case 0x5040: return BitConverter.GetBytes(logIncrement);
                case 0x5100: return n == RECORD_SIZE ? NextRecord() : null;
                case 0x6018: return mechanicReset;
                default: return null;
            }
        }

        private static void WriteApplication(ushort addr, byte[] data)
        {
            int n = data.Length;
            if (addr >= 0x3000 && addr <= 0x3010 && (addr & 3) == 0)
            {
                Array.Copy(data, 0, limits, addr - 0x3000, Math.Min(n, 4));
                return;
            }
            switch (addr)
            {
                case 0x0030: Reset(); break;
                case 0x0040: bootMode = data[0]; break;
                case 0x00c1:
                    if (n >= 6)
                        SetClock(BitConverter.ToUInt32(data, 0), (data[4] | data[5] << 8) * TimeSpan.TicksPerSecond / 32768);
                    break;
                case 0x00c2:
                    Array.Copy(data, tcr, Math.Min(n, 3));
                    tcr[3] = 8;     // CIC counts down from here
                    break;
                case 0x00ca: Array.Copy(data, rtcCalibration, Math.Min(n, 6)); break;
                case 0x00cc: calStatus = 1; break;
                case 0x1010:
                    Array.Clear(identifier, 0, identifier.Length);
                    Array.Copy(data, identifier, Math.Min(n, identifier.Length));
                    break;
                case 0x2000: if (n >= 4) flightTime = BitConverter.ToUInt32(data, 0); break;
                case 0x2010: if (n >= 4) SetClock(BitConverter.ToUInt32(data, 0), 0); break;
                case 0x4000: exceedFlags = data[0]; break;
                case 0x5000:
                    if (data[0] == 0x01)
                    {
                        log.Clear();
                        readPos = 0;
                    }
                    break;
                case 0x5020: if (n >= 4) logStart = BitConverter.ToUInt32(data, 0); break;
                case 0x5030: if (n >= 4) logStop = BitConverter.ToUInt32(data, 0); break;
                case 0x5040: if (n >= 4) logIncrement = BitConverter.ToUInt32(data, 0); break;
                case 0x5100:
                    if (n == RECORD_SIZE)
                        log.Add(data);
                    else if (n == 1 && data[0] == 0x01)
                    {
                        readPos = log.FindIndex(r => Seconds(r) >= logStart);
                        if (readPos < 0)
                            readPos = log.Count;
                        lastRead = -1;
                    }
                    break;
                case 0x6018:
                    {
                        long ticks = (Now() - EPOCH).Ticks;
                        ushort ms = (ushort)(ticks % TimeSpan.TicksPerSecond / TimeSpan.TicksPerMillisecond);
                        Array.Copy(BitConverter.GetBytes(ms), 0, mechanicReset, 0, 2);
                        Array.Copy(BitConverter.GetBytes((uint)(ticks / TimeSpan.TicksPerSecond)), 0, mechanicReset, 2, 4);
                        exceedFlags = 0;
                    }
                    break;
            }
        }

        // The next record in [start, stop], at least 'increment' seconds after the last one returned
        private static byte[] NextRecord()
        {
            while (readPos < log.Count)
            {
                byte[] r = log[readPos++];
                uint s = Seconds(r);
                if (s < logStart || s > logStop)
                    continue;
                if (logIncrement != 0 && lastRead >= 0 && s < lastRead + logIncrement)
                    continue;
                lastRead = s;
                return r;
            }
            return null;
        }

        // [sync][count-1][addr lo][addr hi][48*count bytes][CRC-32 LE of all before it]
        private static byte[] BlockRead(byte syncByte)
        {
            List<byte[]> records = new List<byte[]>();
            byte[] r;
            while (records.Count < BLOCK_RECORDS && (r = NextRecord()) != null)
                records.Add(r);
            if (records.Count == 0)
                return null;
            int len = RECORD_SIZE * records.Count;
            byte[] reply = new byte[4 + len + 4];
            reply[0] = syncByte;
            reply[1] = (byte)(records.Count - 1);
            reply[2] = 0x00;
            reply[3] = 0x51;
            for (int i = 0; i < records.Count; i++)
                Array.Copy(records[i], 0, reply, 4 + RECORD_SIZE * i, RECORD_SIZE);
            Array.Copy(BitConverter.GetBytes(CRC32.CalcCRC32(reply, 4 + len, 0xFFFFFFFF)), 0, reply, 4 + len, 4);
            return reply;
        }

        // Sensor values (layout of RegisterClient.GetConvSensor) from the newest log record
        private static byte[] ConvSensor()
        {
            byte[] d = new byte[77];
            if (log.Count == 0)
                return d;
            byte[] r = log[log.Count - 1];
            float[] v = new float[19];
            v[0] = I16(r, 28) / 64f;                // EMU temperature: ambient
            v[1] = I16(r, 30) / 64f;                // manifold pressure
            v[2] = BitConverter.ToUInt16(r, 32) / 64f;
            for (int i = 0; i < 6; i++)
                v[3 + i] = I16(r, 14 + 2 * i) / 4f; // EGT 1..6
            v[10] = I16(r, 10) / 16f;               // CHT (resistances stay 0)
            v[12] = I16(r, 12) / 64f;               // OT
            v[14] = I16(r, 26) / 64f;               // OAT
            v[15] = Period(BitConverter.ToUInt16(r, 8));
            v[16] = Period(BitConverter.ToUInt16(r, 6));
            v[17] = BitConverter.ToUInt16(r, 36) / 64f;
            for (int i = 0; i < v.Length; i++)
                Array.Copy(BitConverter.GetBytes(v[i]), 0, d, 4 * i, 4);
            d[76] = (byte)(r[39] & 1);
            return d;
        }

        // Leave the bus now, come back shortly after as bootloader (0x0040 holds 1) or application
        private static void Reset()
        {
            int oldPid = bootloader ? BTLR_PID : APPL_PID;
            bool toBootloader = bootMode == 1;
            present = false;
            generation++;
            new Thread(() =>
            {
                DeviceNotifier.Raise(EventType.DeviceRemoveComplete, oldPid);
                Thread.Sleep(REENUMERATE_MS);
                lock (sync)
                {
                    bootloader = toBootloader;
                    flashCRC = 0xFFFFFFFF;
                    present = true;
                }
                DeviceNotifier.Raise(EventType.DeviceArrival, toBootloader ? BTLR_PID : APPL_PID);
            }) { IsBackground = true }.Start();
        }

        private static DateTime Now() => DateTime.UtcNow.AddTicks(clockOffsetTicks);

        private static void SetClock(uint seconds, long fractionTicks)
        {
            clockOffsetTicks = EPOCH.Ticks + seconds * TimeSpan.TicksPerSecond + fractionTicks - DateTime.UtcNow.Ticks;
        }

        private static float Period(ushort hz64) => hz64 == 0 ? 0f : 1e9f / (hz64 / 64f);

        private static short I16(byte[] b, int i) => BitConverter.ToInt16(b, i);

        private static uint Seconds(byte[] record) => BitConverter.ToUInt32(record, 2);

        private static byte[] BigEndian(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        private static byte[] Concat(byte[] a, byte[] b)
        {
            byte[] r = new byte[a.Length + b.Length];
            a.CopyTo(r, 0);
            b.CopyTo(r, a.Length);
            return r;
        }

        private static byte[] Slice(byte[] b, int offset, int n)
        {
            byte[] r = new byte[n];
            Array.Copy(b, offset, r, 0, n);
            return r;
        }
    }
}
