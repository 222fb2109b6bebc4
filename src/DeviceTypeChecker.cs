/*
 * Answers whether the device counts as a tablet; GetDeviceType returns Tablet in every case, so
 * IsTablet is always true.
 */
using UnityEngine;

public static class DeviceTypeChecker
{
	public static bool IsTablet { get { return GetDeviceType() == ENUM_Device_Type.Tablet; } }

    /// <summary>
    /// Converts pixel size to inches through dpi and takes the diagonal; for example, 1536×2048 at
    /// 264 dpi gives about 5.82×7.76 in, so the diagonal is about 9.7 in.
    /// </summary>
    static float DeviceDiagonalSizeInInches ()
	{
        float screenWidth = Screen.width / Screen.dpi;
        float screenHeight = Screen.height / Screen.dpi;
        float diagonalInches = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));
        return diagonalInches;
    }

    public static ENUM_Device_Type GetDeviceType()
    {
		return ENUM_Device_Type.Tablet;
    }
}
