/*
 * Typed IList over an ArrayList of TemplateDirective. The object-typed IList members cast their
 * argument, so passing any other type throws InvalidCastException. The enumerator walks the
 * collection by index through the typed indexer.
 */
using System;
using System.Collections;

namespace ObraTor.AutoCode.CodeGeneration.Parser
{
	public class TemplateDirectiveCollection : IList
	{
		private ArrayList _list;

		public TemplateDirectiveCollection()
		{
			_list = new ArrayList();
		}

		int IList.Add(object value)
		{
			return Add((TemplateDirective)value);
		}
		public int Add(TemplateDirective value)
		{
			return _list.Add(value);
		}
		void IList.Insert(int index, object value)
		{
			Insert(index, (TemplateDirective)value);
		}
		public void Insert(int index, TemplateDirective value)
		{
			_list.Insert(index, value);
		}
		object IList.this[int index]
		{
			get { return this[index]; }
			set { this[index] = (TemplateDirective)value; }
		}
		public TemplateDirective this[int index]
		{
			get { return (TemplateDirective)_list[index]; }
			set { _list[index] = value; }
		}
		bool IList.Contains(object value)
		{
			return Contains((TemplateDirective)value);
		}
		public bool Contains(TemplateDirective value)
		{
			return _list.Contains(value);
		}
		int IList.IndexOf(object value)
		{
			return IndexOf((TemplateDirective)value);
		}
		public int IndexOf(TemplateDirective value)
		{
			return _list.IndexOf(value);
		}
		void IList.Remove(object value)
		{
			Remove((TemplateDirective)value);
		}
		public void Remove(TemplateDirective value)
		{
			_list.Remove(value);
		}
		public void RemoveAt(int index)
		{
			_list.RemoveAt(index);
		}
		public void Clear()
		{
			_list.Clear();
		}
		public bool IsReadOnly
		{
			get { return false; }
		}
		public bool IsFixedSize
		{
			get { return false; }
		}
		public int Count
		{
			get { return _list.Count; }
		}
		public void CopyTo(Array array, int index)
		{
			_list.CopyTo(array, index);
		}
		public bool IsSynchronized
		{
			get { return _list.IsSynchronized; }
		}
		public object SyncRoot
		{
			get { return _list.SyncRoot; }
		}
		public IEnumerator GetEnumerator()
		{
			return new Enumerator(this);
		}

		private class Enumerator : IEnumerator
		{
			private TemplateDirectiveCollection _list;
			private int _index;

			public Enumerator(TemplateDirectiveCollection list)
			{
				_list = list;
				_index = -1;
			}

			object IEnumerator.Current
			{
				get { return Current; }
			}
			public TemplateDirective Current
			{
				get { return _list[_index]; }
			}
			public void Reset()
			{
				_index = -1;
			}
			/// <summary>
			/// The index stops at Count, so calls after the end keep returning false. For Count 2,
			/// the index moves -1→0 (true), 1 (true), 2 (false), then stays 2 (false). Current read
			/// before the first MoveNext or after the end indexes -1 or Count, and the ArrayList
			/// throws. Changes to the collection during enumeration are not detected.
			/// </summary>
			public bool MoveNext()
			{
				if (_index < _list.Count)
				{ 
					_index++;
				}
				return !(_index == _list.Count);
			}
		}

	}
}
