// Stand-in for the IDE (DevEnv): not the real host. In-memory text documents, their selection and
// their edit points. SmartFormat leaves the text as it is.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EnvDTE;

namespace DevEnv
{
	/// <summary>
	/// An open text document. Line ends are kept as "\n", so a line break counts as one character,
	/// as in the editor.
	/// </summary>
	public class DevDocument : HostObject
	{
		private readonly DevDte _dte;
		private readonly List<WeakReference> _points = new List<WeakReference>();
		private string _text;

		public DevDocument(DevDte dte, string fullName)
			: base(typeof(Document))
		{
			_dte = dte;
			FullName = System.IO.Path.GetFullPath(fullName);
			_text = File.Exists(FullName) ? File.ReadAllText(FullName).Replace("\r\n", "\n") : string.Empty;
			Selection = new DevSelection(this);
			ProjectItem = new DevProjectItem(FullName, this);
		}

		public string FullName { get; private set; }
		public string Name { get { return System.IO.Path.GetFileName(FullName); } }
		public string Path { get { return System.IO.Path.GetDirectoryName(FullName) + System.IO.Path.DirectorySeparatorChar; } }
		public DevSelection Selection { get; private set; }
		public DevProjectItem ProjectItem { get; private set; }
		public bool Saved { get; private set; } = true;

		public string Text
		{
			get { return _text; }
		}

		public object Object(string modelKind)
		{
			return new DevTextDocument(this);
		}

		public void Activate()
		{
			_dte.ActiveDocument = this;
		}

		public void Save()
		{
			File.WriteAllText(FullName, _text);
			Saved = true;
		}

		internal void Track(DevPoint point)
		{
			_points.RemoveAll(reference => !reference.IsAlive);
			_points.Add(new WeakReference(point));
		}

		/// <summary>
		/// Inserts at offset; points after it move with the text, and so does mover.
		/// </summary>
		internal void Insert(int offset, string text, DevPoint mover)
		{
			text = text.Replace("\r\n", "\n");
			_text = _text.Insert(offset, text);
			Saved = false;
			foreach (DevPoint point in LivePoints())
			{
				if (point.Offset > offset || point == mover) point.Offset += text.Length;
			}
		}

		/// <summary>
		/// Deletes from start to end; points inside the range move to its start.
		/// </summary>
		internal void Delete(int start, int end)
		{
			_text = _text.Remove(start, end - start);
			Saved = false;
			foreach (DevPoint point in LivePoints())
			{
				if (point.Offset > end) point.Offset -= end - start;
				else if (point.Offset > start) point.Offset = start;
			}
		}

		private List<DevPoint> LivePoints()
		{
			return _points.Select(reference => reference.Target as DevPoint).Where(point => point != null).ToList();
		}

		public int LineStart(int offset)
		{
			return offset == 0 ? 0 : _text.LastIndexOf('\n', offset - 1) + 1;
		}

		public int LineEnd(int offset)
		{
			int end = _text.IndexOf('\n', offset);
			return end < 0 ? _text.Length : end;
		}

		/// <summary>The offset at the end of a 1-based line, or of the last line.</summary>
		public int EndOfLine(int line)
		{
			int offset = 0;
			for (int i = 1; i < line && _text.IndexOf('\n', offset) >= 0; i++)
			{
				offset = _text.IndexOf('\n', offset) + 1;
			}
			return line <= 0 ? _text.Length : LineEnd(offset);
		}
	}

	public class DevTextDocument : HostObject
	{
		private readonly DevDocument _document;

		public DevTextDocument(DevDocument document)
			: base(typeof(TextDocument))
		{
			_document = document;
		}

		public DevPoint StartPoint { get { return new DevPoint(_document, 0); } }
		public DevPoint EndPoint { get { return new DevPoint(_document, _document.Text.Length); } }
	}

	/// <summary>
	/// A position in a document that moves with edits; it plays TextPoint, VirtualPoint and
	/// EditPoint.
	/// </summary>
	public class DevPoint : HostObject
	{
		public DevPoint(DevDocument document, int offset)
			: base(typeof(EnvDTE80.EditPoint2), typeof(VirtualPoint))
		{
			Document = document;
			Offset = Math.Max(0, Math.Min(offset, document.Text.Length));
			document.Track(this);
		}

		public DevDocument Document { get; private set; }
		public int Offset { get; set; }


		public DevPoint CreateEditPoint()
		{
			return new DevPoint(Document, Offset);
		}

		public void Insert(string text)
		{
			Document.Insert(Offset, text, this);
		}

		public void StartOfLine()
		{
			Offset = Document.LineStart(Offset);
		}

		public void EndOfLine()
		{
			Offset = Document.LineEnd(Offset);
		}

		/// <summary>Moves count lines down, keeping the column where the line is long enough.</summary>
		public void LineDown(int count)
		{
			int column = Offset - Document.LineStart(Offset);
			for (int i = 0; i < count && Document.LineEnd(Offset) < Document.Text.Length; i++)
			{
				Offset = Document.LineEnd(Offset) + 1;
			}
			Offset = Math.Min(Document.LineStart(Offset) + column, Document.LineEnd(Offset));
		}

		/// <summary>The text to another point, or count characters on.</summary>
		public string GetText(object pointOrCount)
		{
			int start, end;
			Range(pointOrCount, out start, out end);
			return Document.Text.Substring(start, end - start);
		}

		public void ReplaceText(object pointOrCount, string text, int flags)
		{
			int start, end;
			Range(pointOrCount, out start, out end);
			Document.Delete(start, end);
			Document.Insert(start, text, null);
		}

		/// <summary>The stand-in does not format: the text stays as it is.</summary>
		public void SmartFormat(DevPoint point)
		{
		}

		/// <summary>
		/// Finds pattern from here on; on a match this point moves to its start and endPoint is its
		/// end.
		/// </summary>
		public bool FindPattern(string pattern, int options, ref DevPoint endPoint, ref object tags)
		{
			Match match = FindRegex(pattern, options).Match(Document.Text, Offset);
			if (!match.Success) return false;
			Offset = match.Index;
			endPoint = new DevPoint(Document, match.Index + match.Length);
			return true;
		}

		internal static Regex FindRegex(string pattern, int options)
		{
			string text = Regex.Escape(pattern.Replace("\r\n", "\n"));
			if ((options & (int)vsFindOptions.vsFindOptionsMatchWholeWord) != 0) text = @"(?<!\w)" + text + @"(?!\w)";
			return new Regex(text, (options & (int)vsFindOptions.vsFindOptionsMatchCase) != 0 ? RegexOptions.None : RegexOptions.IgnoreCase);
		}

		private void Range(object pointOrCount, out int start, out int end)
		{
			DevPoint point = pointOrCount as DevPoint;
			int other = point != null ? point.Offset : Math.Max(0, Math.Min(Offset + Convert.ToInt32(pointOrCount), Document.Text.Length));
			start = Math.Min(Offset, other);
			end = Math.Max(Offset, other);
		}
	}

	/// <summary>
	/// The caret and the selection of a document: an anchor and an active point.
	/// </summary>
	public class DevSelection : HostObject
	{
		private readonly DevPoint _anchor;
		private readonly DevPoint _active;

		public DevSelection(DevDocument document)
			: base(typeof(TextSelection))
		{
			_anchor = new DevPoint(document, 0);
			_active = new DevPoint(document, 0);
		}

		public DevPoint ActivePoint { get { return _active.CreateEditPoint(); } }
		public DevPoint TopPoint { get { return (_active.Offset <= _anchor.Offset ? _active : _anchor).CreateEditPoint(); } }
		public DevPoint BottomPoint { get { return (_active.Offset > _anchor.Offset ? _active : _anchor).CreateEditPoint(); } }

		public string Text
		{
			get { return TopPoint.GetText(BottomPoint); }
			set
			{
				DevPoint top = TopPoint;
				top.ReplaceText(BottomPoint, value, 0);
				_anchor.Offset = _active.Offset = top.Offset + value.Replace("\r\n", "\n").Length;
			}
		}

		public void MoveToPoint(DevPoint point, bool extend)
		{
			_active.Offset = point.Offset;
			if (!extend) _anchor.Offset = point.Offset;
		}

		public void CharLeft(bool extend, int count)
		{
			_active.Offset = Math.Max(0, _active.Offset - count);
			if (!extend) _anchor.Offset = _active.Offset;
		}
	}
}
