/*
 * One engine log sample: a timestamp plus rotor and engine speed, temperatures, six EGT readings,
 * pressures, flags and four trailing fields. The byte[] constructor and GetBytes use the same
 * field order through BinaryReader and BinaryWriter, making a 40-byte record: 6 bytes of time,
 * then the fields in declaration order. CSVString and the string[] constructor produce no fields.
 */
using System;
using System.IO;
using System.Text;

namespace BlueGigaDotNet;

public class LogEntry {

	public ushort RotorRPM;
	public ushort EngineRPM;
	public short CylinderHeadTemp;
	public short OilTemp;
	public short[] EGT = new short[6];
	public short OutsideAirTemp;
	public short AmbientAirTemp;
	public short ManifoldPressure;
	public ushort AmbientPressure;
	public byte ExceedanceFlags;
	public byte SampleRate; // AE-46 only. Discard for AE-44
	public short GovernorVoltage; // AE-46 only. Discard for AE-44
	public byte EnableVoltage; // AE-46 only. Discard for AE-44
	public byte GovernorSwitch; // AE-46 only. Discard for AE-44

	public EpochTime TimeStamp {
		get;
		set;
	}

	public LogEntry() {

		TimeStamp = new EpochTime();

	}

	/// <summary>
	/// Needs at least 40 bytes, or BinaryReader throws EndOfStreamException; any extra bytes are
	/// ignored.
	/// </summary>
	public LogEntry(byte[] data) {
		MemoryStream ms = new MemoryStream(data);
		BinaryReader br = new BinaryReader(ms);

		UInt32 time = br.ReadUInt32();
		ushort millis = br.ReadUInt16();

		TimeStamp = EpochTime.ConvertToEpoch(time, millis);

		RotorRPM = br.ReadUInt16();
		EngineRPM = br.ReadUInt16();

		CylinderHeadTemp = br.ReadInt16();
		OilTemp = br.ReadInt16();

		for (int i = 0; i < 6; i++) {
			EGT[i] = br.ReadInt16();
		}
		OutsideAirTemp = br.ReadInt16();
		AmbientAirTemp = br.ReadInt16();

		ManifoldPressure = br.ReadInt16();
		AmbientPressure = br.ReadUInt16();

		ExceedanceFlags = br.ReadByte();
		SampleRate = br.ReadByte();

		GovernorVoltage = br.ReadInt16();
		EnableVoltage = br.ReadByte();
		GovernorSwitch = br.ReadByte();

	}

	public LogEntry(string[] values) {
	}

	public static string CSVHeader = "Timestamp,Rotor Hz,Engine Hz,CHT,OT,EGT1,EGT2,EGT3,EGT4,EGT5,EGT6,Outside Air Temp,Ambient Temp,Manifold Pressure,Ambient Pressure,Status";

	public byte[] GetBytes() {

		MemoryStream ms = new MemoryStream();
		BinaryWriter bw = new BinaryWriter(ms);

		bw.Write(TimeStamp.GetBytes());
		bw.Write(RotorRPM);
		bw.Write(EngineRPM);
		bw.Write(CylinderHeadTemp);
		bw.Write(OilTemp);
		foreach (short e in EGT) {
			bw.Write(e);
		}
		bw.Write(OutsideAirTemp);
		bw.Write(AmbientAirTemp);
		bw.Write(ManifoldPressure);
		bw.Write(AmbientPressure);
		bw.Write(ExceedanceFlags);
		bw.Write(SampleRate);
		bw.Write(GovernorVoltage);
		bw.Write(EnableVoltage);
		bw.Write(GovernorSwitch);

		bw.Flush();

		return ms.ToArray();

	}

	public string CSVString() {

		StringBuilder sb = new StringBuilder();

		return sb.ToString();

	}

	public override string ToString() {
		return TimeStamp.ToString();
	}

	/// <summary>
	/// SampleRate and GovernorSwitch are left as they were; EGT values run 1600, 1604 and so on up
	/// to 1620.
	/// </summary>
	public void SetTestValues() {

		RotorRPM = 2917;
		EngineRPM = 6080;
		CylinderHeadTemp = 848;
		OilTemp = 520;

		for (int i = 0; i < 6; i++) {
			EGT[i] = (short)((400 + i) * 4);
		}

		OutsideAirTemp = -180;
		AmbientAirTemp = -80;
		ManifoldPressure = 403;
		AmbientPressure = 402;
		ExceedanceFlags = 42;
		GovernorVoltage = 0;
		EnableVoltage = 0;
	}
}
