/*
 * Maps type names written as strings to CodeDOM type references. Known aliases match without
 * regard to case, e.g. "Integer" gives int and "date" gives DateTime, and both "float" and
 * "single" give float. Any other name, e.g. "System.IO.StringWriter", becomes a reference by that
 * name as written.
 */
using System;
using System.CodeDom;

namespace ObraTor.AutoCode.CodeGeneration
{
	internal class TypeHelper
	{
		public static CodeTypeReference GetCodeType(string typeName)
		{
			CodeTypeReference typeRef = null;

			Type t = GetPrimitiveType(typeName);
			if (t != null)
			{
				typeRef = new CodeTypeReference(t);
			}
			else
			{
				typeRef = new CodeTypeReference(typeName);
			}

			return typeRef;
		}

		public static Type GetPrimitiveType(string typeName)
		{
			Type type = null;
			// Lowercasing makes the match case-insensitive; a null name throws
			// NullReferenceException here.
			switch (typeName.ToLower())
			{
				case "bool":
				case "boolean":
					type = typeof(bool);
					break;
				case "byte":
					type = typeof(byte);
					break;
				case "char":
					type = typeof(char);
					break;
				case "date":
					type = typeof(DateTime);
					break;
				case "decimal":
					type = typeof(decimal);
					break;
				case "double":
					type = typeof(double);
					break;
				case "float":
					type = typeof(float);
					break;
				case "int":
				case "integer":
					type = typeof(int);
					break;
				case "long":
					type = typeof(long);
					break;
				case "object":
					type = typeof(object);
					break;
				case "sbyte":
					type = typeof(sbyte);
					break;
				case "short":
					type = typeof(short);
					break;
				case "single":
					type = typeof(float);
					break;
				case "string":
					type = typeof(string);
					break;
				case "string[]":
					type = typeof(string[]);
					break;
				case "uint":
					type = typeof(uint);
					break;
				case "ulong":
					type = typeof(ulong);
					break;
				case "ushort":
					type = typeof(ushort);
					break;
			}
			// Null means no alias matched, and GetCodeType then falls back to a reference by name.
			return type;
		}
	}
}
