/*
 * Gathers the path segments of whatever is selected in OMSI's map editor and writes them as the
 * paths of a .sco file. Each add command asks MapHelper for the selected object or spline, then
 * for the path segments under its ID code, and appends one ExportObject; a failed look-up changes
 * only StatusMessage. Export walks the list in order, shifts each segment's tile-local position by
 * its tile's distance from the first segment's tile, and hands the ScoFile to CfgHelper to write
 * to FilePath. Export stays disabled until the list holds an entry.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Numerics;
using OmsiHook;
using OMSIPathExporter.Model;
using OMSIPathExporter.OMSIClasses;
using OMSITramEnchancer.Helpers;
using UniversalOMSIFileParser;

namespace OMSIPathExporter.ViewModels;

/// <summary>
/// Collects the path segments of the objects and splines selected in OMSI's map editor and exports
/// them as the paths of a .sco file. Holds no WinUI type, so that it runs without a window.
/// </summary>
public class MainViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// This class caches nothing read through the hook, so each command sees the map and selection
    /// as they are when it runs.
    /// </summary>
    private readonly OmsiHook.OmsiHook _omsi;
    private string _statusMessage = string.Empty;

    public MainViewModel(OmsiHook.OmsiHook omsi) {
        _omsi = omsi;
        AddSelectedObjectCommand = new RelayCommand(AddSelectedObject);
        AddSelectedSplineCommand = new RelayCommand(AddSelectedSpline);
        // Export indexes ExportObjects[0], so it is enabled only for a non-empty list;
        // AddExportObject raises CanExecuteChanged so bound controls re-check this predicate.
        ExportCommand = new RelayCommand(Export, () => ExportObjects.Count > 0);
    }

    /// <summary>
    /// Entries are exported in list order, and the first entry's first segment picks the origin
    /// tile for every position.
    /// </summary>
    public ObservableCollection<ExportObject> ExportObjects { get; } = [];

    /// <summary>
    /// Raises no change notification and is read only when Export runs; a failed write, as with the
    /// empty default, turns the status into a request for a path.
    /// </summary>
    public string FilePath { get; set; } = string.Empty;

    public string StatusMessage {
        get => _statusMessage;
        private set {
            _statusMessage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusMessage)));
        }
    }

    public RelayCommand AddSelectedObjectCommand { get; }
    public RelayCommand AddSelectedSplineCommand { get; }
    public RelayCommand ExportCommand { get; }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void AddSelectedObject() {
        if (!MapHelper.TryGetSelectedFileObject(_omsi, out OmsiFileObject? fileObject)) {
            StatusMessage = "No object is selected in the map editor.";
            return;
        }

        // An object has no parent spline, so its paths get a radius and gradients of 0 on export.
        AddExportObject(fileObject.IDCode, null);
    }

    private void AddSelectedSpline() {
        if (!MapHelper.TryGetSelectedFileSpline(_omsi, out OmsiFileSpline? fileSpline)) {
            StatusMessage = "No spline is selected in the map editor.";
            return;
        }

        // The spline is kept so Export can copy its radius and start and end gradients into each
        // of its paths.
        AddExportObject(fileSpline.IDCode, fileSpline);
    }

    /// <summary>
    /// No entry is compared with the list, so an ID already there is added again.
    /// </summary>
    private void AddExportObject(uint idCode, OmsiFileSpline? spline) {
        if (!MapHelper.TryFindPathSegments(_omsi, idCode, out OmsiPathSegment[] segments)) {
            StatusMessage = $"No path segments found for {idCode}.";
            return;
        }

        ExportObjects.Add(new ExportObject(idCode, segments, spline));
        // Raised after Add so the predicate already sees a count above zero.
        ExportCommand.RaiseCanExecuteChanged();
        StatusMessage = $"Added {idCode} with {segments.Length} path segments.";
    }

    /// <summary>
    /// Positions are taken relative to the origin of the tile of the first segment; OMSI's y axis
    /// points up, while a .sco path lists x, y (forward) and z (up).
    /// </summary>
    private void Export() {
        // The command predicate checks only the list count; this line also needs the first entry
        // to have a segment.
        int firstKachel = ExportObjects[0].PathSegments[0].Kachel;
        OmsiPoint origin = MapHelper.FindKachelPosition(_omsi, firstKachel);
        // The first tile's size scales the offsets of every tile, whatever that tile's own size.
        Vector2 kachelSize = MapHelper.GetKachelSize(_omsi, firstKachel);

        ScoFile scoFile = new();
        foreach (ExportObject exportObject in ExportObjects) {
            OmsiFileSpline? spline = exportObject.ParentSpline;
            foreach (OmsiPathSegment segment in exportObject.PathSegments) {
                OmsiPoint kachel = MapHelper.FindKachelPosition(_omsi, segment.Kachel);
                // Example: origin tile at (10, 20), segment tile at (11, 19), size 300 by 400
                // gives offsets 300 and -400, so a segment at x 1, z 2 is written at 301, -398.
                float offsetX = (kachel.x - origin.x) * kachelSize.X;
                float offsetY = (kachel.y - origin.y) * kachelSize.Y;
                // Rotation is reduced to a yaw angle, Reverse fills the path's direction, and
                // without a parent spline the radius and both gradients are 0.
                scoFile.scoPaths.Add(new ScoPath(segment.Position.x + offsetX, segment.Position.z + offsetY, segment.Position.y,
                    segment.Rotation.ToYaw(), spline?.Radius ?? 0, segment.Laenge, spline?.Steig_Start ?? 0, spline?.Steig_End ?? 0,
                    segment.Type, segment.Width, segment.Reverse, segment.Blinker) {
                    isCrossingProblem = segment.CrossingProblem,
                    switchDirection = segment.SwitchDir,
                });
            }
        }

        // The count is of paths written, one per segment across all entries.
        StatusMessage = new CfgHelper<ScoFile>(FilePath, scoFile).TrySerialize()
            ? $"Exported {scoFile.scoPaths.Count} paths to {FilePath}."
            : "Enter the path of the .sco file to export to.";
    }
}
