/*
 * Holds one exported item: a numeric id, its OmsiHook path segments and, optionally, the
 * OmsiFileSpline passed in as its parent spline.
 */
using OmsiHook;

namespace OMSIPathExporter.Model {
    public class ExportObject {
        public ExportObject(uint id, OmsiPathSegment[] pathSegments, OmsiFileSpline? splineFile = null) {
            Id = id;
            PathSegments = pathSegments;
            ParentSpline = splineFile;
        }

        public uint Id { get; }
        public OmsiPathSegment[] PathSegments { get; }
        /// <summary>
        /// Read from the array each time, so it always matches PathSegments.
        /// </summary>
        public int PathSegmentsCount => PathSegments.Length;

        public OmsiFileSpline? ParentSpline { get; }
    }
}
