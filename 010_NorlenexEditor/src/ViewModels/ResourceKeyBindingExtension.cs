/*
 * Lets XAML bind to a value and pass it through a resource converter. ProvideValue builds a
 * one-way multi-binding whose first part is the target element itself and whose second part is the
 * path binding set up from this extension's properties. A ResourceKeyToResourceConverter receives
 * both values, together with the Converter, ConverterParameter and StringFormat given here.
 */
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using norlenex.Editor.Converters;
using System;
using System.ComponentModel;
using System.Globalization;

namespace norlenex.Editor.ViewModels
{
    public class ResourceKeyBindingExtension: MarkupExtension
    {
         public ResourceKeyBindingExtension()
        {
           
        }


        /// <summary>
        /// Lets XAML pass the path positionally, as the first argument of the extension.
        /// </summary>
        public ResourceKeyBindingExtension(string path)
        {
            Path = path;
        }

        [DefaultValue("")]
        public object AsyncState
        {
            get;
            set;
        }

        [DefaultValue(false)]
        public bool BindsDirectlyToSource
        {
            get;
            set;
        }

        [DefaultValue("")]
        public IValueConverter Converter
        {
            get;
            set;
        }

        [TypeConverter(typeof(Avalonia.Data.CultureInfoIetfLanguageTagConverter))]
        [DefaultValue("")]
        public CultureInfo ConverterCulture
        {
            get;
            set;
        }

        [DefaultValue("")]
        public object ConverterParameter
        {
            get;
            set;
        }

        [DefaultValue("")]
        public string ElementName
        {
            get;
            set;
        }

        [DefaultValue("")]
        public string Path
        {
            get;
            set;
        }

        [DefaultValue("")]
        public RelativeSource RelativeSource
        {
            get;
            set;
        }

        [DefaultValue("")]
        public object Source
        {
            get;
            set;
        }

        [DefaultValue("")]
        public string XPath
        {
            get;
            set;
        }

        [DefaultValue("")]
        public string StringFormat
        {
            get;
            set;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var targetProvider = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;

            // When the target is not an Avalonia object and property, the extension returns
            // itself, so no binding is created in that context.
            if (!(targetProvider?.TargetObject is AvaloniaObject) || !(targetProvider.TargetProperty is AvaloniaProperty))
            {
                return this;
            }

            var binding = new Binding()
            {
                Mode = BindingMode.OneWay,
                Path = this.Path,
            };

            // Only one source is used, checked in the order ElementName, RelativeSource, Source;
            // with none set, the binding falls back to the target's data context.
            if(ElementName!=null)
            {
                binding.ElementName = ElementName;
            }
            else if (RelativeSource != null)
            {
                binding.RelativeSource = RelativeSource;
            }
            else if(Source!=null)
            {
                binding.Source = Source;
            }

            // Binds to the target element itself, so the converter gets the element as its first
            // value.
            var stateBind = new Binding()
            {
                Mode = BindingMode.OneWay,
                RelativeSource = new RelativeSource() { Mode = RelativeSourceMode.Self },
            };

            // Binding order matters: the element comes first and the bound value second in the
            // converter's value list.
            var multiBinding= new MultiBinding()
            { 
                Mode = BindingMode.OneWay,
                Bindings=
                {
                    stateBind,
                    binding,
                },
                Converter = new ResourceKeyToResourceConverter()
                { ResourceKeyConverter=Converter,
                    ConverterParameter=ConverterParameter,
                    StringFormat=StringFormat
                }
            };            

            return multiBinding;
        }
    }
}
