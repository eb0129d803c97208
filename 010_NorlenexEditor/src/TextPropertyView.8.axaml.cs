using ReactiveUI;
using System;
using System.Reflection.Metadata;

using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using ReflectionBinding = Avalonia.Data.Binding;


namespace norlenex.Editor;

public partial class TextPropertyView : UserControl
{
    private static class EnumContentTemplates
    {
        // Shows the bound enum value converted to its resource.
        public static Control BuildResourceContent(Control resourceHost)
        {
            var content = new ContentControl();
            // Path "." binds the data context itself; a missing or non-converter resource leaves
            // the raw value shown.
            content.Bind(ContentControl.ContentProperty, new ReflectionBinding(".")
            {
                Converter = resourceHost.FindResource("EnumToResourceConverter") as IValueConverter
            });
            return content;
        }

        // Shows the bound enum value through the data template chosen for it.
        public static Control BuildTemplatedContent(Control resourceHost)
        {
            var content = new ContentControl();
            content.Bind(ContentControl.ContentProperty, new ReflectionBinding());
            // Only applies when the resource implements IDataTemplate; otherwise the default
            // content display is used.
            content.ContentTemplate = resourceHost.FindResource("EnumToDataTemplateConverter") as IDataTemplate;
            return content;
        }
    }
}
