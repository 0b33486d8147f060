using OmsiHook;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;

namespace OMSITramEnchancer.Helpers
{
    public static class MapHelper
    {
        /// <summary>
        /// Attempts to retrieve the currently selected <see cref="OmsiFileObject"/> via the <see cref="OmsiHook"/> instance.
        /// </summary>
        /// <param name="instance">The <see cref="OmsiHook"/> instance to retrieve the selected object from.</param>
        /// <param name="selectedFileObject">The currently selected <see cref="OmsiFileObject"/>, if available; otherwise, null.</param>
        /// <returns><code>true</code> if an object is currently selected; otherwise, <code>false</code>.</returns>
        public static bool TryGetSelectedFileObject(OmsiHook.OmsiHook instance, [MaybeNullWhen(false)] out OmsiFileObject selectedFileObject)
        {
            selectedFileObject = instance.Globals.ProgamManager.SelObjPri;
            return selectedFileObject != null;
        }

        /// <summary>
        /// Attempts to retrieve the currently selected <see cref="OmsiFileSpline"/> via the <see cref="OmsiHook"/> instance.
        /// </summary>
        /// <param name="instance">The <see cref="OmsiHook"/> instance to retrieve the selected spline from.</param>
        /// <param name="selectedFileSpline">The currently selected <see cref="OmsiFileSpline"/>, if available; otherwise, null.</param>
        /// <returns><code>true</code> if a spline is currently selected; otherwise, <code>false</code>.</returns>
        public static bool TryGetSelectedFileSpline(OmsiHook.OmsiHook instance, [MaybeNullWhen(false)] out OmsiFileSpline selectedFileSpline)
        {
            selectedFileSpline = instance.Globals.ProgamManager.SelSplPri;
            return selectedFileSpline != null;
        }

        /// <summary>
        /// Attempts to identify all path segments the specified <see cref="OmsiComplMapObjInst"/> is moving on.
        /// </summary>
        /// <param name="instance">The <see cref="OmsiHook"/> instance to use for path discovery.</param>
        /// <param name="objectInstance">The object instance that is to be checked.</param>
        /// <param name="paths">A collection of <see cref="OmsiPathID"/>s, if found; otherwise, an empty collection.</param>
        /// <returns><code>true</code> if the object instance's path group is defined; otherwise, <code>false</code>.</returns>
        public static bool TryFindPathIds(OmsiHook.OmsiHook instance, OmsiComplMapObjInst objectInstance, out OmsiPathID[] paths)
        {
            // Set before the range check so that callers get an empty array rather than null when
            // false is returned.
            paths = [];
            // Path group indices are local to the tile in objectInstance.Kachel, not global to the
            // map.
            var pathGroups = instance.Globals.Map.Kacheln[objectInstance.Kachel].PathGroups;
            // MyPathGroup indexes the path groups of the object's own tile, so it is checked
            // against that tile's count; a negative value or one past the end means no group, and
            // paths stays empty.
            if (objectInstance.MyPathGroup < 0 || objectInstance.MyPathGroup >= pathGroups.Length)
            {
                return false;
            }
            else
            {
                paths = pathGroups[objectInstance.MyPathGroup].Paths.ToArray();
                return true;
            }
        }

        /// <summary>
        /// Find all path segments with a given <see cref="OmsiFileSpline.IDCode"/>.
        /// </summary>
        /// <remarks>Spline segments hold a reference to the <see cref="OmsiComplMapObjInst.IDCode"/> they are assigned to in their <see cref="OmsiPathSegment.Parent_IDCode"/> property.</remarks>
        /// <param name="instance">The <see cref="OmsiHook"/> instance to retrieve path segments from.</param>
        /// <param name="idCode">The <see cref="OmsiComplMapObjInst.IDCode"/> of the object that each <see cref="OmsiFileSpline"/> to be found should spawn.</param>
        /// <param name="pathSegments">A <see cref="OmsiPathSegment"/>-array containing all splines with the specified <paramref name="idCode"/>, if at least one spline has been found; otherwise, an empty array.</param>
        /// <returns><code>true</code> if at least one spline with the specified <paramref name="idCode"/> has been found; otherwise, <code>false</code>.</returns>
        public static bool TryFindPathSegments(OmsiHook.OmsiHook instance, uint idCode, out OmsiPathSegment[] pathSegments)
        {
            List<OmsiPathSegment> segments = [];
            // Every tile is scanned because the segments sharing one parent ID can lie on several
            // tiles; the result keeps tile order, then segment order within each tile.
            foreach (OmsiMapKachel kachel in instance.Globals.Map.Kacheln)
            {
                segments.AddRange(kachel.PathSegments.Where(p => p.Parent_IDCode == idCode));
            }

            int i = 0;
            // The array is sized to the match count, so no matches give an empty array and a false
            // result.
            pathSegments = new OmsiPathSegment[segments.Count];
            foreach (var segment in segments)
            {
                pathSegments[i] = segment;
                i++;
            }
            return pathSegments.Length > 0;
        }

        /// <summary>
        /// Attempts to find a particular <see cref="OmsiPathSegment"/> based on its corresponding <see cref="OmsiPathID"/>.
        /// </summary>
        /// <remarks>Wrapper for direct indexing of the <see cref="OmsiGlobals.Map"/> object.</remarks>
        /// <param name="instance">The <see cref="OmsiHook"/> instance to use for path segment retrieval.</param>
        /// <param name="pathID">The <see cref="OmsiPathID"/> to retrieve from.</param>
        /// <param name="pathSegment">The wanted <see cref="OmsiPathSegment"/>, if found; otherwise, null.</param>
        /// <returns><code>true</code> if a path segment identified by <paramref name="pathID"/> exists; otherwise, <code>false</code>.</returns>
        public static bool TryFindPathSegment(OmsiHook.OmsiHook instance, OmsiPathID pathID, [MaybeNullWhen(false)] out OmsiPathSegment pathSegment)
        {
            // Assigned first so that both failure exits leave the out parameter null.
            pathSegment = null;

            // Checks the tile index before indexing, so an ID past the last tile yields false
            // instead of an exception.
            if (pathID.kachel >= instance.Globals.Map.Kacheln.Length)
            {
                return false;
            }

            OmsiMapKachel mapKachel = instance.Globals.Map.Kacheln[pathID.kachel];
            // The path index is only meaningful within the resolved tile, so it is bounded by that
            // tile's segment count.
            if (pathID.path >= mapKachel.PathSegments.Length)
            {
                return false;
            }

            pathSegment = mapKachel.PathSegments[pathID.path];
            return true;
        }

        /// <summary>
        /// Attempts to find a<see cref="OmsiComplMapObjInst"/> in the map with the corresponding <paramref name="id"/>.
        /// </summary>
        /// <param name="instance">The <see cref="OmsiHook"/> instance to retrieve an object instance from.</param>
        /// <param name="id">The <see cref="OmsiFileObject.IDCode"/> of the object to search.</param>
        /// <param name="objectInstance">The <see cref="OmsiComplMapObjInst"/>, it it can be found; otherwise, null.</param>
        /// <returns><code>true</code>, if an <see cref="OmsiComplMapObjInst"/> with the corresponding <paramref name="id"/> has been found; otherwise, <code>false</code>.</returns>
        public static bool TryFindObject(OmsiHook.OmsiHook instance, uint id, [MaybeNullWhen(false)] out OmsiComplMapObjInst objectInstance)
        {
            // Tiles are searched in array order and the first usable match wins.
            foreach (var mapKachel in instance.Globals.Map.Kacheln)
            {
                foreach (var globalObjectInstance in mapKachel.ObjectsFromFile)
                {
                    if (globalObjectInstance.IDCode == id)
                    {
                        // An entry whose ID matches but which has no instances is skipped and the
                        // search goes on, so a later tile can still supply a match.
                        if (globalObjectInstance.MyInstance.Length > 0)
                        {
                            // Only the first instance of the matching entry is returned, even if
                            // it has several.
                            objectInstance = globalObjectInstance.MyInstance[0];
                            return true;
                        }
                    }
                }
            }

            // Reached when no tile has a matching entry with at least one instance.
            objectInstance = null;
            return false;
        }

        /// <summary>
        /// Attempts to find an <see cref="OmsiPathSegment"/> through an <see cref="OmsiComplMapObjInst"/>'s path.
        /// </summary>
        /// <param name="instance">The <see cref="OmsiHook"/> instance to use to retrieve an <see cref="OmsiPathSegment"/>.</param>
        /// <param name="objectInstance">The <see cref="OmsiComplMapObjInst"/> whose path is to be followed.</param>
        /// <param name="idx">The index in the instance's <see cref="OmsiPathGroup"/> to use.</param>
        /// <param name="pathSegment">The resulting <see cref="OmsiPathSegment"/>, if found; otherwise, null.</param>
        /// <returns><code>true</code> if <paramref name="objectInstance"/> has a valid <see cref="OmsiPathGroup"/> holding <paramref name="idx"/> and that path's segment exists; otherwise, <code>false</code>.</returns>
        public static bool TryFindPathSegment(OmsiHook.OmsiHook instance, OmsiComplMapObjInst objectInstance, uint idx, [MaybeNullWhen(false)] out OmsiPathSegment pathSegment)
        {
            pathSegment = null;
            if (!TryFindPathIds(instance, objectInstance, out OmsiPathID[] paths) || idx >= paths.Length)
            {
                return false;
            }

            // Resolves in two hops: the object's tile and path group give the idx-th OmsiPathID,
            // and that ID names its own tile, which can differ from the object's tile, and a
            // segment index within it.
            OmsiPathID pathID = paths[idx];
            return TryFindPathSegment(instance, pathID, out pathSegment);
        }

        /// <summary>
        /// Attempts to find the <see cref="OmsiPathID"/> of the <see cref="OmsiPathSegment"/> that is in use by the vehicle whose <see cref="OmsiFileSpline.IDCode"/> matches <paramref name="splineId"/>, if any is found.
        /// </summary>
        /// <param name="instance">The <see cref="OmsiHook"/> instance to use for path segment retrieval.</param>
        /// <param name="splineId">The <see cref="OmsiFileSpline.IDCode"/> of the <see cref="OmsiPathSegment"/> to retrieve.</param>
        /// <param name="path">The <see cref="OmsiPathID"/> of the <see cref="OmsiPathSegment"/> whose <see cref="OmsiPathSegment.Parent_IDCode"/> matches the specified <paramref name="splineId"/>, if found; otherwise, the default value.</param>
        /// <returns><code>true</code>, if an <see cref="OmsiPathSegment"/> whose <see cref="OmsiPathSegment.Parent_IDCode"/> matches <paramref name="splineId"/> exists; otherwise, <code>false</code>.</returns>
        public static bool TryFindPathID(OmsiHook.OmsiHook instance, uint splineId, [MaybeNullWhen(false)] out OmsiPathID path)
        {
            foreach (var mapKachel in instance.Globals.Map.Kacheln)
            {
                for (int i = 0; i < mapKachel.PathSegments.Length; i++)
                {
                    var pathSegment = mapKachel.PathSegments[i];
                    if (pathSegment.Parent_IDCode == splineId)
                    {
                        // The tile is taken from the segment's own Kachel, while path is the
                        // segment's position in this tile's array; for example, the third segment
                        // gives path = 2. Only the first match is returned.
                        path = new OmsiPathID() { kachel = pathSegment.Kachel, path = i };
                        return true;
                    }
                }
            }

            // On failure the default OmsiPathID is returned; it must not be used when the result
            // is false.
            path = default;
            return false;
        }

        /// <summary>
        /// Attempts to find the <see cref="OmsiPoint"/> containing the position of the specified <paramref name="id"/>.
        /// </summary>
        /// <param name="instance">The <see cref="OmsiHook"/> instance to retrieve a position from.</param>
        /// <param name="id">The <see cref="OmsiMapKachelInfo.mapKachel"/> to find.</param>
        /// <returns>The <see cref="OmsiPoint"/> of the tile whose <see cref="OmsiMapKachelInfo.mapKachel"/> matches <paramref name="id"/>, if found; otherwise, a default value.</returns>
        public static OmsiPoint FindKachelPosition(OmsiHook.OmsiHook instance, int id)
        {
            // id is matched against the mapKachel field of the tile infos, not against a position
            // in KachelInfos; the first match is used.
            return instance.Globals.Map.KachelInfos.Where(x => x.mapKachel == id).FirstOrDefault().position;
        }

        /// <summary>
        /// Attempts to find the  width (<see cref="OmsiMapKachel.Width_N"/>, <see cref="OmsiMapKachel.Width_S"/>) of that tile of the map that is configured with the corresponding <paramref name="id"/>.
        /// </summary>
        /// <remarks>The returned <see cref="Vector2"/> can be considered an X & Y size (World units) of the queried tile.</remarks>
        /// <param name="instance">The <see cref="OmsiHook"/> instance to retrieve the width of a tile from.</param>
        /// <param name="id">The <see cref="OmsiMapKachelInfo.mapKachel"/> to find.</param>
        /// <returns>A <see cref="Vector2"/> containing the X & Y width of the tile whose <see cref="OmsiMapKachelInfo.mapKachel"/> matches <paramref name="id"/>, if found; otherwise, that of the first tile.</returns>
        public static Vector2 GetKachelSize(OmsiHook.OmsiHook instance, int id)
        {
            // The index into Kacheln is the mapKachel value of the matching info, which equals id
            // whenever a match exists.
            int index = instance.Globals.Map.KachelInfos.Where(x => x.mapKachel == id).FirstOrDefault().mapKachel;
            OmsiMapKachel mapKachel = instance.Globals.Map.Kacheln[index];
            // Width_N supplies the X size and Width_S the Y size.
            return new Vector2(mapKachel.Width_N, mapKachel.Width_S);
        }
    }
}
