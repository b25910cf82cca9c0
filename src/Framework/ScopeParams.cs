using System;
using System.Collections.Generic;

namespace AspNetScopes.Framework
{
	/// <summary>
	/// Named values a page keeps on a render context; they are stored with it between requests.
	/// </summary>
	[Serializable]
	public class ScopeParams
	{
		internal Dictionary<string, object> _params = new Dictionary<string, object>();

		public object this[string name]
		{
			get { return _params[name]; }
			set { _params[name] = value; }
		}

		public bool ContainsKey(string name)
		{
			return _params.ContainsKey(name);
		}
	}
}
