using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using System.Linq;
using norlenex.Editor.ViewModels;
using norlenex.Editor.Views;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Threading;
using norlenex.util;
using System.Runtime;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor
{
    public partial class App : Avalonia.Application
    {
        public override void Initialize()
        {
            Avalonia.Themes.Fluent.FluentTheme fluentTheme = new Avalonia.Themes.Fluent.FluentTheme();
            this.Styles.Add(fluentTheme);
            this.Styles.Add(new Avalonia.Xaml.Interactivity.XamlIlInteractivityStyles());
            // The style is nested in the Fluent theme's styles, not added to App.Styles.
            fluentTheme.Styles.Add(new AvaloniaProgressRing.ProgressRingStyle());
            // The null base URI is harmless because Source is an absolute avares URI.
            fluentTheme.Styles.Add(new Avalonia.Markup.Xaml.Styling.StyleInclude((System.Uri)null)
            {
                Source = new System.Uri("avares://norlenex.Editor/Styles/Styles.axaml"),
            });
            // The DynamicResource resolves "DefaultBarCodeDetailDataTemplate", which is added
            // further down, so it may be registered after this. Being a single control instance,
            // it can sit in only one visual parent at a time.
            this.Resources.Add("BusyIndicator", new Avalonia.Controls.ContentControl()
            {
                [!Avalonia.Controls.ContentControl.ContentProperty] = new Avalonia.Data.ReflectionBinding()
                {
                },
                [!Avalonia.Controls.ContentControl.ContentTemplateProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("DefaultBarCodeDetailDataTemplate")
                {
                },
            });
            this.Resources.Add("BusyIndicator1", new Avalonia.Controls.ContentControl()
            {
                [!Avalonia.Controls.ContentControl.ContentProperty] = new Avalonia.Data.ReflectionBinding()
                {
                },
                [!Avalonia.Controls.ContentControl.ContentTemplateProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("DefaultBarCodeDetailDataTemplate")
                {
                },
            });
            // The indexer replaces an existing key, where Add would throw on a duplicate. The
            // value is read once here.
            this.Resources["SelectedBorderColor"] = ResourcesService.Instance.SelectedBorderColor;
            // The converter is looked up each time the template builds, not now. If
            // "MultiConditionToVisibility" is missing, the `as` cast leaves the converter null.
            // The template matches only ElementLayoutRoot data, and an empty binding path binds
            // the data item itself.
            Avalonia.Controls.Templates.FuncDataTemplate defaultBarCodeDetailTemplate = new Avalonia.Controls.Templates.FuncDataTemplate(typeof(Norlenex.Document.Views.ElementLayoutRoot), (data, nameScope) =>
                new Avalonia.Controls.ContentControl()
                {
                    Name="TemplateHost",
                    HorizontalAlignment=Avalonia.Layout.HorizontalAlignment.Left,
                    VerticalAlignment=Avalonia.Layout.VerticalAlignment.Top,
                    ClipToBounds=false,
                    [!Avalonia.Controls.ContentControl.ContentProperty] = new Avalonia.Data.ReflectionBinding()
                    {
                    },
                    FocusAdorner=null,
                    Focusable=false,
                    [!Avalonia.Visual.IsVisibleProperty]=new Avalonia.Data.MultiBinding()
                    {
                        Converter=this.FindResource("MultiConditionToVisibility") as Avalonia.Data.Converters.IMultiValueConverter,
                        Bindings=
                        {
                            new Avalonia.Data.ReflectionBinding("OwnerDocument.IsReadOnly")
                            {
                            },
                            new Avalonia.Data.ReflectionBinding("IsPrint")
                            {
                            },
                        },
                    },
                });
            this.Resources.Add("DefaultBarCodeDetailDataTemplate", defaultBarCodeDetailTemplate);
            Avalonia.Controls.Templates.FuncDataTemplate barCodeDetailTemplate = new Avalonia.Controls.Templates.FuncDataTemplate(typeof(Norlenex.Document.Views.ElementLayoutRoot), (data, nameScope) => BuildBarCodeDetail(nameScope));
            this.Resources.Add("BarCodeDetailDataTemplate", barCodeDetailTemplate);
        }

        private Avalonia.Controls.Control BuildBarCodeDetail(Avalonia.Controls.INameScope nameScope)
        {
            // Scaling pivots on the point (0.5, 0.5) in absolute pixels, which is the top-left
            // corner and not the centre. With ScaleX and ScaleY at 2, the content grows right and
            // down from that corner.
            Norlenex.Document.Views.ElementLayoutRoot layoutRoot = new Norlenex.Document.Views.ElementLayoutRoot()
            {
                HorizontalAlignment=Avalonia.Layout.HorizontalAlignment.Stretch,
                VerticalAlignment=Avalonia.Layout.VerticalAlignment.Stretch,
                RenderTransformOrigin=new Avalonia.RelativePoint(0.5,0.5,Avalonia.RelativeUnit.Absolute),
                RenderTransform=new ScaleTransform()
                {
                    [!ScaleTransform.ScaleXProperty]= new Avalonia.Data.ReflectionBinding("ScaleX")
                    {
                    },
                    [!ScaleTransform.ScaleYProperty]= new Avalonia.Data.ReflectionBinding("ScaleY")
                    {
                    }

                },
            };
            Avalonia.Controls.ContentControl templateHost = new Avalonia.Controls.ContentControl()
            {
                Name="TemplateHost",
                HorizontalAlignment=Avalonia.Layout.HorizontalAlignment.Stretch,
                VerticalAlignment=Avalonia.Layout.VerticalAlignment.Stretch,
                ClipToBounds=false,
                [!Avalonia.Controls.ContentControl.ContentProperty] = new Avalonia.Data.ReflectionBinding()
                {
                },
                FocusAdorner=null,
                Focusable=false,
                [!Avalonia.Visual.IsVisibleProperty]=new Avalonia.Data.MultiBinding()
                {
                    Converter=this.FindResource("MultiConditionToVisibility") as Avalonia.Data.Converters.IMultiValueConverter,
                    Bindings=
                    {
                        new Avalonia.Data.ReflectionBinding("OwnerDocument.IsReadOnly")
                        {
                        },
                        new Avalonia.Data.ReflectionBinding("IsPrint")
                        {
                        },
                    },
                },
            };
            // The null check lets the template build without a name scope. Registering makes
            // "TemplateHost" findable by name from the templated parent.
            nameScope?.Register("TemplateHost", templateHost);
            Avalonia.Xaml.Interactivity.BehaviorCollection behaviors = Avalonia.Xaml.Interactivity.Interaction.GetBehaviors(layoutRoot);
            // The trigger compares the string "True" with the bound IsFill after conversion. If
            // IsFill is neither true nor false, neither trigger fires and the host keeps its
            // current ContentTemplate.
            behaviors.Add(new Avalonia.Xaml.Interactions.Core.DataTriggerBehavior()
            {
                [!Avalonia.Xaml.Interactions.Core.DataTriggerBehavior.BindingProperty]=new Avalonia.Data.ReflectionBinding("IsFill")
                {
                },
                ComparisonCondition=Avalonia.Xaml.Interactivity.ComparisonConditionType.Equal,
                Value="True",
                Actions=
                {
                    new Avalonia.Xaml.Interactions.Core.ChangePropertyAction()
                    {
                        // The property is found by name on templateHost, not on layoutRoot, so
                        // renaming the property or retargeting the action silently stops the
                        // switch.
                        PropertyName="ContentTemplate",
                        TargetObject=templateHost,
                        Value=new Avalonia.Controls.Templates.FuncDataTemplate<object>((data, contentScope) => BuildFilledContent(contentScope)),
                    },
                },
            });
            // This pairs with the trigger above. Each build makes new template delegates, so
            // instances never share one.
            behaviors.Add(new Avalonia.Xaml.Interactions.Core.DataTriggerBehavior()
            {
                [!Avalonia.Xaml.Interactions.Core.DataTriggerBehavior.BindingProperty]=new Avalonia.Data.ReflectionBinding("IsFill")
                {
                },
                ComparisonCondition=Avalonia.Xaml.Interactivity.ComparisonConditionType.Equal,
                Value="False",
                Actions=
                {
                    new Avalonia.Xaml.Interactions.Core.ChangePropertyAction()
                    {
                        PropertyName="ContentTemplate",
                        TargetObject=templateHost,
                        Value=new Avalonia.Controls.Templates.FuncDataTemplate<object>((data, contentScope) => BuildUnfilledContent(contentScope)),
                    },
                },
            });
            layoutRoot.Child = templateHost;
            return layoutRoot;
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // Line below is needed to remove Avalonia data validation.
            // Without this line you will get duplicate validations from both Avalonia and CT
            BindingPlugins.DataValidators.RemoveAt(0);

            // The host is only built here; this method neither starts it nor resolves the window
            // or view model.
            var builder = Host.CreateDefaultBuilder()
                .ConfigureServices((context,services)=>
                {
                    // As singletons, the container hands out one MainWindow and one view model for
                    // the host's lifetime.
                    services.AddSingleton<MainWindow>();
                    services.AddSingleton<MainWindowViewModel>();
                });
            _Host=builder.Build();
            base.OnFrameworkInitializationCompleted();
        }
    }
}
