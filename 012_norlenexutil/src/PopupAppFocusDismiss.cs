namespace norlenex.Util;

/// <summary>
/// 与 Avalonia <see cref="Avalonia.Controls.Primitives.Popup"/> 相关的策略助手（可在单元测试中独立于平台验证）。
/// </summary>
public static class PopupAppFocusDismiss
{
    /// <summary>
    /// 是否应在「顶层激活状态可能已变更」时关闭轻排除弹层：
    /// 弹层已打开、且所属标记主窗口已不激活、且弹层顶层窗口也不激活（认为当前焦点不在本应用内）。
    /// 当 <paramref name="popupHostIsActive"/> 为 true 时，通常用于区分「点击弹层内部控件」与「真正切换到其它程序」。
    /// </summary>
    public static bool ShouldCloseOnDeactivated(bool popupIsOpen, bool ownerIsActive, bool popupHostIsActive)
        => popupIsOpen && !ownerIsActive && !popupHostIsActive;

    /// <summary>
    /// 轻排除弹层是否应采用延迟闭环策略关闭。
    /// 目的是避免 X11 下在 pointer capture 尚未稳定时直接同步关闭弹层。
    /// </summary>
    public static bool ShouldDeferLightDismissClose(
        bool isLightDismissEnabled,
        bool popupIsOpen,
        bool ownerIsActive,
        bool popupHostIsActive)
        => isLightDismissEnabled
           && ShouldCloseOnDeactivated(popupIsOpen, ownerIsActive, popupHostIsActive);

    /// <summary>
    /// 轻排除弹层是否应抑制一次同步（非 Force）关闭。
    /// 用于区分“瞬时 pre-pointer 失焦”与“真实外点关闭”，其中真实外点可被允许通过。
    /// </summary>
    public static bool ShouldSuppressSynchronousLightDismissClose(
        bool isLightDismissEnabled,
        bool popupIsOpen,
        bool ownerIsActive)
        => isLightDismissEnabled && popupIsOpen && !ownerIsActive;

}
