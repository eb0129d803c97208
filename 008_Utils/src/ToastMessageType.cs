/*
 * Selects which toast style ToastUtil shows. Question has no case there and falls back to an
 * information toast.
 */
using System.Windows;
using ToastNotifications;
using ToastNotifications.Messages;
using ToastNotifications.Position;
using ToastNotifications.Core;

namespace Utils
{
    public enum ToastMessageType
    {
        Information,
        Success,
        Warning,
        Error,
        Question,
    }
}
