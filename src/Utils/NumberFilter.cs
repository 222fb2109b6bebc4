/*
 * On every edit, reformats the whole text with Helper.FormatPhone and puts the caret after the
 * last character, ignoring the previous frame.
 */
using AdvancedInputFieldPlugin;

namespace Utils
{
    public class NumberFilter : LiveProcessingFilter
    {
        public override TextEditFrame ProcessTextEditUpdate(TextEditFrame textEditFrame, TextEditFrame lastTextEditFrame)
        {
            var newFormat = Helper.FormatPhone(textEditFrame.text);
            return new(newFormat, newFormat.Length, newFormat.Length);
        }
    }
}
