namespace Oblatix.ManicTime.Server;

/// <summary>
/// The command line: an optional command ("addadmin") with -u NAME and -p PASSWORD, and
/// --json-console for console lines as JSON objects.
/// </summary>
public class ServerStartupArguments
{
    public string? Command { get; init; }

    public string? Username { get; init; }

    public string? Password { get; init; }

    public bool JsonConsole { get; init; }

    public static ServerStartupArguments Parse(string[] args)
    {
        string? command = null, username = null, password = null;
        var jsonConsole = false;
        for (var i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                // A trailing -u or -p with no value falls to default and throws, because it starts
                // with '-'.
                case "-u" when i + 1 < args.Length:
                    // A later -u or -p replaces an earlier one.
                    username = args[++i];
                    break;
                case "-p" when i + 1 < args.Length:
                    password = args[++i];
                    break;
                case "--json-console":
                    jsonConsole = true;
                    break;
                default:
                    // Only one bare word is accepted. For example, "addadmin x" throws on "x".
                    if (command != null || args[i].StartsWith('-'))
                        throw new ArgumentException("Unknown argument: " + args[i]);
                    command = args[i];
                    break;
            }
        }

        return new ServerStartupArguments { Command = command, Username = username, Password = password, JsonConsole = jsonConsole };
    }
}
