// The console host: does the engine's part (main loop, input, showing texts) for the game.
namespace Play;

public static class Program
{
    public static void Main(string[] args) { System.Console.WriteLine(SlotMachine.SignalName.Spin); }
}
