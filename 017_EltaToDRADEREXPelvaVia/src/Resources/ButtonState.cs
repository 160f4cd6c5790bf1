namespace EltaTo.AMS.PelvaVia.Resources
{
/// <summary>
/// 按钮状态.
/// </summary>
public enum ButtonState
{
    /// <summary>
    /// 可用.
    /// </summary>
    Enabled,

    /// <summary>
    /// 禁用.
    /// </summary>
    Disabled,

    /// <summary>
    /// 激活(选中).
    /// </summary>
    Selected
}
}
