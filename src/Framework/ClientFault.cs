using System;

namespace AspNetScopes.Framework
{
	/// <summary>
	/// Fault caused by the page's use of the library: a bad template, scope path or action.
	/// </summary>
	public class ClientFault : Exception
	{
		public ClientFault(string format, params object[] args)
			: base(string.Format(format, args))
		{
		}

		public ClientFault(Exception inner, string format, params object[] args)
			: base(string.Format(format, args), inner)
		{
		}
	}
}
