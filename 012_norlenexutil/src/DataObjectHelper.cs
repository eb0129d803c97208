/*
 * Intercepts paste shortcuts on Avalonia controls and passes clipboard content through a caller's
 * callback before it reaches the control. AddPastingHandler wraps the callback in a KeyDown
 * handler and stores the pair in a static per-control map. On Ctrl+V or Shift+Insert the wrapper
 * reads the clipboard, fills DataObjectPastingEventArgs, and calls the callback on the UI thread.
 * Unless the paste is cancelled, it then writes the resulting text into a TextBox. The stored
 * pairs let the remove methods unsubscribe the exact wrappers, and detaching the control from the
 * visual tree removes them all.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input; // 核心剪贴板命名空间
using Avalonia.Input.Platform;
using Avalonia.Threading;
using Avalonia.Interactivity; // 用于 RaiseEvent

namespace norlenex.Util
{
    /// <summary>
    /// DataObjectHelper 存储映射关系的辅助类
    /// </summary>
    public static class DataObjectHelper
    {
        /// <summary>
        /// 粘贴事件参数
        /// </summary>
        public class DataObjectPastingEventArgs : RoutedEventArgs
        {
            /// <summary>
            /// Holds the pasted text, or newline-separated file paths for FileDrop; a callback may
            /// replace it, and any non-null value left here is what gets inserted.
            /// </summary>
            public string? Data { get; set; }
            /// <summary>
            /// Set by the callback to suppress the paste entirely.
            /// </summary>
            public bool Cancel { get; set; }
            public string Format { get; set; } = "Text";
            /// <summary>
            /// Defaults to true and is neither read nor written anywhere in this helper.
            /// </summary>
            public bool IsDataOriginal { get; set; } = true;
        }

        /// <summary>
        /// 自定义指向用户回调的事件处理委托
        /// </summary>
        public delegate void DataObjectPastingEventHandler(object sender, DataObjectPastingEventArgs e);

        /// <summary>
        /// 有黄金准则：
        /// 1、任何控件绑定的剪贴板行为都可被外部解开；
        /// 2、任何存储的数据都必须跟随控件释放而释放；
        /// </summary>
        private static readonly Dictionary<Control, List<HandlerMapping>> _handlerStore = new();

        /// <summary>
        /// Pairs the caller's callback with the KeyDown wrapper built for it, because only that
        /// wrapper instance can later be unsubscribed from KeyDown.
        /// </summary>
        private class HandlerMapping
        {
            public DataObjectPastingEventHandler UserHandler { get; set; } = null!;
            public EventHandler<KeyEventArgs> KeyDownHandler { get; set; } = null!;
        }

        /// <summary>
        /// 添加粘贴事件监听
        /// </summary>
        public static void AddPastingHandler(Control element, DataObjectPastingEventHandler handler)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            if (handler == null) throw new ArgumentNullException(nameof(handler));

            // 🔑 创建实际绑定给底层 KeyDown 事件的匿名委托
            EventHandler<KeyEventArgs> keyDownHandler = async (s, e) =>
            {
                // HasFlag lets extra modifiers through, so Ctrl+Shift+V also takes the paste path.
                if ((e.Key == Key.V && e.KeyModifiers.HasFlag(KeyModifiers.Control)) ||
                    (e.Key == Key.Insert && e.KeyModifiers.HasFlag(KeyModifiers.Shift)))
                {
                    // 在首次 await 之前阻断原生粘贴，由下方统一写入文本
                    if (element is TextBox) e.Handled = true;
                    // Once this await yields, KeyDown routing carries on, so anything OnPasteAsync
                    // later sets on e.Handled happens after the event has moved on.
                    await OnPasteAsync(element, e, handler);
                }
            };

            // 📎 订阅物理事件
            element.KeyDown += keyDownHandler;

            // 📦 存储这对映射关系
            if (!_handlerStore.TryGetValue(element, out var handlers))
            {
                // On the first handler for a control, the list is created and the detach cleanup
                // is subscribed exactly once, matching the single unsubscribe made when the list
                // empties.
                handlers = new List<HandlerMapping>();
                _handlerStore[element] = handlers;

                // 控件脱离可视树时自动清理
                element.DetachedFromVisualTree += OnElementDetached;
            }

            // Adding the same callback twice creates two mappings and two KeyDown subscriptions,
            // so one keystroke invokes it twice.
            handlers.Add(new HandlerMapping { UserHandler = handler, KeyDownHandler = keyDownHandler });
        }

        /// <summary>
        /// 处理粘贴逻辑
        /// </summary>
        private static async Task OnPasteAsync(Control element, KeyEventArgs e, DataObjectPastingEventHandler userHandler)
        {
            // 1. 获取当前剪贴板的绝对文本
            // 注意：必须通过 TopLevel.GetTopLevel(element) 获取剪贴板对象
            var topLevel = TopLevel.GetTopLevel(element);
            // Without a TopLevel or clipboard the paste is dropped silently and the callback is
            // not called.
            if (topLevel?.Clipboard is not { } clipboard)
            {
                return;
            }

            // 2. 构建事件参数
            var args = new DataObjectPastingEventArgs
            {
                // 通过反射获取控件的 KeyDownEvent 路由事件
                RoutedEvent = element.GetType().GetField("KeyDownEvent")?.GetValue(null) as RoutedEvent,
                Source = element,

                // 默认不拦截，让 Avalonia 底层机制继续处理
                Handled = false
            };

            // RoutedEvent above comes from a public static KeyDownEvent field looked up on the
            // control's runtime type, and stays null if none is found. An exception from the
            // clipboard reads lands in the empty catch, so the callback is skipped.
            try
            {
                // 3. 尝试获取文本类数据
                // 在 Avalonia 11.3.12 中，我们可以直接调用扩展方法
                // 它内部会自动处理平台相关的剪贴板访问
                string? text = await clipboard.TryGetTextAsync();
                // Text takes priority: non-empty text is used even when files are also on the
                // clipboard.
                if (!string.IsNullOrEmpty(text))
                {
                    args.Data = text;
                    args.Format = "Text";
                }
                else
                {
                    // 4. 如果不是纯文本，尝试获取其他格式（如文件拖拽/复制）
                    var formats = (await clipboard.GetDataFormatsAsync()).Select(f => f.Identifier).ToArray();

                    // 如果存在文件格式 (Avalonia 中的 File 格式)
                    // 将数据格式设为标识符，但数据给空（需交还默认机制）
                    if (formats.Contains(DataFormat.File.Identifier) || formats.Any(id => id.Contains("uri-list", StringComparison.OrdinalIgnoreCase) || id.Contains("FileNames", StringComparison.OrdinalIgnoreCase)))
                    {
                        // If file formats are listed but no files come back, Data stays null and
                        // Format keeps its default Text.
                        var files = await clipboard.TryGetFilesAsync();
                        // Each file becomes one line: its local path when it has one, otherwise
                        // its name.
                        if (files != null && files.Any())
                        {
                            // 在此我们将具体的文件链接以文本行表示在 Data 中以供判断
                            args.Data = string.Join(Environment.NewLine, files.Select(f => f.Path?.LocalPath ?? f.Name));
                            args.Format = "FileDrop";
                        }
                    }
                    else
                    {
                        args.Data = null;
                        // For other content there is no data, and Format reports the first
                        // advertised identifier, or Unknown when none are listed.
                        args.Format = formats.FirstOrDefault() ?? "Unknown";
                    }
                }
                // The callback and any TextBox edit run on the UI thread, after the clipboard
                // awaits.
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    userHandler.Invoke(element, args);
                    // Cancel is checked first, so a cancelled paste never inserts text even if
                    // Data is set.
                    if (args.Cancel)
                    {
                        e.Handled = true; // 阻断底层事件
                    }
                    else if (args.Data != null)
                    {
                        e.Handled = true; // 阻断原生的按键粘贴
                        ReplacePastedText(element, args.Data); // 应用（可能已修改的）文本
                    }
                });
            }
            catch (Exception)
            {
                // Ignored
            }
        }

        /// <summary>
        /// 替换粘贴文本的辅助方法
        /// </summary>
        private static async Task ReplacePastedText(Control element, string newText)
        {
            // Only TextBox targets are edited; for any other control a non-null Data only marks
            // the key as handled.
            if (element is TextBox tb)
            {
                string currentText = tb.Text ?? "";
                // The selection may run backwards, so the lower end is the insert point and the
                // distance between the ends is the removed length. Example: text abcdef with
                // SelectionStart 4 and SelectionEnd 1 gives start 1 and length 3, so pasting XY
                // yields aXYef with the caret at 3.
                int start = Math.Min(tb.SelectionStart, tb.SelectionEnd);
                int length = Math.Abs(tb.SelectionEnd - tb.SelectionStart);

                string updatedText = currentText.Remove(start, length).Insert(start, newText);
                tb.Text = updatedText;
                tb.SelectionStart = start + newText.Length;
                tb.SelectionEnd = start + newText.Length;
                
                // TextChangedEvent is looked up by reflection and raised by hand after the edit;
                // if the field is not found, nothing is raised.
                var textChangedEvent = typeof(TextBox).GetField("TextChangedEvent")?.GetValue(null) as RoutedEvent;
                if (textChangedEvent != null)
                {
                    tb.RaiseEvent(new RoutedEventArgs(textChangedEvent));
                }
            }
        }

        /// <summary>
        /// 移除粘贴事件监听
        /// </summary>
        public static void RemovePastingHandler(Control element, DataObjectPastingEventHandler handler)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            if (handler == null) throw new ArgumentNullException(nameof(handler));

            // Unknown controls and callbacks are ignored rather than reported.
            if (!_handlerStore.TryGetValue(element, out var handlers)) return;

            // Delegates compare by target and method, so an equal delegate instance also matches;
            // only the first match is removed and any duplicates stay.
            var mapping = handlers.FirstOrDefault(h => h.UserHandler == handler);
            if (mapping == null) return;

            // 🔑 解绑底层键盘事件匿名包装器
            element.KeyDown -= mapping.KeyDownHandler;

            // 移除存储映射
            handlers.Remove(mapping);
            // When the last mapping goes, the control's entry and its detach subscription go too,
            // so a later AddPastingHandler starts fresh.
            if (handlers.Count == 0)
            {
                _handlerStore.Remove(element);
                element.DetachedFromVisualTree -= OnElementDetached;
            }
        }

        /// <summary>
        /// UnBind：清理全部的依附关系。
        /// </summary>
        public static void RemoveAllPastingHandlers(Control element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            if (!_handlerStore.TryGetValue(element, out var handlers)) return;

            // 清理物理绑定
            foreach (var handler in handlers)
            {
                // Every wrapper is unsubscribed before the entry is dropped, after which
                // GetHandlerCount returns 0.
                element.KeyDown -= handler.KeyDownHandler;
            }

            // 释放强引用包块
            _handlerStore.Remove(element);
            element.DetachedFromVisualTree -= OnElementDetached;
        }

        /// <summary>
        /// 当控件脱离可视树时，清理全部的依附关系
        /// </summary>
        private static void OnElementDetached(object? sender, VisualTreeAttachmentEventArgs e)
        {
            // After a detach all callbacks are gone, so a control that is attached again must
            // register its handlers again.
            if (sender is Control control)
            {
                RemoveAllPastingHandlers(control);
            }
        }

        /// <summary>
        /// 获取控件已注册的粘贴监听数量
        /// </summary>
        public static int GetHandlerCount(Control element)
        {
            // Counts mappings, duplicates included; an unregistered control gives 0, while a null
            // element throws from the dictionary lookup.
            return _handlerStore.TryGetValue(element, out var handlers) ? handlers.Count : 0;
        }
    }
}
