namespace API
{
    /// <summary>
    /// A simple-form element's "type", parsed from the server's value ignoring case. The names are
    /// the element types FormComponents and the form prefabs handle. Submit is first, so an
    /// element whose type failed to parse keeps it and is skipped like a submit button.
    /// </summary>
    public enum FormType
    {
        submit,
        signature,
        h1,
        p,
        text,
        number,
        @decimal,
        password,
        textarea,
        file,
        select,
        yesno,
        checkbox,
        radio,
        date,
        time
    }

    /// <summary>
    /// The editor a custom customer field uses.
    /// </summary>
    public enum FieldType
    {
        TextBox,
        DropDown,
        CheckBox
    }
}
