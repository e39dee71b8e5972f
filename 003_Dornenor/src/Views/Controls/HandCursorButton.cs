using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Controls;

namespace Dornenor.Views.Controls;

/// <summary>
/// A button that shows the hand cursor while the pointer is over it.
/// </summary>
public sealed class HandCursorButton : Button
{
    public HandCursorButton()
    {
        ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.Hand);
    }
}
