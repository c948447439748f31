// Stand-in for the Unity player's executable: starts JeweLife and lets a person play it by typed commands
// (from the keyboard or a piped file); see README.md for the commands and the settings.
using System;

namespace UnityPlayer
{
    public static class Program
    {
        public static int Main()
        {
            var player = new Player(Console.WriteLine);
            player.Start();
            var interactive = !Console.IsInputRedirected;
            while (true)
            {
                if (interactive)
                {
                    Console.Write("> ");
                }

                var line = Console.ReadLine();
                if (line == null || !player.Run(line))
                {
                    break;
                }
            }

            return 0;
        }
    }
}
