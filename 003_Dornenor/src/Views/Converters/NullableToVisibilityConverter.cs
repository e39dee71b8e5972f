using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace Dornenor.Views.Converters;

/// <summary>
/// Shows an element only when its value is there: null and empty text collapse it.
/// </summary>
public sealed class NullableToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language) =>
        value is null || value is string { Length: 0 } ? Visibility.Collapsed : Visibility.Visible;

    public object ConvertBack(object value, Type targetType, object parameter, string language) => throw new NotSupportedException();
}
