/*
 * Represents a UTC time as whole seconds since 1970-01-01 plus a 0–999 millisecond part, with
 * conversions to and from DateTime and a 6-byte form. Comparison orders by seconds, then
 * milliseconds, and equality, hashing and the operators all rest on those two fields.
 * TotalMilliseconds is the combined view used by addition and AddMilliseconds to carry
 * milliseconds into seconds.
 */
namespace BlueGigaDotNet;

public class EpochTime {

    public static DateTime ORIGIN {
        get { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc); }
    }

    public EpochTime() {
        Seconds = 0;
        Milliseconds = 0;
    }

    public EpochTime(EpochTime copy) {
        Seconds = copy.Seconds;
        Milliseconds = copy.Milliseconds;
    }

    public EpochTime(uint seconds) {
        Seconds = seconds;
        Milliseconds = 0;
    }

    public EpochTime(uint seconds, ushort milliseconds) {
        Seconds = seconds;
        // Clamps instead of carrying, so 1500 is stored as 999 with the seconds unchanged.
        Milliseconds = Math.Min(milliseconds, (ushort)999);
    }

    /// <summary>
    /// Shorter arrays leave the missing fields at zero; 4 bytes set only Seconds.
    /// </summary>
    public EpochTime(byte[] data) {

        if (data.Length >= 4) {
            Seconds = BitConverter.ToUInt32(data, 0);
        }

        if (data.Length >= 6) {
            Milliseconds = BitConverter.ToUInt16(data, 4);
        }
    }

    public EpochTime(DateTime time) {

        EpochTime et = ConvertToEpoch(time);

        Seconds = et.Seconds;
        Milliseconds = et.Milliseconds;

    }

    /// <summary>
    /// 5 s and 250 ms read as 5250; setting 5250 stores 5 and 250.
    /// </summary>
    public UInt64 TotalMilliseconds {
        get { return ((UInt64)Seconds * 1000 + Milliseconds); }
        set { Seconds = (UInt32)(value / 1000); Milliseconds = (ushort)(value % 1000); }
    }

    public UInt32 Seconds;
    public UInt16 Milliseconds;

    public static EpochTime NOW {
        get { return ConvertToEpoch(DateTime.UtcNow); }
    }

    /// <summary>
    /// A result below zero is clamped to 0; Seconds 10 with AddSeconds(-30) gives 0.
    /// </summary>
    public void AddSeconds(int seconds) {
        int temp = (int)Seconds + seconds;
        if (temp < 0) {
            Seconds = 0; // Can't subtract seconds beyond the EPOCH
        }
        else {
            Seconds = (uint)temp;
        }
    }

    /// <summary>
    /// Goes through TotalMilliseconds so overflow carries: 999 ms plus 2 gives one more second and
    /// 1 ms.
    /// </summary>
    public void AddMilliseconds(ushort milliseconds) {
        TotalMilliseconds += milliseconds;
    }

    public static DateTime ConvertFromEpoch(uint seconds, ushort milliseconds) {
        return ORIGIN.AddSeconds(seconds).AddMilliseconds(milliseconds);
    }

    public static DateTime ConvertFromEpoch(EpochTime time) {
        return ConvertFromEpoch(time.Seconds, time.Milliseconds);
    }

    public static EpochTime ConvertToEpoch(uint seconds, ushort milliseconds) {
        return new EpochTime(seconds, milliseconds);
    }

    /// <summary>
    /// Seconds are truncated from TotalSeconds; Milliseconds take the TimeSpan's 0–999 millisecond
    /// part.
    /// </summary>
    public static EpochTime ConvertToEpoch(DateTime date) {
        var span = date.ToUniversalTime() - ORIGIN;
        return new EpochTime((uint)span.TotalSeconds, (ushort)(span.Milliseconds));
    }

    /// <summary>
    /// Produces the same 6-byte layout the byte[] constructor reads: 4 bytes of seconds, then 2 of
    /// milliseconds.
    /// </summary>
    public byte[] GetBytes() {

        // Seconds + Milliseconds
        return BitConverter.GetBytes(Seconds).Concat(BitConverter.GetBytes(Milliseconds)).ToArray();

    }

    public override string ToString() {
        DateTime dt = ConvertFromEpoch(this);
        return dt.ToLongDateString() + " " + dt.ToLongTimeString();
    }

    public EpochTime Copy(EpochTime time) {
        return (EpochTime)time.MemberwiseClone();
    }

    /// <summary>
    /// The zero time, 1970-01-01 00:00:00.000.
    /// </summary>
    public static EpochTime EPOCH = new EpochTime();

    public override bool Equals(object? obj) {
        if (!(obj is EpochTime)) return false;
        return (this == (EpochTime)obj);
    }

    /// <summary>
    /// Built from both fields, so times that compare equal hash equally.
    /// </summary>
    public override int GetHashCode() {
        return ((float)(Seconds * 1000 + Milliseconds)).GetHashCode();
    }

    public static bool operator <(EpochTime et1, EpochTime et2) { return Comparison(et1, et2) < 0; }
    public static bool operator >(EpochTime et1, EpochTime et2) { return Comparison(et1, et2) > 0; }
    public static bool operator ==(EpochTime et1, EpochTime et2) { return Comparison(et1, et2) == 0; }
    public static bool operator !=(EpochTime et1, EpochTime et2) { return Comparison(et1, et2) != 0; }
    public static bool operator >=(EpochTime et1, EpochTime et2) { return Comparison(et1, et2) >= 0; }
    public static bool operator <=(EpochTime et1, EpochTime et2) { return Comparison(et1, et2) <= 0; }
    /// <summary>
    /// Adds the combined millisecond counts and splits the sum back into seconds and milliseconds.
    /// </summary>
    public static EpochTime operator +(EpochTime et1, EpochTime et2) => new EpochTime() { TotalMilliseconds = et1.TotalMilliseconds + et2.TotalMilliseconds };

    private static int Comparison(EpochTime et1, EpochTime et2) {
        if (et1.Seconds < et2.Seconds) return -1;
        if (et1.Seconds > et2.Seconds) return 1;
        if (et1.Milliseconds < et2.Milliseconds) return -1;
        if (et1.Milliseconds > et2.Milliseconds) return 1;
        return 0;
    }

}
