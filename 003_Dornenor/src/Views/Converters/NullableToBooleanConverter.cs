using Microsoft.UI.Xaml.Data;

namespace Dornenor.Views.Converters;

/// <summary>
/// True when the value is there, false when it is null.
/// </summary>
public sealed class NullableToBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language) => value is not null;

    public object ConvertBack(object value, Type targetType, object parameter, string language) => throw new NotSupportedException();
}
