/*
 * Maps skin styles and button names to resource pack URIs and loads background bitmaps. Only
 * Dialog has a background; other styles give null.
 */
namespace EltaTo.AMS.PelvaVia
{
using EltaTo.AMS.PelvaVia.Resources;
using System;
using System.Windows.Media.Imaging;

/// <summary>
/// ui皮肤数据提供器.
/// </summary>
public static class UISkinTool
{
    private static Uri GetBackgroundUri(UISkinStyle style)
    {
        switch(style)
        {
        case UISkinStyle.Dialog: return ResourceTool.GetURI("/Resources/Backgrounds/Dialog.png");
        default: return null;
        }
    }

    /// <summary>
    /// 获取背景图片.
    /// </summary>
    /// <param name="style">样式.</param>
    /// <returns>图片.</returns>
    public static BitmapImage GetBackgroundImage(UISkinStyle style)
    {
        var b = new BitmapImage();
        try
        {
            b.BeginInit();
            // OnLoad decodes the image fully at EndInit, so no file handle stays open.
            b.CacheOption = BitmapCacheOption.OnLoad;

            switch(style)
            {
            case UISkinStyle.Dialog:
                b.UriSource = UISkinTool.GetBackgroundUri(style);
                return b;

            default: return null;
            }
        }
        finally
        {
            // Initialization of the returned bitmap finishes here, before the caller gets it.
            // EndInit is skipped when no source was set, as for styles without a background.
            if(b.UriSource != null) b.EndInit();
        }
    }

    /// <summary>
    /// 获取按钮uri.
    /// </summary>
    /// <param name="name">名称.</param>
    /// <param name="state">状态.</param>
    /// <returns>Uri.</returns>
    public static Uri GetButtonUri(string name, ButtonState state)
    {
        if(string.IsNullOrWhiteSpace(name)) return null;
        // Name "Ok" with Selected gives .../Buttons/Ok_Selected.png; blank names give null.
        return ResourceTool.GetURI("/Resources/Icons/Buttons/" + name + "_" + state.ToString() + ".png");
    }
}
}
