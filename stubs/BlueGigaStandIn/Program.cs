// Stands in for a BlueGiga BLE module and the phone connected to it: console front end of ModuleStandIn.
// Usage: BlueGigaStandIn <serial port path>; then type phone lines:
//   connect | read <handle> [offset] | write <handle> <hex bytes> | disconnect | quit
using System.Text;

namespace BlueGigaStandIn;

static class Program {
    static int Main(string[] args) {
        if (args.Length != 1) {
            Console.Error.WriteLine("usage: BlueGigaStandIn <serial port path>");
            return 2;
        }
        using var module = new ModuleStandIn(args[0]);
        module.Received += Print;
        Console.WriteLine($"BlueGiga module stand-in on {args[0]}");
        Console.WriteLine("phone: connect | read <handle> [offset] | write <handle> <hex bytes> | disconnect | quit");
        string line;
        while ((line = Console.ReadLine()) != null) {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try {
                switch (words.FirstOrDefault()) {
                    case null: break;
                    case "connect": module.Connect(); break;
                    case "read": module.Read(ushort.Parse(words[1]), words.Length > 2 ? ushort.Parse(words[2]) : (ushort)0); break;
                    case "write": module.Write(ushort.Parse(words[1]), Convert.FromHexString(string.Concat(words.Skip(2)))); break;
                    case "disconnect": module.Disconnect(); break;
                    case "quit": return 0;
                    default: Console.WriteLine("? connect | read <handle> [offset] | write <handle> <hex bytes> | disconnect | quit"); break;
                }
            }
            catch (Exception e) {
                Console.WriteLine("! " + e.Message);
            }
        }
        return 0;
    }

    static void Print(Command c) {
        Console.WriteLine(c.Name switch {
            "attributes_user_read_response" => "read response: " + Show(c.Data),
            "attributes_write" => $"attribute write, handle {c.Handle}: " + Show(c.Data),
            "attributes_send" => $"notification, handle {c.Handle}: " + Show(c.Data),
            "system_reset" => "system_reset: module reset, phone dropped, advertising stopped",
            _ => "answered " + c.Name + " " + Hex(c.Payload),
        });
    }

    static string Hex(byte[] data) => BitConverter.ToString(data).Replace('-', ' ');

    static string Show(byte[] data) =>
        Hex(data) + (data.Length > 0 && data.All(b => b >= 0x20 && b < 0x7F) ? $"  \"{Encoding.ASCII.GetString(data)}\"" : "");
}
