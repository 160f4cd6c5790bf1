using System.Windows;
using System.Windows.Controls;
using EltaTo.AMS.Landarex.Control;

namespace EltaTo.AMS.Landarex.UIDialogSystem.Dialogs.Keyboard
{
    /// <summary>
    /// Interaction logic for UIDKeyboardNumber.xaml
    /// </summary>
    public partial class UIDKeyboardNumber : UserControl
    {
    }
}
