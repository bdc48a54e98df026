// The start: loads the plug-in into the example level, lands the ship and takes commands, one a line.
using System;
using EvilSealMF.Example;

Game game = new Game();
game.Land();
Console.WriteLine(Game.Help);
while (true)
{
    if (!Console.IsInputRedirected) Console.Write("> ");
    string line = Console.ReadLine();
    if (line == null || line.Trim() == "quit") break;
    game.Execute(line);
}
