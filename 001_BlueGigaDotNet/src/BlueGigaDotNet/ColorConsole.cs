/*
 * Writes one line in the given color and then restores the previous foreground color.
 */
namespace BlueGigaDotNet;

public static class ColorConsole {
    public static void WriteLine(string message, ConsoleColor color) {
        ConsoleColor savedColor = Console.ForegroundColor;
        Console.ForegroundColor = color;
        Console.WriteLine(message);
        Console.ForegroundColor = savedColor;
    }
}
