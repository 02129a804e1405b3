// Part of the phone stand-in (see Phone.cs): the console program that starts the app.
using System;

namespace Acquisition.PhoneHost;

/// <summary>dotnet run --project stubs/PhoneHost -- [--server URL] [--data DIR] [--offline]: starts the
/// app (with the network off if asked) and reads commands, one a line, printing the screen after each.</summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string server = null, data = null;
        var offline = false;
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--server" && i + 1 < args.Length) server = args[++i];
            else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (args[i] == "--offline") offline = true;
            else { Console.Error.WriteLine("usage: PhoneHost [--server URL] [--data DIR] [--offline]\n" + Phone.Help); return 2; }
        }
        using (var phone = new Phone(data, server))
        {
            var echo = Console.IsInputRedirected;
            Console.WriteLine($"server {phone.ServerUrl}, data {phone.DataDir}" + (phone.Server == null ? "" : $", user {phone.Server.Store.Users[0].Email} / {phone.Server.Store.Users[0].Password}"));
            if (offline) phone.Run("network off");
            Console.Write(phone.Start());
            string line;
            while (!phone.Quit && (line = Console.ReadLine()) != null)
            {
                if (echo) Console.WriteLine("> " + line);
                var screen = phone.Run(line);
                if (!phone.Quit) Console.Write("\n" + screen);
            }
        }
        return 0;
    }
}
