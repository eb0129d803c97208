using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor {
    
    public partial class App : Application {
        private partial class XamlClosure_1 {
            private const string BarCodeDetailTemplateKey = "DefaultBarCodeDetailDataTemplate";

            /// <summary>
            /// Each call returns a new control, so no view instance is shared between the places
            /// that use it.
            /// </summary>
            private static object CreateBarCodeDetailContent(IServiceProvider serviceProvider)
            {
                var content = new ContentControl();
                // Between BeginInit and EndInit, Initialized is held back until both the binding
                // and the template are set.
                content.BeginInit();
                // A binding with no path binds Content to the DataContext itself, so the template
                // receives the whole element rather than one of its properties.
                content.Bind(ContentControl.ContentProperty, new ReflectionBinding());
                // The lookup is by key string; a missing Application or a resource that isn't an
                // IDataTemplate leaves ContentTemplate null.
                content.ContentTemplate = Application.Current?.FindResource(BarCodeDetailTemplateKey) as IDataTemplate;
                content.EndInit();
                return content;
            }

            /// <summary>
            /// Every builder here returns the same layout, so changes to the panel's look belong in
            /// the shared template, not in these methods.
            /// </summary>
            public static object Build_39(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object Build_40(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object Build_41(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object Build_42(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object Build_43(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object Build_44(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object Build_45(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object Build_46(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object Build_47(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object Build_48(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object Build_49(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object Build_50(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object Build_51(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object Build_52(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object Build_53(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object Build_54(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
        }
    }
}
