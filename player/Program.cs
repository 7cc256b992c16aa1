// The game's start. Type a button's number to click it, 'drag A B' to drop object A on object B,
// or 'quit'. Start with --endless for endless mode.
using System;

public static class Program
{
    public static void Main(string[] args)
    {
        GameScene scene = new GameScene(Array.IndexOf(args, "--endless") >= 0);
        scene.Run(3);
        Console.Write(scene.Show());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int number;
            if (words.Length == 3 && words[0] == "drag")
            {
                if (!scene.Drag(words[1], words[2]))
                    Console.WriteLine("Nothing named " + words[1] + " or " + words[2] + " is on screen.");
            }
            else if (words.Length == 1 && int.TryParse(words[0], out number) && number >= 1 && number <= scene.Buttons.Count)
                scene.Click(number);
            else
            {
                Console.WriteLine("Type a button's number, drag A B, or quit.");
                continue;
            }
            scene.Run(3);
            Console.WriteLine("----");
            Console.Write(scene.Show());
        }
    }
}
