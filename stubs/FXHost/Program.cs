// Stand-in for the FiveM host (its server with one game client), not FiveM's code. It loads both scripts on the
// resource folder given as its only argument, starts the resource, then reads commands from standard input.
using System;
using System.Globalization;
using System.Linq;
using CitizenFX.Core;
using CitizenFX.Core.Native;

API.ResourceFolder = args[0];
BaseScript.Register(new FenreNia.Server.ServerMain(), true);
BaseScript.Register(new FenreNia.Client.ClientMain(), false);
// Only server scripts get onResourceStart here. FiveM also raises it on clients.
BaseScript.Raise(true, "onResourceStart", "TelleRen-Tazed");
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    object[] values = words.Skip(2).Select(Parse).ToArray();
    switch (words.FirstOrDefault())
    {
        case "wait":
            BaseScript.RunFrames(int.Parse(words[1]));
            break;
        case "stunned":
            API.Stunned = bool.Parse(words[1]);
            break;
        case "client":
        case "server":
            BaseScript.Raise(words[0] == "server", words[1], values);
            break;
        case "state":
            Console.WriteLine($"timecycle={API.Timecycle ?? "none"} strength={API.Strength.ToString("0.00", CultureInfo.InvariantCulture)} "
                + $"shake={API.Shake ?? "none"} ragdoll={(API.OnGround ? "true" : "false")}");
            break;
    }
}

// A whole number, a list such as [1,7,0,0,0,0,911657153] (as FiveM hands gameEventTriggered its data), or text.
static object Parse(string word)
{
    if (int.TryParse(word, out int number))
    {
        return number;
    }
    return word.StartsWith("[") ? word.Trim('[', ']').Split(',').Select(item => (object)int.Parse(item)).ToList() : word;
}
