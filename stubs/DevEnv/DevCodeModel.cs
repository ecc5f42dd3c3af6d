// Stand-in for the IDE (DevEnv): not the real host. The code model of a C# document, computed from
// its current text with the Roslyn C# parser.
using System;
using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DevEnv
{
	public class DevCodeModel : HostObject
	{
		private readonly DevDocument _document;
		private readonly SyntaxNode _root;

		public DevCodeModel(DevDocument document)
			: base(typeof(FileCodeModel))
		{
			_document = document;
			// The text is parsed once, here, so edits made after this model is built do not show
			// in it, whereas the IDE's code model follows the document as it changes.
			_root = CSharpSyntaxTree.ParseText(document.Text).GetRoot();
		}

		/// <summary>
		/// The innermost element of the scope's kind around the point; throws when there is none.
		/// </summary>
		public DevCodeElement CodeElementFromPoint(DevPoint point, vsCMElement scope)
		{
			SyntaxNode node = _root.DescendantNodes()
				.Where(n => n.Span.Start <= point.Offset && point.Offset <= n.Span.End && DevCodeElement.KindOf(n) == scope)
				.OrderBy(n => n.Span.Length)
				.FirstOrDefault();
			// Where no element of the kind encloses the point, this stub throws ArgumentException,
			// while the IDE raises a COMException.
			if (node == null) throw new ArgumentException(string.Format("No {0} at this point.", scope));
			return new DevCodeElement(_document, node);
		}
	}

	public class DevCodeElement : HostObject
	{
		private readonly DevDocument _document;
		private readonly SyntaxNode _node;

		public DevCodeElement(DevDocument document, SyntaxNode node)
			: base(typeof(CodeElement))
		{
			_document = document;
			_node = node;
		}

		public static vsCMElement KindOf(SyntaxNode node)
		{
			if (node is NamespaceDeclarationSyntax) return vsCMElement.vsCMElementNamespace;
			if (node is ClassDeclarationSyntax) return vsCMElement.vsCMElementClass;
			if (node is StructDeclarationSyntax) return vsCMElement.vsCMElementStruct;
			if (node is InterfaceDeclarationSyntax) return vsCMElement.vsCMElementInterface;
			if (node is EnumDeclarationSyntax) return vsCMElement.vsCMElementEnum;
			if (node is BaseMethodDeclarationSyntax) return vsCMElement.vsCMElementFunction;
			if (node is BasePropertyDeclarationSyntax) return vsCMElement.vsCMElementProperty;
			if (node is FieldDeclarationSyntax || node is EnumMemberDeclarationSyntax) return vsCMElement.vsCMElementVariable;
			if (node is AttributeSyntax) return vsCMElement.vsCMElementAttribute;
			if (node is DelegateDeclarationSyntax) return vsCMElement.vsCMElementDelegate;
			return vsCMElement.vsCMElementOther;
		}

		public vsCMElement Kind { get { return KindOf(_node); } }

		public string Name
		{
			get
			{
				SyntaxToken identifier = _node.ChildTokens().FirstOrDefault(t => t.IsKind(SyntaxKind.IdentifierToken));
				if (_node is NamespaceDeclarationSyntax) return ((NamespaceDeclarationSyntax)_node).Name.ToString();
				if (_node is FieldDeclarationSyntax) return ((FieldDeclarationSyntax)_node).Declaration.Variables.First().Identifier.Text;
				if (_node is AttributeSyntax) return ((AttributeSyntax)_node).Name.ToString();
				return identifier.Text;
			}
		}

		public string FullName
		{
			get
			{
				IEnumerable<string> names = _node.AncestorsAndSelf().Where(n => KindOf(n) != vsCMElement.vsCMElementOther).Reverse().Select(n => new DevCodeElement(_document, n).Name);
				return string.Join(".", names);
			}
		}

		public DevPoint StartPoint { get { return Point(StartWithoutAttributes()); } }
		public DevPoint EndPoint { get { return Point(_node.Span.End); } }

		public DevCodeElements Children
		{
			get
			{
				IEnumerable<SyntaxNode> children = _node.ChildNodes().SelectMany(n => n is AttributeListSyntax ? n.ChildNodes() : new[] { n });
				return new DevCodeElements(children.Where(n => KindOf(n) != vsCMElement.vsCMElementOther).Select(n => new DevCodeElement(_document, n)));
			}
		}

		public DevPoint GetStartPoint(vsCMPart part)
		{
			int start, end;
			Part(part, out start, out end);
			return Point(start);
		}

		public DevPoint GetEndPoint(vsCMPart part)
		{
			int start, end;
			Part(part, out start, out end);
			return Point(end);
		}

		/// <summary>
		/// The span of a part; the body runs from the line after its open brace to the start of the
		/// line of its close brace. Throws when the element has no such part.
		/// </summary>
		private void Part(vsCMPart part, out int start, out int end)
		{
			SyntaxList<AttributeListSyntax> attributes = Attributes();
			switch (part)
			{
				case vsCMPart.vsCMPartWholeWithAttributes:
					start = _node.Span.Start;
					end = _node.Span.End;
					return;
				case vsCMPart.vsCMPartAttributesWithDelimiter:
					if (attributes.Count == 0) break;
					start = attributes.First().Span.Start;
					end = attributes.Last().Span.End;
					return;
				case vsCMPart.vsCMPartHeader:
					start = StartWithoutAttributes();
					SyntaxToken open;
					end = OpenBrace(out open) ? open.Span.Start : _node.Span.End;
					return;
				case vsCMPart.vsCMPartBody:
					SyntaxToken openBrace;
					if (!OpenBrace(out openBrace)) break;
					SyntaxToken closeBrace = openBrace.Parent.ChildTokens().Last(t => t.IsKind(SyntaxKind.CloseBraceToken));
					start = openBrace.Span.End;
					if (_document.Text.Substring(start, _document.LineEnd(start) - start).Trim() == string.Empty && _document.LineEnd(start) < closeBrace.SpanStart) start = _document.LineEnd(start) + 1;
					end = closeBrace.SpanStart;
					int lineStart = _document.LineStart(end);
					if (lineStart >= start && _document.Text.Substring(lineStart, end - lineStart).Trim() == string.Empty) end = lineStart;
					return;
			}
			throw new ArgumentException(string.Format("The element '{0}' has no part {1}.", Name, part));
		}

		private SyntaxList<AttributeListSyntax> Attributes()
		{
			MemberDeclarationSyntax member = _node as MemberDeclarationSyntax;
			return member != null ? member.AttributeLists : default(SyntaxList<AttributeListSyntax>);
		}

		private int StartWithoutAttributes()
		{
			SyntaxList<AttributeListSyntax> attributes = Attributes();
			return attributes.Count == 0 ? _node.Span.Start : attributes.Last().GetLastToken().GetNextToken().SpanStart;
		}

		/// <summary>The brace that opens the body: of the type, the block or the accessor list.</summary>
		private bool OpenBrace(out SyntaxToken open)
		{
			SyntaxNode holder = _node;
			if (_node is BaseMethodDeclarationSyntax) holder = ((BaseMethodDeclarationSyntax)_node).Body;
			if (_node is BasePropertyDeclarationSyntax) holder = ((BasePropertyDeclarationSyntax)_node).AccessorList;
			open = holder == null ? default(SyntaxToken) : holder.ChildTokens().FirstOrDefault(t => t.IsKind(SyntaxKind.OpenBraceToken));
			return holder != null && open.IsKind(SyntaxKind.OpenBraceToken);
		}

		private DevPoint Point(int offset)
		{
			return new DevPoint(_document, offset);
		}
	}

	public class DevCodeElements : HostCollection<DevCodeElement>
	{
		public DevCodeElements(IEnumerable<DevCodeElement> elements)
			: base(typeof(CodeElements))
		{
			Items.AddRange(elements);
		}
	}
}
