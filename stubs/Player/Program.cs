// The Player's entry point: starts at the first scene and runs the commands read from a file (the argument) or standard input.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace SimSpaceStation.Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            var player = new Player(Console.Out);
            player.Start();
            Console.WriteLine("SimSpaceStation Player: type help for the commands.");
            Console.Write(Screen.Text());
            for (var line = input.ReadLine(); line != null; line = input.ReadLine())
            {
                if (!player.Run(line))
                {
                    break;
                }
            }
            Engine.Quit();
            return 0;
        }
    }
}
