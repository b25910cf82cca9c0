using System;
using System.Collections.Generic;
using System.Linq;

namespace AspNetScopes.Framework.Internal
{
	/// <summary>
	/// Path of scopes from the root: general paths (tree nodes) hold scope names only, exact paths
	/// (render contexts) hold the item index of each scope too.
	/// </summary>
	[Serializable]
	internal class ScopePath
	{
		[Serializable]
		internal class Element
		{
			public string Name { get; private set; }
			public int Axis { get; set; }

			public Element(string name, int axis)
			{
				this.Name = name;
				this.Axis = axis;
			}

			public override string ToString()
			{
				return this.Axis + "-" + this.Name;
			}
		}

		internal static readonly ScopePath EmptyGeneral = new ScopePath(true, new Element[0]);
		internal static readonly ScopePath EmptyExact = new ScopePath(false, new Element[0]);

		private Element[] _elements;

		internal bool IsGeneral { get; private set; }
		internal int Length { get { return this._elements.Length; } }
		internal Element this[int index] { get { return this._elements[index]; } }

		private ScopePath(bool isGeneral, Element[] elements)
		{
			this.IsGeneral = isGeneral;
			this._elements = elements;
		}

		// -----------------
		// -- a name adds an element; on exact paths an int before it gives the item index
		internal ScopePath Append(params object[] segments)
		{
			List<Element> elements = new List<Element>(this._elements);
			int axis = 0;
			foreach (object segment in segments)
			{
				if (segment is int)
				{
					axis = (int)segment;
					continue;
				}
				elements.Add(new Element((string)segment, this.IsGeneral ? 0 : axis));
				axis = 0;
			}
			return new ScopePath(this.IsGeneral, elements.ToArray());
		}

		internal ScopePath Subpath(int length)
		{
			return new ScopePath(this.IsGeneral, this._elements.Take(length).ToArray());
		}

		// -----------------
		// -- item indexes are compared only when both paths are exact
		internal bool SubpathOf(ScopePath path)
		{
			if (this.Length > path.Length)
			{
				return false;
			}
			for (int i = 0; i < this.Length; i++)
			{
				if (this[i].Name != path[i].Name ||
					(!this.IsGeneral && !path.IsGeneral && this[i].Axis != path[i].Axis))
				{
					return false;
				}
			}
			return true;
		}

		public override bool Equals(object obj)
		{
			ScopePath path = obj as ScopePath;
			return path != null && path.IsGeneral == this.IsGeneral &&
				path.Length == this.Length && this.SubpathOf(path);
		}

		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}

		public static bool operator ==(ScopePath a, ScopePath b)
		{
			return object.Equals(a, b);
		}

		public static bool operator !=(ScopePath a, ScopePath b)
		{
			return !object.Equals(a, b);
		}

		public override string ToString()
		{
			return "/" + string.Join("/", this._elements.Select(el => el.ToString()));
		}
	}
}
