// Builds the example's scene, then runs one input step a line from standard input and prints
// what the screen shows after each.
using System;

DemoScene scene = DemoScene.Build();
for (string line; (line = Console.ReadLine()) != null;)
    Console.WriteLine(scene.Step(line) ?? scene.Screen());
