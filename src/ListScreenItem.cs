/// <summary>
/// Plain holder for one list row's string fields. MainListScreen fills it from the list endpoint's
/// JSON and passes it to PopupController when a row is tapped.
/// </summary>
public class ListScreenItem
{
    public string uuid;
    public string image;
    public string date;
    public string subtitle;
    public string subtitle2;
    public string title;
    public string status;
    public string subaction;
    public string email;
    public string phone;
    public string creator;
    public string uuid2;
    public string custom1;
    public string custom2;
    public string custom3;
    public string custom4;
    public string click;
}
