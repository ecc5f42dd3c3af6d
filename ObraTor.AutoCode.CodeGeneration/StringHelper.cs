/*
 * Identifier case helpers that change only the first character. ToUnderscore("FirstName") gives
 * "_firstName". An empty string stays empty, and a null argument throws on the Length check.
 */
using System;

namespace ObraTor.AutoCode.CodeGeneration
{
	public class StringHelper
	{
		public static string ToUnderscore(string str)
		{
			return string.Format("_{0}", ToCamelCase(str));
		}
		public static string ToCamelCase(string str)
		{
			string result = string.Empty;

			if (str.Length > 0)
			{
				if (str.Length > 1)
				{
					result = Char.ToLower(str[0]) + str.Substring(1);
				}
				else
				{
					result = str.ToLower();
				}
			}

			return result;
		}
		public static string ToPascalCase(string str)
		{
			string result = string.Empty;

			if (str.Length > 0)
			{
				if (str.Length > 1)
				{
					result = Char.ToUpper(str[0]) + str.Substring(1);
				}
				else
				{
					result = str.ToUpper();
				}
			}

			return result;
		}
	}
}
