/*
 * Builds a CodeDOM tree of one namespace that holds one class, and renders it as source text. The
 * constructor links the options, the namespace, the class declaration and the compile unit, so
 * every Add* call puts its member into that single class. Each AddProperty call creates a private
 * backing field and a public property that reads it. Render methods come from MethodRenderBuilder
 * and reach the class through AddMethod. GenerateCode picks a CodeDomProvider by language name,
 * emits only the namespace, and writes any exception into the output instead of throwing it.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;

namespace ObraTor.AutoCode.CodeGeneration
{
	public class CodeBuilder
	{
		private CodeGeneratorOptions _options;
		
		private CodeNamespace _codeNamespace;
		private CodeTypeDeclaration _codeType;
		private CodeCompileUnit _codeUnit;

		public CodeBuilder()
		{
			// options
			_options = new CodeGeneratorOptions();
			// "C" bracing puts each opening brace on its own line. With VerbatimOrder false, the
			// generator may group members by kind instead of keeping the order they were added.
			_options.BracingStyle = "C";
			_options.BlankLinesBetweenMembers = true;
			_options.VerbatimOrder = false;
			
			// create namespace
			_codeNamespace = new CodeNamespace();
			
			// create class
			_codeType = new CodeTypeDeclaration();
			// The class is registered before it has a name; the two-argument constructor or the
			// ClassName setter names it later.
			_codeNamespace.Types.Add(_codeType);

			_codeUnit = new CodeCompileUnit();
			_codeUnit.Namespaces.Add(_codeNamespace);
		}
		/// <summary>
		/// Passes a null namespace name to the two-argument constructor.
		/// </summary>
		public CodeBuilder(string className) : this(null, className)
		{
		}
		public CodeBuilder(string nmspc, string className) : this()
		{
			_codeNamespace.Name = nmspc;
			_codeType.Name = className;
		}

		// properties
		public CodeGeneratorOptions GeneratorOptions
		{
			get { return _options; }
		}
		public CodeCompileUnit CodeUnit
		{
			get { return _codeUnit; }
		}

		public CodeMemberField AddField(string type, string name)
		{
			return AddField(type, name, null);
		}
		/// <summary>
		/// The field is always private. A null defaultValue means no initializer, so a field can't
		/// be given an explicit null initializer this way.
		/// </summary>
		public CodeMemberField AddField(string type, string name, object defaultValue)
		{
			CodeMemberField field = new CodeMemberField(
				TypeHelper.GetCodeType(type), name);
			field.Attributes = MemberAttributes.Private;

			if (defaultValue != null)
			{
				field.InitExpression 
					= new CodePrimitiveExpression(defaultValue);
			}

			_codeType.Members.Add(field);
			return field;
		}

		public CodeMemberProperty AddProperty(string type, string name)
		{
			return AddProperty(type, name, null);
		}
		public CodeMemberProperty AddProperty(string type, string name, object defaultValue)
		{
			return AddProperty(type, name, defaultValue, false);
		}
		/// <summary>
		/// Example: AddProperty("int", "Count", 5) adds a private field named by
		/// StringHelper.ToUnderscore, "_count", initialised to 5. It also adds a public property
		/// Count whose getter returns this._count. With readOnly true, the setter is omitted.
		/// </summary>
		public CodeMemberProperty AddProperty(string type, string name, object defaultValue, bool readOnly)
		{
			CodeMemberProperty prop = new CodeMemberProperty();
			
			// create backing field
			string var = StringHelper.ToUnderscore(name);
			AddField(type, var, defaultValue);

			// add property
			prop.Attributes = MemberAttributes.Public;
			prop.Type = TypeHelper.GetCodeType(type);
			prop.Name = name;

			// Add get
			prop.GetStatements.Add(
				new CodeMethodReturnStatement(
				new CodeFieldReferenceExpression(
				new CodeThisReferenceExpression(), var)));

			// Add set
			if (!readOnly)
			{
				prop.SetStatements.Add(
					new CodeAssignStatement(
					new CodeFieldReferenceExpression(
					new CodeThisReferenceExpression(), var),
					new CodePropertySetValueReferenceExpression()));
			}

			// Add property
			_codeType.Members.Add(prop);
			
			return prop;
		}

		/// <summary>
		/// Adds a getter-only property that returns base.member. It creates no backing field and no
		/// setter, so member must be a field reachable on the base class of the generated type.
		/// </summary>
		public CodeMemberProperty AddPropertyAlias(string type, string name, string member)
		{
			CodeMemberProperty prop = new CodeMemberProperty();
			// add property
			prop.Attributes = MemberAttributes.Public;
			prop.Type = TypeHelper.GetCodeType(type);
			prop.Name = name;

			// Add get
			prop.GetStatements.Add(
				new CodeMethodReturnStatement(
				new CodeFieldReferenceExpression(
				new CodeBaseReferenceExpression(), member)));

			// Add property
			_codeType.Members.Add(prop);
			
			return prop;
		}

		public void AddMethod(MethodBuilder method)
		{
			_codeType.Members.Add(method.CodeMethod);
		}
		/// <summary>
		/// Both overloads create a method builder with a "string[] args" parameter array, have it
		/// build its statements, and add it to the class; they differ only in where the template
		/// text comes from.
		/// </summary>
		public MethodRenderBuilder AddRenderMethod(string name, string text)
		{
			MethodRenderBuilder builder = new MethodRenderBuilder(name);
			
			builder.AddParamArray("string[]", "args");
			builder.BuildRenderStatements(text);

			AddMethod(builder);

			return builder;
		}
		public MethodRenderBuilder AddRenderMethod(string name, TextReader reader)
		{
			MethodRenderBuilder builder = new MethodRenderBuilder(name);
			
			builder.AddParamArray("string[]", "args");
			builder.BuildRenderStatements(reader);

			AddMethod(builder);

			return builder;
		}

		/// <summary>
		/// Wraps the TextWriter overload with a StringWriter. The returned string can hold the
		/// error text written by the catch below instead of code.
		/// </summary>
		public string GenerateCode(string language)
		{
			StringWriter writer = new StringWriter();

			GenerateCode(writer, language);
			string code = writer.ToString();
			writer.Close();

			return code;
		}
		public void GenerateCode(TextWriter writer, string language)
		{
			try
			{
				// CreateProvider throws for a language name it does not know, and the catch below
				// turns that into output text. Only _codeNamespace is rendered; the compile unit
				// exposed by CodeUnit is not used here.
				CodeDomProvider provider = CodeDomProvider.CreateProvider(language);
				provider.GenerateCodeFromNamespace(_codeNamespace, writer, _options);
			}
			catch (Exception e)
			{
				writer.WriteLine(String.Format("Error generating code.\r\n {0}\r\n{1}", e.Message, e));
			}	
		}

		public CodeNamespaceImportCollection Imports
		{
			get { return _codeNamespace.Imports; }
		}

		public string Namespace
		{
			get { return _codeNamespace.Name; }
			set { _codeNamespace.Name = value; }
		}

		/// <summary>
		/// This collection already holds the builder's own class; any other types added to it are
		/// emitted next to that class.
		/// </summary>
		public CodeTypeDeclarationCollection Types
		{
			get { return _codeNamespace.Types; }
		}

		public string ClassName
		{
			get { return _codeType.Name; }
			set { _codeType.Name = value; }
		}
		public CodeTypeReferenceCollection BaseTypes
		{
			get { return _codeType.BaseTypes; }
		}
		public CodeTypeMemberCollection Members
		{
			get { return _codeType.Members; }
		}
		public CodeAttributeDeclarationCollection CustomAttributes
		{
			get { return _codeType.CustomAttributes; }
		}
	}
}
