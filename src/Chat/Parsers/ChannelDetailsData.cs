/*
 * Plain holder for a channel's display name and the uuid of the user who created it.
 */
namespace Chat.Parsers
{
    public class ChannelDetailsData
    {
        public string Name;
        public string CreatedUserUuid;
    }
}
