/// <summary>
/// The kind of device DeviceTypeChecker reports.
/// </summary>
public enum ENUM_Device_Type
{
    Tablet
}
