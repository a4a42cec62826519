// The start program: plays the engine's part for the game on a console; commands come one a line on standard input.
using System;

namespace Host
{
    public static class Program
    {
        public static void Main()
        {
            Game.Start();
            string line;
            while (!Game.Quitted && (line = Console.ReadLine()) != null)
                Console.Write(Game.Run(line));
        }
    }
}
