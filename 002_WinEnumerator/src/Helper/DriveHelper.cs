/*
 * Filters the machine's drives by type: each public method lists all drives through
 * DriveInfo.GetDrives, keeps those whose DriveType matches, and returns a fresh array on every
 * call.
 */
using System.Linq;

namespace WinEnumerator.Helper
{
    using System.IO;
    public class DriveHelper
    {
        /// <summary>
        /// Keeps a drive when its type equals any of the given types, so calling it with no types
        /// returns an empty array.
        /// </summary>
        public static DriveInfo[] GetDrives(params DriveType[] types)
        {
            return GetAllDrives().Where(x => types.Any(z => z == x.DriveType)).ToArray();
        }

        public static DriveInfo[] GetAllNetworkDrives()
        {
            return GetAllDrives().Where(x => x.DriveType == DriveType.Network).ToArray();
        }

        public static DriveInfo[] GetAllFixedDrives()
        {
            return GetAllDrives().Where(x => x.DriveType == DriveType.Fixed).ToArray();
        }

        public static DriveInfo[] GetAllUSBDrives()
        {
            return GetAllDrives().Where(x => x.DriveType == DriveType.Removable).ToArray();
        }
      
        private static IQueryable<DriveInfo> GetAllDrives()
        {
            return DriveInfo.GetDrives().AsQueryable();
        }
    }
}
