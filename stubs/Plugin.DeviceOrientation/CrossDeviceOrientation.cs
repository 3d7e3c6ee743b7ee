// Stand-in for Xam.Plugin.DeviceOrientation (served by no registry): accepts the orientation lock; only iOS branches call it.
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation
{
    public class CrossDeviceOrientation
    {
        public static CrossDeviceOrientation Current { get; } = new CrossDeviceOrientation();

        public void LockOrientation(DeviceOrientations orientation)
        {
        }

        public void UnlockOrientation()
        {
        }
    }
}

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Portrait
    }
}
