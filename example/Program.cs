using System;

// The host: registers the game's scenes, loads the menu, then runs one line of standard input a
// frame (see Play) until the input ends or the game quits.
Play.Start();
string line;
while (!UnityEngine.Host.QuitRequested && (line = Console.ReadLine()) != null)
{
    Play.Line(line, Console.Write);
}
