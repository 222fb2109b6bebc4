/// <summary>
/// Three plain data holders whose constructors copy every argument into public fields: a check-in
/// entry for a person or team, with flags for team, current user and checked-in state plus display
/// text, and two value/label pairs for employee type and employee mode.
/// </summary>
public class GroupCheckinEmploye
{
    public string value;
    public string label;
    public bool isTeam;
    public bool isMe;
    public bool isCheckedIn;
    public string checkedInText;
    
    public GroupCheckinEmploye(string _value, string _label, bool _isTeam, bool _isMe, bool _isCheckedIn,string _checkedInText)
    {
        value = _value;
        label = _label;
        isTeam = _isTeam;
        isMe = _isMe;
        isCheckedIn = _isCheckedIn;
        checkedInText = _checkedInText;
    }
}

public class EmployeeType
{
    public string value;
    public string label;

    public EmployeeType(string _value, string _label)
    {
        value = _value;
        label = _label;
    }
}

public class EmployeeMode
{
    public string value;
    public string label;

    public EmployeeMode(string _value, string _label)
    {
        value = _value;
        label = _label;
    }
}
