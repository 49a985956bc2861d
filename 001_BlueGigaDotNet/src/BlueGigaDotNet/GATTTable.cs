/*
 * A GATT table is a list of services, each with a UUID, a description, a Primary flag defaulting
 * to true and its characteristics; GetXML returns an empty string.
 */
namespace BlueGigaDotNet;

public class GATTTable: List<GATTService> {
    public GATTTable() : base() {

    }

    public string GetXML() {
        return "";
    }

}

public class GATTService {

    public Guid UUID;

    public string Description;

    public void GenerateUUID() {
        UUID = Guid.NewGuid();
    }

    public bool Primary = true;

    public List<GATTCharacteristic> Characteristics = new List<GATTCharacteristic>();
}
