/*
 * Builds a two-tile test map and checks MapHelper's look-ups against it: resolving an instance's
 * path group to path IDs and segments, finding a spline's path ID and all segments of a parent ID,
 * finding a placed instance, tile positions and sizes, the editor selection, and the ID and
 * quaternion helpers. Each failing look-up is expected to return false with an empty or null
 * result. Segment(kachel, path) reads the map's arrays directly, so results are compared by
 * reference.
 */
using OmsiHook;
using OMSITramEnchancer.Helpers;

namespace Tests;

/// <summary>
/// Two tiles of a map, set up in the OmsiHook stand-in: object 5 has its path segments on both
/// tiles, and its first entry on tile 0 has no instance; spline 7 has one segment on tile 0.
/// </summary>
public static class TestMap
{
    public static OmsiHook.OmsiHook Create()
    {
        OmsiHook.OmsiHook omsi = new();
        // The quaternion (0, sin 45°, 0, cos 45°) is a 90 degree turn about y, which the yaw tests
        // expect as 90.
        OmsiPathSegment first = new()
        {
            Parent_IDCode = 5, Kachel = 0, Position = new D3DVector { x = 10, y = 2, z = 20 },
            Rotation = new D3DXQuaternion { y = MathF.Sin(MathF.PI / 4), w = MathF.Cos(MathF.PI / 4) },
            Laenge = 12, Width = 3, Type = 1, Reverse = 1, Blinker = 2, CrossingProblem = true, SwitchDir = 1,
        };
        // Parent 7 is the spline's ID; this segment sits at path index 1 of tile 0.
        OmsiPathSegment spline = new() { Parent_IDCode = 7, Kachel = 0, Laenge = 4, Width = 2.5f };
        OmsiPathSegment onSecondTile = new() { Parent_IDCode = 5, Kachel = 1, Position = new D3DVector { x = 1, y = 0.5f, z = 2 } };
        // Kachel 0 and group 0 point at tile 0's only path group, though the instance is listed
        // under tile 1's object entry.
        OmsiComplMapObjInst instance = new() { IDCode = 50, Kachel = 0, MyPathGroup = 0 };
        omsi.Globals.Map.Kacheln =
        [
            new OmsiMapKachel
            {
                // Width_N and Width_S are expected to come back as the tile size (300, 400); the
                // one path group names tile 0 path 1 and tile 1 path 0.
                Width_N = 300, Width_S = 400, PathSegments = [first, spline],
                PathGroups = [new OmsiPathGroup { Paths = [new OmsiPathID { kachel = 0, path = 1 }, new OmsiPathID { kachel = 1, path = 0 }] }],
                ObjectsFromFile = [new OmsiFileObject { IDCode = 5 }],
            },
            new OmsiMapKachel
            {
                Width_N = 250, Width_S = 260, PathSegments = [onSecondTile],
                ObjectsFromFile = [new OmsiFileObject { IDCode = 5, MyInstance = [instance] }],
            },
        ];
        // mapKachel links each info to its index in Kacheln; tile 1 lies one step further in x and
        // one step back in y.
        omsi.Globals.Map.KachelInfos =
        [
            new OmsiMapKachelInfo { position = new OmsiPoint { x = 10, y = 20 }, mapKachel = 0 },
            new OmsiMapKachelInfo { position = new OmsiPoint { x = 11, y = 19 }, mapKachel = 1 },
        ];
        return omsi;
    }
}

public class MapHelperTests
{
    private readonly OmsiHook.OmsiHook _omsi = TestMap.Create();

    private OmsiPathSegment Segment(int kachel, int path) => _omsi.Globals.Map.Kacheln[kachel].PathSegments[path];

    [Fact]
    public void PathLookUps_FollowPathGroupsAcrossTiles()
    {
        // Tile 1's object 5 entry holds the instance, whose Kachel 0 and MyPathGroup 0 lead back
        // to tile 0's group.
        OmsiComplMapObjInst instance = _omsi.Globals.Map.Kacheln[1].ObjectsFromFile[0].MyInstance[0];

        Assert.True(MapHelper.TryFindPathIds(_omsi, instance, out OmsiPathID[] paths));
        Assert.Equal([(0, 1), (1, 0)], paths.Select(path => (path.kachel, path.path)));
        // The ID (1, 0) names the only segment on tile 1.
        Assert.True(MapHelper.TryFindPathSegment(_omsi, paths[1], out OmsiPathSegment? byId));
        Assert.Same(Segment(1, 0), byId);
        // Index 1 takes the second entry of the instance's group, the same (1, 0).
        Assert.True(MapHelper.TryFindPathSegment(_omsi, instance, 1, out OmsiPathSegment? byGroup));
        Assert.Same(Segment(1, 0), byGroup);
        // Spline 7's segment is path 1 of tile 0.
        Assert.True(MapHelper.TryFindPathID(_omsi, 7, out OmsiPathID splinePath));
        Assert.Equal((0, 1), (splinePath.kachel, splinePath.path));
        // Only segments whose Parent_IDCode is 5 are expected, in tile order; the spline's segment
        // on tile 0 is left out.
        Assert.True(MapHelper.TryFindPathSegments(_omsi, 5, out OmsiPathSegment[] segments));
        Assert.Equal([Segment(0, 0), Segment(1, 0)], segments);
    }

    [Fact]
    public void PathLookUps_ReturnFalseOutsideTheMap()
    {
        // Tile 0 has one path group, so group 1 is out of range.
        Assert.False(MapHelper.TryFindPathIds(_omsi, new OmsiComplMapObjInst { Kachel = 0, MyPathGroup = 1 }, out OmsiPathID[] paths));
        Assert.Empty(paths);
        // Each case below goes one step past the map: tile 2 of two, path 1 of a one-segment tile,
        // a negative group, entry 2 of a two-entry group.
        Assert.False(MapHelper.TryFindPathSegment(_omsi, new OmsiPathID { kachel = 2, path = 0 }, out OmsiPathSegment? pastLastTile));
        Assert.Null(pastLastTile);
        Assert.False(MapHelper.TryFindPathSegment(_omsi, new OmsiPathID { kachel = 1, path = 1 }, out _));
        Assert.False(MapHelper.TryFindPathSegment(_omsi, new OmsiComplMapObjInst { Kachel = 0, MyPathGroup = -1 }, 0, out OmsiPathSegment? noGroup));
        Assert.Null(noGroup);
        Assert.False(MapHelper.TryFindPathSegment(_omsi, new OmsiComplMapObjInst { Kachel = 0, MyPathGroup = 0 }, 2, out _));
        // No segment has parent 99.
        Assert.False(MapHelper.TryFindPathID(_omsi, 99, out _));
        Assert.False(MapHelper.TryFindPathSegments(_omsi, 99, out OmsiPathSegment[] segments));
        Assert.Empty(segments);
    }

    [Fact]
    public void TryFindObject_SkipsEntriesWithoutInstances()
    {
        // Tile 0's entry for object 5 has no instance, so the one on tile 1, ID code 50, is
        // expected.
        Assert.True(MapHelper.TryFindObject(_omsi, 5, out OmsiComplMapObjInst? instance));
        Assert.Equal(50u, instance.IDCode);
        Assert.False(MapHelper.TryFindObject(_omsi, 6, out OmsiComplMapObjInst? missing));
        Assert.Null(missing);
    }

    [Fact]
    public void TileLookUps_MatchTheMapKachelId()
    {
        // Tile 1 resolves through the info whose mapKachel is 1.
        Assert.Equal((11, 19), (MapHelper.FindKachelPosition(_omsi, 1).x, MapHelper.FindKachelPosition(_omsi, 1).y));
        Assert.Equal(new(250, 260), MapHelper.GetKachelSize(_omsi, 1));
        // An unknown tile gives the default position and the size of the first tile.
        Assert.Equal((0, 0), (MapHelper.FindKachelPosition(_omsi, 9).x, MapHelper.FindKachelPosition(_omsi, 9).y));
        Assert.Equal(new(300, 400), MapHelper.GetKachelSize(_omsi, 9));
    }

    [Fact]
    public void Selection_IsFalseWhenNothingIsSelected()
    {
        // A fresh map has nothing selected.
        Assert.False(MapHelper.TryGetSelectedFileObject(_omsi, out _));
        Assert.False(MapHelper.TryGetSelectedFileSpline(_omsi, out _));

        OmsiFileObject fileObject = new();
        OmsiFileSpline fileSpline = new();
        _omsi.Globals.ProgamManager.SelObjPri = fileObject;
        _omsi.Globals.ProgamManager.SelSplPri = fileSpline;
        Assert.True(MapHelper.TryGetSelectedFileObject(_omsi, out OmsiFileObject? selectedObject));
        Assert.Same(fileObject, selectedObject);
        Assert.True(MapHelper.TryGetSelectedFileSpline(_omsi, out OmsiFileSpline? selectedSpline));
        Assert.Same(fileSpline, selectedSpline);
    }

    [Fact]
    public void Extensions_CompareIdsAndTurnQuaternionsIntoYaw()
    {
        OmsiPathID id = new() { kachel = 1, path = 2 };
        // Both fields must match; swapping them fails.
        Assert.True(id.SameAs(new OmsiPathID { kachel = 1, path = 2 }));
        Assert.False(id.SameAs(new OmsiPathID { kachel = 2, path = 1 }));
        // The default ID (0, 0) ahead of the match does not end the search.
        Assert.True(id.ContainsThis([new OmsiPathID(), new OmsiPathID { kachel = 1, path = 2 }]));
        Assert.False(id.ContainsThis([new OmsiPathID { kachel = 1, path = 3 }]));

        Assert.Equal(90f, Segment(0, 0).Rotation.ToYaw(), 3);
        // The identity quaternion gives a yaw of 0.
        Assert.Equal(0f, new D3DXQuaternion { w = 1 }.ToYaw());
        // ToDegrees takes a float in radians: pi gives 180.
        Assert.Equal(180f, MathF.PI.ToDegrees(), 3);
    }
}
