using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Dornenor.Views;

/// <summary>
/// Finds the application's data template keyed by the class name of a view model, trying its base
/// classes in turn.
/// </summary>
public sealed class ViewModelTemplateSelector : DataTemplateSelector
{
    protected override DataTemplate SelectTemplateCore(object item)
    {
        for (var type = item?.GetType(); type is not null; type = type.BaseType)
        {
            if (Application.Current.Resources.TryGetValue(type.Name, out var template) && template is DataTemplate dataTemplate)
            {
                return dataTemplate;
            }
        }

        return null;
    }

    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container) => SelectTemplateCore(item);
}
