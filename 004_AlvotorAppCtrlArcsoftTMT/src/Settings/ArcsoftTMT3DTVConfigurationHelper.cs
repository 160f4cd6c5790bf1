/*
 * Converts ArcsoftTMT3DTVConfiguration to and from strings and integers, and steps through its
 * values in a fixed cycle for display and selection. Unrecognized input falls back to Other in
 * each branch that decides the result itself.
 */
using Alvotor.Utilities.Extensions;
using System;

namespace Alvotor.AppCtrl.ArcsoftTMT.Settings
{
	public static class ArcsoftTMT3DTVConfigurationHelper
	{
		/// <summary>
		/// Parses string into <c>ArcsoftTMT3DTVConfiguration</c>.
		/// </summary>
		/// <param name="tvConfiguration"></param>
		/// <returns></returns>
		public static ArcsoftTMT3DTVConfiguration Parse(String tvConfiguration)
		{
			// Null, empty or whitespace-only text gives Other.
			if (String.IsNullOrWhiteSpace(tvConfiguration))
				return ArcsoftTMT3DTVConfiguration.Other;

			// Substring tests run first, in this order and ignoring case, so "AMD over Intel"
			// gives Intel_S3D and "my LCD" gives LCD_Micropolarized.
			if (tvConfiguration.Contains("Intel", StringComparison.OrdinalIgnoreCase))
				return ArcsoftTMT3DTVConfiguration.Intel_S3D;
			if (tvConfiguration.Contains("AMD", StringComparison.OrdinalIgnoreCase))
				return ArcsoftTMT3DTVConfiguration.AMD_HD3D;
			if (tvConfiguration.Contains("LCD", StringComparison.OrdinalIgnoreCase))
				return ArcsoftTMT3DTVConfiguration.LCD_Micropolarized;
			if (tvConfiguration.Contains("DLP", StringComparison.OrdinalIgnoreCase))
				return ArcsoftTMT3DTVConfiguration.DLP_3DReady_HDTV;

			// Only text containing none of the four keywords reaches here. It is trimmed and
			// upper-cased before exact name matching, so " other " gives Other.
			switch (tvConfiguration.ToUpper().Trim())
			{
				case "OTHER": return ArcsoftTMT3DTVConfiguration.Other;
				case "INTEL_S3D": return ArcsoftTMT3DTVConfiguration.Intel_S3D;
				case "AMD_HD3D": return ArcsoftTMT3DTVConfiguration.AMD_HD3D;
				case "LCD_MICROPOLARIZED": return ArcsoftTMT3DTVConfiguration.LCD_Micropolarized;
				case "DLP_3DREADY_HDTV": return ArcsoftTMT3DTVConfiguration.DLP_3DReady_HDTV;
			}
			// Remaining text goes to the TryParse extension with Other as the fallback value.
			return tvConfiguration.TryParse<ArcsoftTMT3DTVConfiguration>(ArcsoftTMT3DTVConfiguration.Other, true);
		}
		/// <summary>
		/// Parses integer into <c>ArcsoftTMT3DTVConfiguration</c>.
		/// </summary>
		/// <param name="tvConfiguration"></param>
		/// <returns></returns>
		public static ArcsoftTMT3DTVConfiguration Parse(Int32 tvConfiguration)
		{
			// Any integer that is not a defined member value gives Other rather than an undefined
			// enum value.
			if (Enum.IsDefined(typeof(ArcsoftTMT3DTVConfiguration), tvConfiguration))
				return (ArcsoftTMT3DTVConfiguration)tvConfiguration;
			return ArcsoftTMT3DTVConfiguration.Other;
		}

		/// <summary>
		/// Converts <c>ArcsoftTMT3DTVConfiguration</c> into an Integer.
		/// </summary>
		/// <param name="tvConfiguration"></param>
		/// <returns></returns>
		public static Int32 ToInteger(ArcsoftTMT3DTVConfiguration tvConfiguration)
		{
			// Parse(Int32) reverses this for defined members.
			return (Int32)tvConfiguration;
		}
		/// <summary>
		/// Converts <c>ArcsoftTMT3DTVConfiguration</c> into a string.
		/// </summary>
		/// <param name="tvConfiguration"></param>
		/// <returns></returns>
		public static String ToString(ArcsoftTMT3DTVConfiguration tvConfiguration)
		{
			// Enum.GetName returns null for a value that is not a defined member.
			return Enum.GetName(typeof(ArcsoftTMT3DTVConfiguration), tvConfiguration);
		}
		/// <summary>
		/// Converts <c>ArcsoftTMT3DTVConfiguration</c> into a pretty string.
		/// </summary>
		/// <param name="tvConfiguration"></param>
		/// <returns></returns>
		public static String ToPrettyString(ArcsoftTMT3DTVConfiguration tvConfiguration)
		{
			// Defined members get a display label; anything else falls back to Enum.GetName, which
			// may be null.
			switch (tvConfiguration)
			{
				case ArcsoftTMT3DTVConfiguration.Other: return "Other Display";
				case ArcsoftTMT3DTVConfiguration.Intel_S3D: return "Intel S3D Display";
				case ArcsoftTMT3DTVConfiguration.AMD_HD3D: return "AMD HD3D Technology";
				case ArcsoftTMT3DTVConfiguration.LCD_Micropolarized: return "Micro-polarized 3D LCD";
				case ArcsoftTMT3DTVConfiguration.DLP_3DReady_HDTV: return "3D Ready DLP HDTV";
			}
			return Enum.GetName(typeof(ArcsoftTMT3DTVConfiguration), tvConfiguration);
		}

		/// <summary>
		/// Gets next <c>ArcsoftTMT3DTVConfiguration</c>
		/// </summary>
		/// <param name="tvConfiguration"></param>
		/// <returns></returns>
		public static ArcsoftTMT3DTVConfiguration Next(ArcsoftTMT3DTVConfiguration tvConfiguration)
		{
			// Cycles Other, Intel_S3D, AMD_HD3D, LCD_Micropolarized, DLP_3DReady_HDTV and back to
			// Other; an undefined value restarts at Other.
			switch (tvConfiguration)
			{
				case ArcsoftTMT3DTVConfiguration.Other: return ArcsoftTMT3DTVConfiguration.Intel_S3D;
				case ArcsoftTMT3DTVConfiguration.Intel_S3D: return ArcsoftTMT3DTVConfiguration.AMD_HD3D;
				case ArcsoftTMT3DTVConfiguration.AMD_HD3D: return ArcsoftTMT3DTVConfiguration.LCD_Micropolarized;
				case ArcsoftTMT3DTVConfiguration.LCD_Micropolarized: return ArcsoftTMT3DTVConfiguration.DLP_3DReady_HDTV;
				case ArcsoftTMT3DTVConfiguration.DLP_3DReady_HDTV: return ArcsoftTMT3DTVConfiguration.Other;
			}
			return ArcsoftTMT3DTVConfiguration.Other;
		}

		/// <summary>
		/// Gets previous <c>ArcsoftTMT3DTVConfiguration</c>
		/// </summary>
		/// <param name="tvConfiguration"></param>
		/// <returns></returns>
		public static ArcsoftTMT3DTVConfiguration Prev(ArcsoftTMT3DTVConfiguration tvConfiguration)
		{
			// Walks the same cycle as Next in reverse, so Prev(Next(x)) gives x for the five
			// listed members; an undefined value gives Other.
			switch (tvConfiguration)
			{
				case ArcsoftTMT3DTVConfiguration.Other: return ArcsoftTMT3DTVConfiguration.DLP_3DReady_HDTV;
				case ArcsoftTMT3DTVConfiguration.Intel_S3D: return ArcsoftTMT3DTVConfiguration.Other;
				case ArcsoftTMT3DTVConfiguration.AMD_HD3D: return ArcsoftTMT3DTVConfiguration.Intel_S3D;
				case ArcsoftTMT3DTVConfiguration.LCD_Micropolarized: return ArcsoftTMT3DTVConfiguration.AMD_HD3D;
				case ArcsoftTMT3DTVConfiguration.DLP_3DReady_HDTV: return ArcsoftTMT3DTVConfiguration.LCD_Micropolarized;
			}
			return ArcsoftTMT3DTVConfiguration.Other;
		}
	}
}
