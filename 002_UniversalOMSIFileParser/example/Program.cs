namespace UniversalOMSIFileParser.Example;

/// <summary>
/// Parses the config file named first on the command line into a <see cref="BusConfig"/>, prints
/// its fields and the parser's errors, and writes it back out to the second path.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("Usage: Example <input.cfg> <output.cfg>");
            return 2;
        }

        CfgHelper<BusConfig> reader = new(args[0]);
        bool parsed = reader.TryParse(out BusConfig? bus);
        foreach (string error in reader.Errors)
        {
            Console.WriteLine(error);
        }

        if (!parsed)
        {
            return 1;
        }

        Console.WriteLine($"friendlyname: {bus!.friendlyName}");
        Console.WriteLine($"mass: {bus.mass}");
        Console.WriteLine($"hasGuy: {bus.hasGuy}");
        Console.WriteLine($"groups: {string.Join(", ", bus.groups)}");
        Console.WriteLine($"animations: {string.Join(", ", bus.animations)}");

        if (!new CfgHelper<BusConfig>(args[1], bus).TrySerialize())
        {
            Console.WriteLine($"Could not write {args[1]}");
            return 1;
        }

        Console.WriteLine($"Written to {args[1]}");
        return 0;
    }
}

[CfgFileExtension(".cfg")]
public class BusConfig
{
    [CfgOverwriteName("friendlyname")]
    public string friendlyName = "";

    public float mass;

    public bool hasGuy;

    public List<string> groups = [];

    [CfgEachKeywordList]
    public List<string> animations = [];
}
