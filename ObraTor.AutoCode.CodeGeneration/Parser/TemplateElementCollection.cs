/*
 * Keeps template elements in an ArrayList behind a typed IList. Each object-typed interface member
 * casts to TemplateElement and forwards to its typed counterpart, which forwards to the list.
 * Enumeration uses a nested enumerator that reads elements by index through this collection's
 * indexer.
 */
using System;
using System.Collections;

namespace ObraTor.AutoCode.CodeGeneration.Parser
{
	public class TemplateElementCollection : IList
	{
		private ArrayList _list;

		#region Constructors

		public TemplateElementCollection()
		{
			_list = new ArrayList();
		}

		#endregion

		#region Methods

		int IList.Add(object value)
		{
			// The cast throws InvalidCastException for any object that is not a TemplateElement;
			// null passes the cast and is stored.
			return Add((TemplateElement)value);
		}

		public int Add(TemplateElement value)
		{
			return _list.Add(value);
		}

		void IList.Insert(int index, object value)
		{
			Insert(index, (TemplateElement)value);
		}

		public void Insert(int index, TemplateElement value)
		{
			_list.Insert(index, value);
		}

		object IList.this[int index]
		{
			get {return this[index];}
			set {this[index] = (TemplateElement)value;}
		}

		public TemplateElement this[int index]
		{
			get {return (TemplateElement)_list[index];}
			set {_list[index] = value;}
		}

		bool IList.Contains(object value)
		{
			return Contains((TemplateElement)value);
		}

		public bool Contains(TemplateElement value)
		{
			return _list.Contains(value);
		}

		int  IList.IndexOf(object value)
		{
			return IndexOf((TemplateElement)value);
		}

		public int IndexOf(TemplateElement value)
		{
			return _list.IndexOf(value);
		}

		void IList.Remove(object value)
		{
			Remove((TemplateElement)value);
		}

		public void Remove(TemplateElement value)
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
			get {return false;}
		}

		public bool IsFixedSize
		{
			get {return false;}
		}

		public int Count
		{
			get {return _list.Count;}
		}

		public void CopyTo(Array array, int index)
		{
			_list.CopyTo(array, index);
		}

		public bool IsSynchronized
		{
			get {return _list.IsSynchronized;}
		}

		public object SyncRoot
		{
			get {return _list.SyncRoot;}
		}

		public IEnumerator GetEnumerator()
		{
			return new TemplateElementCollection.Enumerator(this);
		}

		#endregion
		/// <summary>
		/// Takes no snapshot and keeps no version check, so changes to the collection during
		/// enumeration show up in the next Current.
		/// </summary>
		private class Enumerator : IEnumerator
		{
			private TemplateElementCollection _list;
			private int _index;

			public Enumerator(TemplateElementCollection list)
			{
				_list = list;
				_index = -1;
			}

			object IEnumerator.Current
			{
				get {return Current;}
			}

			public TemplateElement Current
			{
				get {return _list[_index];}
			}

			public void Reset()
			{
				_index = -1;
			}

			public bool MoveNext()
			{
				// From -1 the index stops advancing at Count, so calls after the end keep
				// returning false; with an empty collection the first call moves to 0 and returns
				// false.
				if (_index < _list.Count)
					_index++;
				return (_index != _list.Count);
			}
		}

	}
}
