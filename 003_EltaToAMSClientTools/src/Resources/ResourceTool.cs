namespace EltaTo.AMS.ClientTools.Resources
{
using System;

/// <summary>
/// 资源操作小工具: pack URIs of the images built into this assembly.
/// </summary>
public static class ResourceTool
{
    /// <summary>
    /// 获取资源URI.
    /// </summary>
    /// <param name="path">资源路径, e.g. an IconIDs constant.</param>
    /// <returns>资源URI.</returns>
    public static Uri GetURI(string path)
    {
        return new Uri("pack://application:,,,/EltaTo.AMS.ClientTools;Component" + path);
    }
}
}
