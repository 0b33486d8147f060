// Stand-in for the map types of the OmsiHook library, holding as plain data what the library reads
// from OMSI 2's memory; see OmsiHook.cs.
namespace OmsiHook;

public class OmsiMap
{
    public OmsiMapKachel[] Kacheln { get; set; } = [];
    public OmsiMapKachelInfo[] KachelInfos { get; set; } = [];
}

public class OmsiMapKachel
{
    public OmsiPathGroup[] PathGroups { get; set; } = [];
    public OmsiPathSegment[] PathSegments { get; set; } = [];
    public OmsiFileObject[] ObjectsFromFile { get; set; } = [];
    public float Width_N { get; set; }
    public float Width_S { get; set; }
}

public class OmsiPathGroup
{
    public List<OmsiPathID> Paths { get; set; } = [];
}

public class OmsiFileObject
{
    public uint IDCode { get; set; }
    public OmsiComplMapObjInst[] MyInstance { get; set; } = [];
}

public class OmsiFileSpline
{
    public uint IDCode { get; set; }
    public float Radius { get; set; }
    public float Steig_Start { get; set; }
    public float Steig_End { get; set; }
}

public class OmsiMapObjInst
{
    public D3DVector Position { get; set; }
    public D3DXQuaternion Rotation { get; set; }
    public int Kachel { get; set; }
}

public class OmsiComplMapObjInst : OmsiMapObjInst
{
    public uint IDCode { get; set; }
    public int MyPathGroup { get; set; }
}

public class OmsiPathSegment : OmsiMapObjInst
{
    public uint Parent_IDCode { get; set; }
    public float Laenge { get; set; }
    public float Width { get; set; }
    public byte Type { get; set; }
    public byte Reverse { get; set; }
    public short Blinker { get; set; }
    public short SwitchDir { get; set; }
    public bool CrossingProblem { get; set; }
}

public struct OmsiPathID
{
    public int kachel;
    public int path;
}

public struct OmsiPoint
{
    public int x;
    public int y;
}

public struct OmsiMapKachelInfo
{
    public OmsiPoint position;
    public int mapKachel;
}

public struct D3DVector
{
    public float x;
    public float y;
    public float z;
}

public struct D3DXQuaternion
{
    public float x;
    public float y;
    public float z;
    public float w;
}
