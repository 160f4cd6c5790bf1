namespace EltaTo.AMS.PelvaVia
{
/// <summary>
/// 皮肤类型.
/// </summary>
public enum UISkinStyle
{
    /// <summary>
    /// 对话框.
    /// </summary>
    Dialog,

    /// <summary>
    /// 对话框按钮.
    /// </summary>
    DialogButton,

    /// <summary>
    /// 对话框按钮.无提示三态.
    /// </summary>
    DialogButton_Unlabeled_ThreeState
}
}
