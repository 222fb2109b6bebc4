/*
 * Holds an install type's uuid and display label.
 */
namespace API
{
    public class SysalinInstallType
    {
        public string uuid;
        public string label;
    }
}
