// Host: the game's console program: starts scene `menus`, then runs one command a line from standard input.
using System;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine("Gymnast host: data folder " + Application.persistentDataPath + " (commands: " + string.Join(", ", HostApp.Commands) + ")");
            HostApp.Start();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string output = HostApp.Execute(line);
                if (output.Length > 0)
                    Console.WriteLine(output);
            }
        }
    }
}
