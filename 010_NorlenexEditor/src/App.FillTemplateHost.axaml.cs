/*
 * Builds a content control that shows its data context and attaches two data-trigger behaviors
 * that watch the context's IsFill value. Depending on that value, the control's ContentTemplate
 * switches between a filled layout and an empty layout. CreateIsFillTrigger pairs each expected
 * value with a ChangePropertyAction aimed at the host.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Xaml.Interactions.Core;
using Avalonia.Xaml.Interactivity;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor;

public partial class App : Avalonia.Application
{
    private static Control BuildTemplateHost2()
    {
        var templateHost = new ContentControl
        {
            Name = "TemplateHost2",
            ClipToBounds = false
        };
        // A binding with no path passes the data context itself as Content, so the chosen template
        // receives the same object.
        templateHost.Bind(ContentControl.ContentProperty, new ReflectionBinding());

        var behaviors = Interaction.GetBehaviors(templateHost);
        behaviors.Add(CreateIsFillTrigger(
            templateHost,
            "True",
            new FuncDataTemplate<object?>((_, _) => BuildFilledTemplateContent())));
        behaviors.Add(CreateIsFillTrigger(
            templateHost,
            "False",
            new FuncDataTemplate<object?>((_, _) => BuildEmptyTemplateContent())));

        return templateHost;
    }

    private static DataTriggerBehavior CreateIsFillTrigger(ContentControl target, string value, IDataTemplate template)
    {
        var trigger = new DataTriggerBehavior
        {
            Value = value
        };
        // IsFill is resolved on the trigger's data context, which it takes from the host it is
        // attached to.
        trigger.Bind(DataTriggerBehavior.BindingProperty, new ReflectionBinding("IsFill"));

        trigger.Actions.Add(new ChangePropertyAction
        {
            PropertyName = "ContentTemplate",
            TargetObject = target,
            Value = template
        });

        return trigger;
    }
}
