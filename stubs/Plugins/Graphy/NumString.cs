// Stand-in of Graphy (Tayx.Graphy): the number-to-string helper that HailTrace uses.
namespace Tayx.Graphy.Utils.NumString
{
    public static class G_FloatString
    {
        public static int ToInt(float value) => (int)value;
    }
}
