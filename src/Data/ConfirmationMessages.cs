/*
 * Holds the fixed text for prompts that ask the user to confirm an action or that report success.
 */
namespace Data
{
    public class ConfirmationMessages
    {
        public static string DeleteArea = "Delete current area?";
        public static string OpenUrl = "Open web page?";
        public static string UpdatedSuccessfully = "Updated Successfully";
    }

    
}
