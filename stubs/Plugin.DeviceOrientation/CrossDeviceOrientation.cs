// Stand-in for Xam.Plugin.DeviceOrientation (served by no registry): holds the locked orientation; only iOS branches call it.
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation
{
    public class CrossDeviceOrientation
    {
        public static CrossDeviceOrientation Current { get; } = new CrossDeviceOrientation();

        public DeviceOrientations? LockedOrientation { get; private set; }

        public void LockOrientation(DeviceOrientations orientation)
        {
            LockedOrientation = orientation;
        }

        public void UnlockOrientation()
        {
            LockedOrientation = null;
        }
    }
}

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Undefined,
        Landscape,
        Portrait
    }
}
