/*
 * Builds content hosts for bar code detail views: each public builder delegates to one helper that
 * creates a new ContentControl. The control binds its content to its own data context and renders
 * it with an application-level data template looked up by key. There are sixteen builders, and all
 * of them produce the same kind of control.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using ReflectionBinding = Avalonia.Data.Binding;

namespace norlenex.Editor {
    
    public partial class App : Application {
        private partial class ElementViewBuilders {
            /// <summary>
            /// Resource key looked up from the running application; if no resource has this key, or
            /// it is not an IDataTemplate, the host gets no explicit template.
            /// </summary>
            private const string BarCodeDetailTemplateKey = "DefaultBarCodeDetailDataTemplate";

            /// <summary>
            /// Every builder funnels through here, so any change to how the host is built applies
            /// to all sixteen entry points at once.
            /// </summary>
            private static object CreateBarCodeDetailContent(IServiceProvider serviceProvider)
            {
                var content = new ContentControl();
                // Properties are set between BeginInit and EndInit so the control reports itself
                // initialized only once both the binding and the template are in place.
                content.BeginInit();
                // A binding with no path targets the DataContext itself, so whatever item the host
                // inherits becomes its Content and follows it when the context changes.
                content.Bind(ContentControl.ContentProperty, new ReflectionBinding());
                // If Application.Current is null or the lookup fails, the cast yields null and
                // ContentTemplate stays unset.
                content.ContentTemplate = Application.Current?.FindResource(BarCodeDetailTemplateKey) as IDataTemplate;
                content.EndInit();
                return content;
            }

            /// <summary>
            /// Returns a new control on every call, so hosts are never shared between views.
            /// </summary>
            public static object BuildBarCodeDetailHost(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            /// <summary>
            /// Identical to BuildBarCodeDetailHost; the numbered variants differ only in name.
            /// </summary>
            public static object BuildBarCodeDetailHost2(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object BuildBarCodeDetailHost3(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object BuildBarCodeDetailHost4(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object BuildBarCodeDetailHost5(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object BuildBarCodeDetailHost6(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object BuildBarCodeDetailHost7(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object BuildBarCodeDetailHost8(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object BuildBarCodeDetailHost9(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object BuildBarCodeDetailHost10(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object BuildBarCodeDetailHost11(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object BuildBarCodeDetailHost12(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object BuildBarCodeDetailHost13(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object BuildBarCodeDetailHost14(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object BuildBarCodeDetailHost15(IServiceProvider serviceProvider)
            {
                return CreateBarCodeDetailContent(serviceProvider);
            }
            public static object BuildBarCodeDetailHost16(IServiceProvider serviceProvider)
            {
                // Same as the other variants: a fresh host bound to its data context.
                return CreateBarCodeDetailContent(serviceProvider);
            }
        }
    }
}
