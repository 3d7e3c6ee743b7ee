// Android's part: starts MainActivity, then takes the user's commands from standard input, one a line, and shows the
// screen after each, until quit or the end of the input. Commands and screen: see the README.
using System;
using Xamarin.Forms.Platform.Android;

var host = new Host();
Console.WriteLine(host.Start<SyroFen.MainActivity>());
string line;
while (!host.Quit && (line = Console.ReadLine()) != null)
{
    if (line.Trim().Length > 0)
        Console.WriteLine($"> {line}\n{host.Run(line)}");
}
