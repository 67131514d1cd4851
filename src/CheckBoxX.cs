using System.Windows.Forms;

namespace Splash.WinForms
{
    /// <summary>The check box used on the program's forms</summary>
    public class CheckBoxX : CheckBox
    { }

    /// <summary>The radio button used on the program's forms</summary>
    public class RadioButtonX : RadioButton
    { }
}
