// Stand-in of the company backend's older API (https://api.example/app/…), which the legacy screens call through
// APIcaller: forms, their list, attachments and the lead list, on the same records as the current paths.
namespace Server
{
    internal static partial class Routes
    {
        private static void RegisterLegacy(Backend b)
        {
            const string A = "app/";
            b.Map(A + "modules/common/simpleforms_cmd.jsp", Forms);
            b.Map(A + "modules/common/formlist_cmd.jsp", FormList);
            b.Map(A + "modules/common/attachment_cmd.jsp", Attachments);
            b.Map(A + "modules/crm/lead_cmd.jsp", r => ModuleCmd(r, "customers"));
        }
    }
}
