/*
 * Drives MainViewModel's commands against the two-tile map from TestMap, setting the editor
 * selection by hand before each command, then checking the list, the export command's state, the
 * status text and the .sco file that Export writes. xUnit makes a new instance for each test, so
 * each test gets its own map, view model and temporary folder, and the folder is deleted in
 * Dispose.
 */
using OmsiHook;
using OMSIPathExporter.OMSIClasses;
using OMSIPathExporter.ViewModels;
using UniversalOMSIFileParser;

namespace Tests;

public class MainViewModelTests : IDisposable
{
    /// <summary>
    /// A fresh map that the tests change only through the editor selection properties.
    /// </summary>
    private readonly OmsiHook.OmsiHook _omsi = TestMap.Create();
    private readonly MainViewModel _viewModel;
    private readonly string _directory = Directory.CreateTempSubdirectory().FullName;

    public MainViewModelTests()
    {
        _viewModel = new MainViewModel(_omsi);
    }

    public void Dispose() => Directory.Delete(_directory, true);

    /// <summary>
    /// Radius and both gradients are non-zero so the export test can see them copied into the
    /// spline's path.
    /// </summary>
    private readonly OmsiFileSpline _spline = new() { IDCode = 7, Radius = 50, Steig_Start = 1.5f, Steig_End = -2 };

    [Fact]
    public void AddSelectedObject_AddsItsPathSegmentsAndEnablesExport()
    {
        bool exportChanged = false;
        _viewModel.ExportCommand.CanExecuteChanged += (_, _) => exportChanged = true;
        // Disabled while the list is empty.
        Assert.False(_viewModel.ExportCommand.CanExecute(null));

        _omsi.Globals.ProgamManager.SelObjPri = new OmsiFileObject { IDCode = 5 };
        _viewModel.AddSelectedObjectCommand.Execute(null);

        var added = Assert.Single(_viewModel.ExportObjects);
        // Object 5 has one segment on each tile, so two are added.
        Assert.Equal((5u, 2), (added.Id, added.PathSegmentsCount));
        Assert.Null(added.ParentSpline);
        Assert.True(exportChanged);
        Assert.True(_viewModel.ExportCommand.CanExecute(null));
    }

    [Fact]
    public void AddSelectedSpline_KeepsTheSpline()
    {
        _omsi.Globals.ProgamManager.SelSplPri = _spline;
        _viewModel.AddSelectedSplineCommand.Execute(null);

        var added = Assert.Single(_viewModel.ExportObjects);
        // Spline 7 has a single segment, on tile 0.
        Assert.Equal((7u, 1), (added.Id, added.PathSegmentsCount));
        Assert.Same(_spline, added.ParentSpline);
    }

    [Fact]
    public void AddCommands_GiveAMessageAndKeepTheListWhenNothingCanBeAdded()
    {
        _viewModel.AddSelectedObjectCommand.Execute(null);
        Assert.Contains("No object is selected", _viewModel.StatusMessage);
        _viewModel.AddSelectedSplineCommand.Execute(null);
        Assert.Contains("No spline is selected", _viewModel.StatusMessage);

        // 99 is selected, but no segment has it as parent, so nothing is added and Export stays
        // disabled.
        _omsi.Globals.ProgamManager.SelObjPri = new OmsiFileObject { IDCode = 99 };
        _viewModel.AddSelectedObjectCommand.Execute(null);
        Assert.Contains("No path segments", _viewModel.StatusMessage);
        Assert.Empty(_viewModel.ExportObjects);
        Assert.False(_viewModel.ExportCommand.CanExecute(null));
    }

    [Fact]
    public void Export_WritesOnePathPerSegmentRelativeToTheFirstTile()
    {
        _omsi.Globals.ProgamManager.SelObjPri = new OmsiFileObject { IDCode = 5 };
        _omsi.Globals.ProgamManager.SelSplPri = _spline;
        _viewModel.AddSelectedObjectCommand.Execute(null);
        _viewModel.AddSelectedSplineCommand.Execute(null);
        _viewModel.FilePath = Path.Combine(_directory, "export.sco");

        _viewModel.ExportCommand.Execute(null);

        CfgHelper<ScoFile> reader = new(_viewModel.FilePath);
        List<ScoPath> paths = reader.Parse()!.scoPaths;
        Assert.Empty(reader.Errors);
        Assert.Contains("Exported 3 paths", _viewModel.StatusMessage);
        // Rows follow list order: object 5's two segments, then spline 7's. The spline row stays
        // at its tile-local position 0 and takes radius 50 and gradients 1.5 and -2 from the
        // spline, while the object rows get zeros there.
        Assert.Equal(
            [
                (10f, 20f, 2f, 0f, 12f, 0f, 0f, 1, 3f, 1, 2, true, 1),
                // Tile 1 lies one tile east and one tile south of tile 0, whose size is 300 by 400.
                (301f, -398f, 0.5f, 0f, 0f, 0f, 0f, 0, 0f, 0, 0, false, 0),
                (0f, 0f, 0f, 50f, 4f, 1.5f, -2f, 0, 2.5f, 0, 0, false, 0),
            ],
            paths.Select(path => (path.x, path.y, path.z, path.radius, path.length, path.gradStart, path.gradEnd, path.type,
                path.width, path.direction, path.blinker, path.isCrossingProblem, path.switchDirection)));
        // The first segment's quaternion is a 90 degree turn about y, so its yaw is 90 to three
        // decimal places.
        Assert.Equal(90f, paths[0].rotation, 3);
    }

    [Fact]
    public void Export_WithoutAFilePathGivesAMessage()
    {
        _omsi.Globals.ProgamManager.SelSplPri = _spline;
        _viewModel.AddSelectedSplineCommand.Execute(null);

        _viewModel.ExportCommand.Execute(null);

        // FilePath is still the empty default, so the write fails.
        Assert.Contains("Enter the path", _viewModel.StatusMessage);
    }
}
