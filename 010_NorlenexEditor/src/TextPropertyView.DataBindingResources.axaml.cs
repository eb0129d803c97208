using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using ReflectionBinding = Avalonia.Data.Binding;


namespace norlenex.Editor;

public partial class TextPropertyView : UserControl
{
    /// <summary>
    /// The data binding tabs' themes, and the content of each tab, which the tab control's
    /// content template ("EnumToDataTemplateConverter") finds here under
    /// "DataTemplate.DataBindingType.{type}": typed input, a counter with its increment, or a
    /// column of an external data file.
    /// </summary>
    private void AddDataBindingResources(ResourceDictionary resources)
    {
        resources.Add("TabControl.DataBindings.Style", CreateTabControlTheme());
        resources.Add("TabItem.DataBindings.Style", CreateTabItemTheme());
        resources.Add("DataTemplate.DataBindingType.Input", new FuncDataTemplate<object>((_, nameScope) => BuildInputTextContent(nameScope)));
        resources.Add("DataTemplate.DataBindingType.AutoIncrease", new FuncDataTemplate<object>((_, _) => (Control)AutoIncreaseTemplate.BuildAutoIncreaseContent(null)));
        resources.Add("DataTemplate.DataBindingType.ExternalData", new FuncDataTemplate<object>((_, _) => BuildExternalDataPanel()));
    }

    /// <summary>
    /// A data binding tab's header: the name of its type.
    /// </summary>
    private Control BuildItemTemplateContent(INameScope nameScope) => EnumContentTemplates.BuildResourceContent(this);

    /// <summary>
    /// The selected data binding tab's content: the template of its type.
    /// </summary>
    private IDataTemplate CreateDataBindingContentTemplate() =>
        new FuncDataTemplate<object>((_, _) => EnumContentTemplates.BuildTemplatedContent(this));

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
