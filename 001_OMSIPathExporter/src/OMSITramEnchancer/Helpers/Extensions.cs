/*
 * Helpers that compare path IDs by their kachel and path fields, test whether a path is in a
 * collection, and turn a quaternion into a yaw angle in degrees.
 */
using System;
using System.Collections.Generic;
using OmsiHook;

namespace OMSITramEnchancer.Helpers
{
    public static class Extensions
    {
        public static bool SameAs(this OmsiPathID path, OmsiPathID other)
        {
            return path.kachel == other.kachel && path.path == other.path;
        }

        /// <summary>
        /// Linear scan using SameAs rather than Equals; an empty sequence gives false.
        /// </summary>
        public static bool ContainsThis(this OmsiPathID path, IEnumerable<OmsiPathID> paths)
        {
            foreach(var p in paths)
                if(path.SameAs(p)) return true;
            return false;
        }

        public static float ToYaw(this D3DXQuaternion q)
        {
            // Atan2 returns radians in (-π, π], so the yaw lies between -180 and 180 degrees; for
            // example, the identity quaternion (w=1) gives Atan2(0, 1) = 0.
            return ((float) Math.Atan2(2.0 * (q.w * q.y + q.x * q.z), 1.0 - 2.0 * (q.z * q.z + q.y * q.y))).ToDegrees();
        }

        public static float ToDegrees(this float radians)
        {
            return (float) (radians * (180.0 / Math.PI));
        }
    }
}
