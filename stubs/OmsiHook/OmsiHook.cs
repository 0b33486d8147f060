// Stand-in for the OmsiHook library (another maker's NuGet package), which attaches to a running
// OMSI 2 and reads the game's memory on Windows. Neither the package nor the game is available on
// this machine, so this stand-in holds the same members as plain settable data that a caller (a
// test) fills in. Only the members this project calls are here, under OmsiHook's own names.
namespace OmsiHook;

public class OmsiHook
{
    public OmsiGlobals Globals { get; } = new();

    /// <summary>There is no OMSI 2 process to attach to here, so this completes at once.</summary>
    public Task AttachToOMSI() => Task.CompletedTask;
}

public class OmsiGlobals
{
    public OmsiProgMan ProgamManager { get; set; } = new();
    public OmsiMap Map { get; set; } = new();
}

public class OmsiProgMan
{
    /// <summary>The object selected in the map editor; null when nothing is selected.</summary>
    public OmsiFileObject? SelObjPri { get; set; }
    /// <summary>The spline selected in the map editor; null when nothing is selected.</summary>
    public OmsiFileSpline? SelSplPri { get; set; }
}
