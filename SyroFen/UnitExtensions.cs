/*
 * Maps each force unit to its localized label from RALVIDORRes for display. A value without a case
 * falls back to the enum's own ToString text, which is its name, or its number if the value is
 * undefined.
 */
namespace SyroFen
{
    public static class UnitExtensions
    {
        public static string ToLocalizedString(this RALVIDORDeviceSettings.ForceUnit unit) {
            switch (unit)
            {
                case RALVIDORDeviceSettings.ForceUnit.N:
                    return RALVIDORRes.N;
                case RALVIDORDeviceSettings.ForceUnit.KN:
                    return RALVIDORRes.KN;
                case RALVIDORDeviceSettings.ForceUnit.G:
                    return RALVIDORRes.G;
                case RALVIDORDeviceSettings.ForceUnit.KG:
                    return RALVIDORRes.KG;
                case RALVIDORDeviceSettings.ForceUnit.LB:
                    return RALVIDORRes.LB;
                default:
                    return unit.ToString();
            }
        }
    }
}
