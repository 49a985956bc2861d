/*
 * Builds a test fixture that joins a BlueGigaModule to a ModuleStandIn through a raw
 * pseudo-terminal pair made by socat in a temporary directory. It drives the module's Update loop
 * until a test's condition holds. Read and Write send a request from the Phone side. They then
 * pump until the count of matching responses grows past the count taken before the request.
 * Dispose releases the module, the phone, every socat process and the directory, and the
 * constructor calls it itself when setup throws. The assembly attribute makes tests in this
 * assembly run one at a time.
 */
using System.Diagnostics;
using System.Text;
using BlueGigaDotNet;
using BlueGigaStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BlueGigaDotNet.Tests;

/// <summary>BlueGigaModule on one end of a socat serial pair, the module/phone stand-in on the other.</summary>
sealed class Rig : IDisposable {
    /// <summary>
    /// Holds the pty links made by Pair; Dispose deletes it recursively with everything in it.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("bluegiga-tests").FullName;
    /// <summary>
    /// Every socat started by Pair, so Dispose can kill each one and wait for it.
    /// </summary>
    readonly List<Process> socats = new();
    public readonly ModuleStandIn Phone;
    public readonly BlueGigaModule Module;

    /// <summary>
    /// With connected set, the module advertises and the phone connects; the constructor returns
    /// only once Update has reported the connection, or fails at Pump's timeout.
    /// </summary>
    public Rig(bool connected = false) {
        try {
            var (host, device) = Pair("bt");
            Phone = new ModuleStandIn(device);
            Module = new BlueGigaModule(host);
            if (connected) {
                Module.Advertise();
                Phone.Connect();
                Pump(() => Module.IsConnected);
            }
        }
        catch {
            // Dispose runs on a half-built rig here, so Module or Phone may still be null; its
            // null-conditional calls cover that.
            Dispose();
            throw;
        }
    }

    /// <summary>
    /// Starts socat joining two raw, echo-free pseudo-terminals linked as name0 and name1 under
    /// dir, then polls for both links for at most 100 × 50 ms = 5 s. The paths are returned even if
    /// the links never appeared.
    /// </summary>
    public (string, string) Pair(string name) {
        string a = Path.Combine(dir, name + "0"), b = Path.Combine(dir, name + "1");
        socats.Add(Process.Start("socat", $"pty,raw,echo=0,link={a} pty,raw,echo=0,link={b}"));
        for (int i = 0; i < 100 && !(File.Exists(a) && File.Exists(b)); i++) Thread.Sleep(50);
        return (a, b);
    }

    /// <summary>Runs the program's loop (module.Update) until the condition holds.</summary>
    public void Pump(Func<bool> until, int timeoutMs = 5000) {
        var watch = Stopwatch.StartNew();
        while (!until()) {
            Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out");
            Module.Update();
        }
    }

    /// <summary>
    /// Counts the read responses the phone already has, so only a response arriving after this
    /// request ends the wait; the data returned is that of the latest response.
    /// </summary>
    public byte[] Read(ushort handle) {
        int before = Phone.Named("attributes_user_read_response").Length;
        Phone.Read(handle);
        Pump(() => Phone.Named("attributes_user_read_response").Length > before);
        return Phone.Named("attributes_user_read_response").Last().Data;
    }

    public void Write(ushort handle, params byte[] data) => Write(handle, data, 0);

    /// <summary>
    /// Like Read, it waits for the write-response count to grow past its value before the request.
    /// </summary>
    public void Write(ushort handle, byte[] data, ushort offset) {
        int before = Phone.Named("attributes_user_write_response").Length;
        Phone.Write(handle, data, offset);
        Pump(() => Phone.Named("attributes_user_write_response").Length > before);
    }

    public static string Ascii(IEnumerable<byte> data) => Encoding.ASCII.GetString(data.ToArray());

    /// <summary>
    /// Module goes before Phone, and each socat is killed and awaited before the directory holding
    /// its links is removed.
    /// </summary>
    public void Dispose() {
        Module?.Dispose();
        Phone?.Dispose();
        foreach (var socat in socats) {
            socat.Kill();
            socat.WaitForExit();
        }
        Directory.Delete(dir, true);
    }
}
