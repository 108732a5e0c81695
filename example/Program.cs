// Starts the app as Unity would, then does a user action a line from standard input and prints the screen after each.
using System;

Scene.Start(args[0]);
Console.Write(Scene.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim() == string.Empty) continue;
    Console.WriteLine("> " + line);
    try
    {
        Scene.Act(line);
    }
    catch (Exception e)
    {
        Console.Error.WriteLine((e.InnerException ?? e).Message);
    }
    Console.Write(Scene.Screen());
}
