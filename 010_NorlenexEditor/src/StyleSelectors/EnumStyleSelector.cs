/*
 * Finds a control theme for an enum value under the application resource key "Style.{enum
 * type}.{value name}", so Align.Left maps to "Style.Align.Left". The provider holds no resources
 * itself. A null item, no running application, or a resource that is not a ControlTheme each give
 * null.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Metadata;
using Avalonia.Styling;
using System;

namespace norlenex.Editor.StyleSelectors;

public class EnumStyleSelector:ResourceProvider
{
    public override bool HasResources => false;

    public override bool TryGetResource(object key, ThemeVariant theme, out object value)
    {
        value = null;
        return false;
    }
    
    public ControlTheme? SelectTheme(object item)
    {
        if (item == null) return null;
        var enumType = item.GetType();
        var enumTypeName = item.GetType().Name;
        // Enum.GetName rejects non-enum types, so item must be an enum value.
        var enumValueStr = Enum.GetName(enumType, item);
        var resourceKey = $"Style.{enumTypeName}.{enumValueStr}";
        object resource=null;
        if (Application.Current != null)
        {
            Application.Current.TryFindResource(resourceKey,out resource);
        }
        return resource as ControlTheme;
    }
}
