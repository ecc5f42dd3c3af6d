/*
 * Wraps a plain text range, either the current selection or the whole document, as an EnvDTE
 * CodeElement, so that the code-element helpers in CommandBase can treat it like a code-model
 * element. It carries only a name, a full name and fixed start and end points, its kind is
 * vsCMElementOther, and the remaining members throw.
 */
using System;
using EnvDTE;

namespace ObraTor.AutoCode.Commands
{
	/// <summary>
	/// Kinds accepted by CommandBase.GetCodeElement: Selection and Document become
	/// CustomCodeElement instances, the others are looked up in the file's code model, and
	/// AnyElement tries several kinds in turn.
	/// </summary>
	public enum CodeElementTypes { Selection, Class, Function, Property, AnyElement, Document, Namespace, Module, Interface, Enum }
	
	public class CustomCodeElement : CodeElement
	{
		private string _name;
		private string _fullName;
		private TextPoint _startPoint;
		private TextPoint _endPoint;
		
		/// <summary>
		/// The full name defaults to the short name, as used for the selection.
		/// </summary>
		public CustomCodeElement(string name, TextPoint startPoint, TextPoint endPoint)
		{
			_name = name;
			_fullName = name;
			_startPoint = startPoint;
			_endPoint = endPoint;
		}
		
		/// <summary>
		/// Used for the document, with the file's path as the full name.
		/// </summary>
		public CustomCodeElement(string name, string fullName, TextPoint startPoint, TextPoint endPoint)
		{
			_name = name;
			_fullName = fullName;
			_startPoint = startPoint;
			_endPoint = endPoint;
		}
		
		#region Properties which are actually defined in the class
		
		public string Name
		{
			get { return _name; }
			set { _name = value;}
		}
		
		public string FullName
		{
			get { return _fullName; }
		}
		
		public vsCMElement Kind
		{
			get { return vsCMElement.vsCMElementOther; }
		}
		
		public bool IsCodeType
		{
			get { return false; }
		}
		
		public TextPoint StartPoint
		{
			get { return _startPoint; }
		}
		
		public TextPoint EndPoint
		{
			get { return _endPoint; }
		}
		#endregion
		
		#region Actual CodeElement members. No need to implement
		
		/// <summary>
		/// The part is ignored, so every vsCMPart gives the same point; GetCodePoint with
		/// StartOfBody on this element therefore returns the range start.
		/// </summary>
		public TextPoint GetStartPoint(vsCMPart Part)
		{
			return _startPoint;
		}
		
		public TextPoint GetEndPoint(vsCMPart Part)
		{
			return _endPoint;
		}
		
		#region Unimplemented methods & properties

		/// <summary>
		/// This member and those below throw a plain Exception, so code that walks Children, such
		/// as the field scan in CommandBase, cannot work on these elements.
		/// </summary>
		public DTE DTE
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}
		
		public CodeElements Children
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}
		
		public CodeElements Collection
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}
		
		public string ExtenderCATID
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}
		
		public object ExtenderNames
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}
		
		public vsCMInfoLocation InfoLocation
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}
		
		public string Language
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}
		
		public ProjectItem ProjectItem
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}
		
		public object get_Extender(string ExtenderName)
		{
			throw new Exception("The method or operation is not implemented.");
		}
		
		#endregion
		#endregion
	}
}
