/*
 * Holds fixed error and notification texts as static strings that callers read by name. The fields
 * are not readonly, so any code can reassign them at run time.
 */
namespace Data
{
   public static class ErrorMessages
    {
        public static string TryAgain = "Error. Try again later";
        public static string WrongLogin = "Invalid email or password";
        public static string EnterValidGroupName = "Please enter a valid Group Name";
    }

    public static class NotificationMessages
    {
        public static string Area3MinPoints ="There must be at least 3 points.";

        public static string Offline = "You are in Offline mode please login again to sync the pins";
    }
}
