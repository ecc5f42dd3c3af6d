/*
 * Builds one CodeDOM method declaration step by step. The constructors set access, name and return
 * type, and each Add method creates one CodeDOM statement or parameter and appends it to the
 * wrapped CodeMemberMethod. Statements pile up in call order, so the order of Add calls is the
 * order of the generated method body. Type names given as strings go through
 * TypeHelper.GetCodeType, which turns known primitive aliases into framework types and keeps any
 * other name as written. The finished tree is read back through CodeMethod, and the collection
 * properties return the same live collections, so edits through them change the method directly.
 */
using System;
using System.CodeDom;
using ObraTor.AutoCode.CodeGeneration.Parser;

namespace ObraTor.AutoCode.CodeGeneration
{
	public class MethodBuilder
	{
		#region Class Variables

		/// <summary>
		/// The method being built; it is created in the default constructor, which every other
		/// constructor chains to, so it is never null.
		/// </summary>
		private CodeMemberMethod		_codeMethod;
		#endregion

		#region Constructors

		/// <summary>
		/// Every new method starts Public; the other constructors rely on this chain for that
		/// default and only add a name or a return type.
		/// </summary>
		public MethodBuilder()
		{
			_codeMethod	= new CodeMemberMethod();
			_codeMethod.Attributes = MemberAttributes.Public;
		}

		public MethodBuilder(string name):this()
		{
			_codeMethod.Name = name;
		}

		public MethodBuilder(string type, string name):this(name)
		{
			// The return type goes through TypeHelper, so "int" becomes a reference to
			// System.Int32 while an unknown name such as "MyType" stays a plain named reference.
			_codeMethod.ReturnType = TypeHelper.GetCodeType(type);
		}

		#endregion

		#region Properties

		public CodeMemberMethod CodeMethod
		{
			// Returns the field itself, so Add calls made after reading it still change the
			// returned object.
			get {return _codeMethod;}
		}

		public MemberAttributes Attributes
		{
			set {_codeMethod.Attributes = value;}
			get {return _codeMethod.Attributes;}
		}

		public CodeParameterDeclarationExpressionCollection Parameters
		{
			get {return _codeMethod.Parameters;}
		}

		public CodeTypeReference ReturnType
		{
			set {_codeMethod.ReturnType = value;}
			get {return _codeMethod.ReturnType;}
		}

		public CodeStatementCollection Statements
		{
			get {return _codeMethod.Statements;}
		}

		#endregion

		#region Methods - General

		public void AddParameter(string type, string name)
		{
			CodeParameterDeclarationExpression parameter = new CodeParameterDeclarationExpression(TypeHelper.GetCodeType(type), name);
			_codeMethod.Parameters.Add(parameter);
		}

		public void AddParamArray(string arrayType, string name)
		{
			// arrayType must name the array type itself, e.g. "string[]", which TypeHelper maps to
			// typeof(string[]).
			CodeParameterDeclarationExpression parameter = new CodeParameterDeclarationExpression(TypeHelper.GetCodeType(arrayType), name);
			// ParamArrayAttribute is the attribute that marks a variable-length argument list; it
			// is added by its full name as a custom attribute on the parameter.
			parameter.CustomAttributes.Add(new CodeAttributeDeclaration("System.ParamArrayAttribute"));
			_codeMethod.Parameters.Add(parameter);
		}

		public void AddVariableDeclaration(string type, string name)
		{
			AddVariableDeclaration(type, name, null);
		}

		public void AddVariableDeclaration(string type, string name, object defaultValue)
		{
			CodeVariableDeclarationStatement variable = new CodeVariableDeclarationStatement(TypeHelper.GetCodeType(type), name);
			// A null defaultValue means no initializer, so this overload cannot emit an explicit
			// "= null". Any other value is written as a literal, e.g. ("int", "count", 0) yields
			// "int count = 0;".
			if (defaultValue != null)
			{
				variable.InitExpression = new CodePrimitiveExpression(defaultValue);
			}
			_codeMethod.Statements.Add(variable);
		}

		public void AddVariableCreation(string type, string name, params CodeExpression[] parameters)
		{
			CodeVariableDeclarationStatement variable				= new CodeVariableDeclarationStatement(TypeHelper.GetCodeType(type), name);
			// The declared type is resolved through TypeHelper, but the constructor call uses the
			// name as given; an empty parameters array emits a call with no arguments.
			CodeObjectCreateExpression objectCreateExpression		= new CodeObjectCreateExpression(type, parameters);
			variable.InitExpression									= objectCreateExpression;

			_codeMethod.Statements.Add(variable);
		}

		#endregion

		#region Methods - Assigns

		public void AddAssign(string left, string right)
		{
			CodeAssignStatement assign			= new CodeAssignStatement();
			assign.Left							= new CodeVariableReferenceExpression(left);
			// Both sides are variable references, so the right side is emitted as a name and not
			// as a string literal: ("a", "b") gives "a = b;".
			assign.Right						= new CodeVariableReferenceExpression(right);
			_codeMethod.Statements.Add(assign);
		}

		public void AddAssignCreate(string variableName, string type, params CodeExpression[] parameters)
		{
			CodeAssignStatement assign							= new CodeAssignStatement();
			assign.Left											= new CodeVariableReferenceExpression(variableName);
			CodeObjectCreateExpression objectCreateExpression	= new CodeObjectCreateExpression(type, parameters);
			assign.Right										= objectCreateExpression;
			_codeMethod.Statements.Add(assign);
		}

		public void AddAssignInvoke(string variableName, string objectName, string methodName)
		{
			CodeAssignStatement assign	= new CodeAssignStatement();
			assign.Left					= new CodeVariableReferenceExpression(variableName);
			CodeExpression variable		= new CodeVariableReferenceExpression(objectName);
			// The method is invoked with no arguments; BuildRenderStatements uses this to emit
			// "text = output.ToString();".
			CodeMethodInvokeExpression methodInvokeExpression = new CodeMethodInvokeExpression(variable, methodName, new CodeExpression[]{});
			assign.Right				= methodInvokeExpression;
			_codeMethod.Statements.Add(assign);
		}

		public void AddAssignBaseInvoke(string variableName, string methodName, params CodeExpression[] parameters)
		{
			CodeAssignStatement assign	= new CodeAssignStatement();
			assign.Left					= new CodeVariableReferenceExpression(variableName);
			CodeExpression expression	= new CodeBaseReferenceExpression();
			// Emits "variableName = base.methodName(args);" with the given argument expressions in
			// order.
			CodeMethodInvokeExpression methodInvokeExpression = new CodeMethodInvokeExpression(expression, methodName, parameters);
			assign.Right				= methodInvokeExpression;
			_codeMethod.Statements.Add(assign);
		}

		public void AddAssignThisCreate(string variableName, string type, params CodeExpression[] parameters)
		{
			CodeAssignStatement assign								= new CodeAssignStatement();
			assign.Left												= new CodeVariableReferenceExpression(variableName);
			// The right side is a plain object creation with no this reference, which is the same
			// statement AddAssignCreate produces.
			CodeExpression expression								= new CodeObjectCreateExpression(type, parameters);
			assign.Right											= expression;
			_codeMethod.Statements.Add(assign);
		}

		public void AddAssignThisInvoke(string variableName, string methodName, params CodeExpression[] parameters)
		{
			CodeAssignStatement assign								= new CodeAssignStatement();
			assign.Left												= new CodeVariableReferenceExpression(variableName);
			// Emits "variableName = this.methodName(args);".
			CodeExpression expression								= new CodeThisReferenceExpression();
			CodeMethodInvokeExpression methodInvokeExpression = new CodeMethodInvokeExpression(expression, methodName, parameters);
			assign.Right											= methodInvokeExpression;
			_codeMethod.Statements.Add(assign);
		}

		public void AddInvoke(string variableName, string methodName, params CodeExpression[] parameters)
		{
			CodeExpression expression					= new CodeVariableReferenceExpression(variableName);
			// The call result is discarded; the invoke expression is added directly as a
			// statement, e.g. ("output", "Close") gives "output.Close();".
			CodeMethodInvokeExpression methodInvokeExpression = new CodeMethodInvokeExpression(expression, methodName, parameters);
			_codeMethod.Statements.Add(methodInvokeExpression);
		}

		public void AddBaseInvoke(string methodName, params CodeExpression[] parameters)
		{
			CodeExpression expression					= new CodeBaseReferenceExpression();
			CodeMethodInvokeExpression methodInvokeExpression = new CodeMethodInvokeExpression(expression, methodName, parameters);
			_codeMethod.Statements.Add(methodInvokeExpression);
		}

		public void AddBaseInvoke(string propertyName, string methodName, params CodeExpression[] parameters)
		{
			CodeExpression baseReferenceExpression					= new CodeBaseReferenceExpression();
			// Calls a method on a property of the base object: ("Items", "Clear") emits
			// "base.Items.Clear();".
			CodePropertyReferenceExpression propertyReferenceExpression = new CodePropertyReferenceExpression(baseReferenceExpression, propertyName);
			CodeMethodInvokeExpression methodInvokeExpression = new CodeMethodInvokeExpression(propertyReferenceExpression, methodName, parameters);
			_codeMethod.Statements.Add(methodInvokeExpression);
		}

		public void AddBaseAssign(string propertyRef, object value)
		{
			CodeExpression baseReferenceExpression					= new CodeBaseReferenceExpression();
			CodePropertyReferenceExpression propertyReferenceExpression = new CodePropertyReferenceExpression(baseReferenceExpression, propertyRef);
			CodeAssignStatement assignStatement						= new CodeAssignStatement();
			assignStatement.Left									= propertyReferenceExpression;
			// value is wrapped in CodePrimitiveExpression, so it is emitted as a literal and
			// should be a primitive such as a string, number, bool or null; ("Text", "Hi") gives
			// base.Text = "Hi";.
			assignStatement.Right									= new CodePrimitiveExpression(value);
			_codeMethod.Statements.Add(assignStatement);
		}

		public void AddBaseAssign(string propertyRef1, string propertyRef2, object value)
		{
			CodeExpression baseReferenceExpression					= new CodeBaseReferenceExpression();
			CodePropertyReferenceExpression propertyReferenceExpression1 = new CodePropertyReferenceExpression(baseReferenceExpression, propertyRef1);
			// Chains two property references under base: ("Font", "Size", 12) gives base.Font.Size
			// = 12;.
			CodePropertyReferenceExpression propertyReferenceExpression2 = new CodePropertyReferenceExpression(propertyReferenceExpression1, propertyRef2);
			CodeAssignStatement assignStatement						= new CodeAssignStatement();
			assignStatement.Left									= propertyReferenceExpression2;
			assignStatement.Right									= new CodePrimitiveExpression(value);
			_codeMethod.Statements.Add(assignStatement);
		}

		#endregion

		#region Methods - This

		public void AddThisInvoke(string methodName, params CodeExpression[] parameters)
		{
			CodeExpression expression								= new CodeThisReferenceExpression();
			CodeMethodInvokeExpression methodInvokeExpression		= new CodeMethodInvokeExpression(expression, methodName, parameters);
			_codeMethod.Statements.Add(methodInvokeExpression);
		}

		public void AddThisInvoke(string propertyName, string methodName, params CodeExpression[] parameters)
		{
			CodeExpression thisReferenceExpression					= new CodeThisReferenceExpression();
			// Works like the matching base overload but on this: ("Items", "Add", x) emits
			// this.Items.Add(x);.
			CodePropertyReferenceExpression propertyReferenceExpression = new CodePropertyReferenceExpression(thisReferenceExpression, propertyName);
			CodeMethodInvokeExpression methodInvokeExpression		= new CodeMethodInvokeExpression(propertyReferenceExpression, methodName, parameters);
			_codeMethod.Statements.Add(methodInvokeExpression);
		}

		#endregion

		#region Methods - Statements

		public void AddReturnStatement(string var)
		{
			CodeMethodReturnStatement statement = new CodeMethodReturnStatement();
			// The field reference has no target object, so only the bare name is emitted as the
			// returned value, e.g. "return text;".
			CodeFieldReferenceExpression variable = new CodeFieldReferenceExpression();
			variable.FieldName = var;
			statement.Expression = variable;
			_codeMethod.Statements.Add(statement);
		}

		#endregion

		#region Methods - Miscellaneous

		public void AddComment(string text)
		{
			CodeComment comment = new CodeComment(text);
			// The comment is added as a statement, so it lands in the body at the position that
			// matches the call order.
			CodeCommentStatement commentStatement = new CodeCommentStatement(comment);
			_codeMethod.Statements.Add(commentStatement);
		}

		#endregion

	}
}
