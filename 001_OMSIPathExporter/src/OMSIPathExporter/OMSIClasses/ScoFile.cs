/*
 * Describes a .sco scenery object as plain fields that UniversalOMSIFileParser attributes map onto
 * file keywords. ScoFile holds the object-wide settings and a list of ScoPath entries. Each
 * ScoPath carries one path's position, rotation, radius, length, gradients, type, width, direction
 * and blinker values.
 */
using System.Collections.Generic;
using UniversalOMSIFileParser;

namespace OMSIPathExporter.OMSIClasses {
    [CfgFileExtension(".sco")]
    public class ScoFile {
        [CfgOverwriteName("friendlyname")]
        public string friendlyName = "My Intersection";

        [CfgOverwriteName("groups")]
        public List<string> groups = new List<string> { "ExportedObjects", "Intersections" };

        /// <summary>
        /// The onlyeditor, absheight and nocollision flags all start as true for a new ScoFile.
        /// </summary>
        [CfgOverwriteName("onlyeditor")]
        public bool isOnlyEditor = true;

        [CfgOverwriteName("absheight")]
        public bool isAbsoluteHeight = true;

        [CfgOverwriteName("nocollision")]
        public bool hasNoCollision = true;

        /// <summary>
        /// The attributes tie the path keyword, and also crossingproblem and switchdir, to this
        /// list, with one keyword entry written per ScoPath.
        /// </summary>
        [CfgEachKeywordList]
        [CfgOverwriteName("path")]
        [CfgUseAlsoFor("crossingproblem", "switchdir")]
        public List<ScoPath> scoPaths = new();

        public string mesh = "Tra_Con.o3d";
    }

    public class ScoPath {
        public float x;
        public float y;
        public float z;
        public float rotation;
        public float radius;
        public float length;
        public float gradStart;
        public float gradEnd;
        public int type;
        public float width;
        public int direction;
        public int blinker;

        [CfgOverwriteName("crossingproblem")]
        public bool isCrossingProblem;

        [CfgOverwriteName("switchdir")]
        [CfgDoNotSerializeWhenDefaultValue(0)]
        public int switchDirection;

        /// <summary>
        /// Sets the twelve core values in parameter order; isCrossingProblem and switchDirection
        /// keep their defaults of false and 0 until set afterwards.
        /// </summary>
        public ScoPath(float x, float y, float z, float rotation, float radius, float length, float gradStart, float gradEnd, int type, float width, int direction, int blinker) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.rotation = rotation;
            this.radius = radius;
            this.length = length;
            this.gradStart = gradStart;
            this.gradEnd = gradEnd;
            this.type = type;
            this.width = width;
            this.direction = direction;
            this.blinker = blinker;
        }
    }
}
