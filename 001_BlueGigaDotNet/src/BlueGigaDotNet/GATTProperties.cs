/*
 * Describes a GATT characteristic as a UUID, a value and a property map. The map starts with
 * Notify, Read, Write, Constant and WriteNoResponse all false, and Validate returns true for any
 * settings.
 */
namespace BlueGigaDotNet;

public class GATTCharacteristic {

    public Guid UUID;
    public GATTValue Value;

    public void GenerateUUID() {
        UUID = Guid.NewGuid();
    }

    public GATTProperties Properties = new GATTProperties();

}


public class GATTProperties: Dictionary<GATTPropertyType,bool> {

    public GATTProperties() : base() {
        this.Add(GATTPropertyType.Notify, false);
        this.Add(GATTPropertyType.Read, false);
        this.Add(GATTPropertyType.Write, false);
        this.Add(GATTPropertyType.Constant, false);
        this.Add(GATTPropertyType.WriteNoResponse, false);
    }

    public bool Validate() {
        return true;
    }

}
