/*
 * Checks CfgHelper's reading and writing of OMSI-style config files, where a bracketed keyword
 * line names a field and the lines after it hold its value. TestConfig is read from files written
 * into a temporary folder, covering plain values, lists, enums, flags, objects built through
 * constructors, dictionaries, legacy and extra keywords, constructor choice by keyword or version,
 * and dependency files. SavedConfig is written with TrySerialize and read back, and the example
 * program's round trip runs through Program.Main. Errors are gathered in Errors while parsing goes
 * on, as the bad-section test shows.
 */
using System.Globalization;
using UniversalOMSIFileParser;
using UniversalOMSIFileParser.Example;

namespace Tests;

/// <summary>
/// Read by name ("Broken") or by number ("0" gives Off).
/// </summary>
public enum Status { Off, On, Broken }

[CfgFileExtension(".cfg")]
public class TestConfig
{
    /// <summary>
    /// Also read under [name], the only keyword the first test's file uses for it.
    /// </summary>
    [CfgOverwriteName("friendlyname")]
    [CfgLegacyVersions("name")]
    public string friendlyName = "";
    public int seats;
    public float mass;
    /// <summary>
    /// A flag: [hasGuy] with no value line sets it to true.
    /// </summary>
    public bool hasGuy;
    /// <summary>
    /// A count line, then that many items: "2", "Buses", "Test".
    /// </summary>
    public List<string> groups = [];
    /// <summary>
    /// Each [animations] keyword adds one item.
    /// </summary>
    [CfgEachKeywordList]
    public List<string> animations = [];
    /// <summary>
    /// Items run until an [end] line.
    /// </summary>
    [CfgUseEndKeyword]
    public List<int> axles = [];
    public Status status;
    public List<Status> states = [];
    /// <summary>
    /// Built through Seat's constructor, one line per parameter.
    /// </summary>
    public Seat? seat;
    /// <summary>
    /// A count, then for each door an index line and lines up to an empty one.
    /// </summary>
    public List<Door> doors = [];
    /// <summary>
    /// Keyed by each Channel's id; [animchannel] also fills it, and a [speed] that follows a
    /// channel sets that entry's speed.
    /// </summary>
    [CfgLegacyVersions("animchannel")]
    [CfgUseAlsoFor("speed")]
    public Dictionary<int, Channel> channels = [];
    /// <summary>
    /// Read under [mirror] and [oldmirror]; which Mirror constructor runs depends on the keyword
    /// and on the version given to CfgHelper.
    /// </summary>
    [CfgEachKeywordList]
    [CfgOverwriteName("mirror")]
    [CfgLegacyVersions("oldmirror")]
    public List<Mirror> mirrors = [];
    /// <summary>
    /// The value line names another file, which is parsed into this field.
    /// </summary>
    [CfgParseDependency]
    public Engine engine = new();
}

public class SavedConfig
{
    [CfgOverwriteName("friendlyname")]
    public string friendlyName = "";
    /// <summary>
    /// Left out of the file while it equals 0.
    /// </summary>
    [CfgDoNotSerializeWhenDefaultValue(0)]
    public int seats;
    public float mass;
    public bool hasGuy;
    /// <summary>
    /// A false flag is expected to be absent from the written file.
    /// </summary>
    public bool isHidden;
    public List<string> groups = [];
    public List<float> gears = [];
    [CfgUseEndKeyword]
    public List<int> axles = [];
    [CfgEachKeywordList]
    public List<string> animations = [];
    /// <summary>
    /// Not written to the file.
    /// </summary>
    [CfgDoNotSerialize]
    public string note = "";
    public Seat? seat;
    [CfgUseAlsoFor("speed")]
    public Dictionary<int, Channel> channels = [];
}

public class Seat(float x, float y)
{
    public float x = x;
    public float y = y;
}

public class Door(int index, [CfgReadTillEmptyString] List<string> lines)
{
    public int index = index;
    public List<string> lines = lines;
}

public class Channel(int id, string name)
{
    /// <summary>
    /// Used as this Channel's key in the dictionary.
    /// </summary>
    [CfgDictionaryKey]
    public int id = id;
    public string name = name;
    public float speed;
}

public class Mirror
{
    public string name = "";
    public int size;

    /// <summary>
    /// Chosen when the parse runs with version 15: name and size on two lines.
    /// </summary>
    [CfgUseConstructorOnlyForVersion(15)]
    public Mirror(string name, int size)
    {
        this.name = name;
        this.size = size;
    }

    /// <summary>
    /// Chosen for [oldmirror]: a size line only.
    /// </summary>
    [CfgUseConstructorOnlyFor("oldmirror")]
    public Mirror(int size)
    {
        this.size = size;
    }

    /// <summary>
    /// Used otherwise: a name line only, so size stays 0.
    /// </summary>
    public Mirror(string name)
    {
        this.name = name;
    }
}

/// <summary>
/// Matches the extension of the dependency file engine.eng.
/// </summary>
[CfgFileExtension(".eng")]
public class Engine
{
    public int power;
}

public class ParserTests : IDisposable
{
    private readonly string _directory = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_directory, true);

    private string Write(string name, params string[] lines)
    {
        string path = Path.Combine(_directory, name);
        File.WriteAllLines(path, lines);
        return path;
    }

    [Fact]
    public void Parse_ReadsValuesListsEnumsAndFlags()
    {
        // The line before the first keyword is skipped without an error.
        string path = Write("bus.cfg", "Comment line", "[name]", "Test bus", "[seats]", "42", "[mass]", "1.5", "[hasGuy]",
            "[groups]", "2", "Buses", "Test", "[animations]", "door", "[animations]", "wiper",
            "[axles]", "1", "2", "[end]", "[status]", "Broken", "[states]", "2", "On", "0");

        CfgHelper<TestConfig> helper = new(path);
        Assert.True(helper.TryParse(out TestConfig? config));

        Assert.Empty(helper.Errors);
        Assert.Equal("Test bus", config!.friendlyName);
        Assert.Equal(42, config.seats);
        Assert.Equal(1.5f, config.mass);
        Assert.True(config.hasGuy);
        Assert.Equal(["Buses", "Test"], config.groups);
        Assert.Equal(["door", "wiper"], config.animations);
        Assert.Equal([1, 2], config.axles);
        Assert.Equal(Status.Broken, config.status);
        Assert.Equal([Status.On, Status.Off], config.states);
    }

    [Fact]
    public void Parse_BuildsObjectsThroughTheirConstructors()
    {
        // Doors: count 2, then door 1 as "1", "front", "left", "" and door 2 as "2", "rear", "".
        string path = Write("objects.cfg", "[seat]", "1.5", "-2",
            "[doors]", "2", "1", "front", "left", "", "2", "rear", "",
            "[channels]", "1", "first", "[speed]", "1.5",
            "[channels]", "2", "second",
            "[animchannel]", "1", "repeated", "[speed]", "3",
            "[mirror]", "left", "[oldmirror]", "3");

        CfgHelper<TestConfig> helper = new(path);
        TestConfig config = helper.Parse()!;

        Assert.Empty(helper.Errors);
        Assert.Equal((1.5f, -2f), (config.seat!.x, config.seat.y));
        Assert.Equal([(1, "front,left"), (2, "rear")], config.doors.Select(door => (door.index, string.Join(",", door.lines))));
        // A repeated key keeps its first entry, and the keywords that follow it fill that entry.
        Assert.Equal([(1, "first", 3f), (2, "second", 0f)], config.channels.Values.Select(channel => (channel.id, channel.name, channel.speed)));
        // [mirror] without a version uses the name constructor, [oldmirror] the size one.
        Assert.Equal([("left", 0), ("", 3)], config.mirrors.Select(mirror => (mirror.name, mirror.size)));

        string versioned = Write("versioned.cfg", "[mirror]", "right", "7");
        // The second argument is the version; with 15, [mirror] reads a name and a size.
        Mirror mirror = new CfgHelper<TestConfig>(versioned, 15).Parse()!.mirrors.Single();
        Assert.Equal(("right", 7), (mirror.name, mirror.size));
    }

    [Fact]
    public void Parse_AddsToTheGivenInstanceAndReadsDependencyFiles()
    {
        Write("engine.eng", "[power]", "200");
        // engine.eng is named without a folder and is expected to be found beside bus.cfg.
        string path = Write("bus.cfg", "[groups]", "1", "Added", "[engine]", "engine.eng");
        TestConfig existing = new() { groups = ["Existing"] };

        // Given an instance, Parse fills it and returns that same object; lists keep their items
        // and gain the new ones.
        TestConfig config = new CfgHelper<TestConfig>(path, existing).Parse()!;

        Assert.Same(existing, config);
        Assert.Equal(["Existing", "Added"], config.groups);
        Assert.Equal(200, config.engine.power);
    }

    [Fact]
    public void Parse_ReportsMissingFilesAndBadSections()
    {
        CfgHelper<TestConfig> missing = new(Path.Combine(_directory, "missing.cfg"));
        // A missing file gives false, a null result and one error.
        Assert.False(missing.TryParse(out TestConfig? nothing));
        Assert.Null(nothing);
        Assert.Single(missing.Errors);

        CfgHelper<TestConfig> wrongExtension = new(Write("bus.txt", "[seats]", "3"));
        Assert.Null(wrongExtension.Parse());
        Assert.Contains("file extension", Assert.Single(wrongExtension.Errors));

        // Three problems in one file, an unknown keyword, a count that is not a number and a
        // dependency that does not exist, yet the [seats] after them is still read.
        string path = Write("bus.cfg", "[unknown]", "[groups]", "many", "[engine]", "missing.eng", "[seats]", "3");
        CfgHelper<TestConfig> helper = new(path);
        TestConfig config = helper.Parse()!;

        Assert.Equal(3, config.seats);
        Assert.Contains(helper.Errors, error => error.Contains("matches unknown"));
        Assert.Contains(helper.Errors, error => error.Contains("Could not set groups"));
        Assert.Contains(helper.Errors, error => error.Contains("Could not find dependency"));
    }

    [Fact]
    public void TrySerialize_WritesWhatParseReadsBack()
    {
        string path = Path.Combine(_directory, "saved.cfg");
        SavedConfig saved = new()
        {
            friendlyName = "Test bus", mass = 1.5f, hasGuy = true, groups = ["Buses", "Test"], gears = [0.5f, 2.25f], axles = [1, 2], animations = ["door", "wiper"],
            note = "not written", seat = new Seat(0.5f, -2), channels = { [1] = new Channel(1, "first") { speed = 2.5f } },
        };

        // Floats are written with a dot even where the culture's decimal separator is a comma.
        CultureInfo culture = CultureInfo.CurrentCulture;
        // The invariant culture with a comma as decimal separator; the finally block restores the
        // old culture so later tests are not affected.
        CultureInfo.CurrentCulture = new CultureInfo("") { NumberFormat = { NumberDecimalSeparator = "," } };
        try
        {
            Assert.True(new CfgHelper<SavedConfig>(path, saved).TrySerialize());
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        string text = File.ReadAllText(path);
        // seats is 0 and isHidden false, so neither keyword may appear.
        Assert.DoesNotContain("[seats]", text);
        Assert.DoesNotContain("[isHidden]", text);
        Assert.DoesNotContain("not written", text);

        CfgHelper<SavedConfig> helper = new(path);
        SavedConfig read = helper.Parse()!;
        Assert.Empty(helper.Errors);
        Assert.Equal("Test bus", read.friendlyName);
        Assert.Equal(1.5f, read.mass);
        Assert.True(read.hasGuy);
        Assert.False(read.isHidden);
        Assert.Equal(["Buses", "Test"], read.groups);
        Assert.Equal([0.5f, 2.25f], read.gears);
        Assert.Equal([1, 2], read.axles);
        Assert.Equal(["door", "wiper"], read.animations);
        Assert.Equal((0.5f, -2f), (read.seat!.x, read.seat.y));
        Channel channel = Assert.Single(read.channels.Values);
        // The speed written for the channel comes back on its dictionary entry.
        Assert.Equal((1, "first", 2.5f), (channel.id, channel.name, channel.speed));
    }

    [Fact]
    public void Example_PrintsTheConfigAndWritesItBack()
    {
        string input = Write("bus.cfg", "[friendlyname]", "Example bus", "[mass]", "11500.5", "[hasGuy]",
            "[groups]", "1", "Buses", "[animations]", "door_front", "[animations]", "door_rear");
        string output = Path.Combine(_directory, "written.cfg");

        // Main returns 0 after reading the input and writing the output.
        Assert.Equal(0, Program.Main([input, output]));

        BusConfig written = new CfgHelper<BusConfig>(output).Parse()!;
        Assert.Equal(("Example bus", 11500.5f, true), (written.friendlyName, written.mass, written.hasGuy));
        Assert.Equal(["Buses"], written.groups);
        // Each item is read from its own [animations] keyword.
        Assert.Equal(["door_front", "door_rear"], written.animations);
    }
}
