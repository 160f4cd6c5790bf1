/*
 * Builds pack URIs for resources compiled into the EltaTo.AMS.PelvaVia assembly, and converts
 * slash paths to dot form.
 */
namespace EltaTo.AMS.PelvaVia.Resources
{
using System;
using System.Text.RegularExpressions;

/// <summary>
/// 资源操作小工具.
/// </summary>
public static class ResourceTool
{
    private static string SlashToDot(string value)
    {
        if(string.IsNullOrEmpty(value)) return "";
        // After trimming, each run of slashes or backslashes becomes one dot: " a//b\c" gives
        // "a.b.c".
        return Regex.Replace(value.Trim(), @"[\\\/]+", ".");
    }

    /// <summary>
    /// 获取资源URI.
    /// </summary>
    /// <param name="path">资源路径(用于::).</param>
    /// <returns>资源URI.</returns>
    public static Uri GetURI(string path)
    {
        // The path is appended as is, so it must start with "/".
        return new Uri("pack://application:,,,/EltaTo.AMS.PelvaVia;Component" + path);
    }
}
}
