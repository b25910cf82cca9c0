#pragma warning disable 168
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Web.Caching;

namespace AspNetScopes.Framework.Internal
{
	/**
	 *	Item Data Bind operation is performed during scope rendering - and there might be
	 *	custopm values stored in any upper-level scope which are needed during this operation.
	 *	However when values are changed using event handlers - the this contexts are needed
	 *	there and they are accessed using index paths - which are term of rendering tree (e.g. r1 or r1:3/s2).
	 *	So, the tree should hold the enough data for rendering and state changes - even 
	 *	without replacing whole tree (e.g. if full tree is too big)
	 */
	class RenderScopeContextsPool
    {
        internal ScopeTreeManager ScopesMgr { get; private set; }

		private List<RenderScopeContext> _contexts;

		internal RenderScopeContextsPool(ScopeTreeManager scopesMgr)
        {
            this.ScopesMgr = scopesMgr;
			this._contexts = new List<RenderScopeContext>();
        }

        // -----------------
        internal void InitContexts(IEnumerable<RenderScopeContext> contexts)
        {
			// May be loaded only once, into an empty pool.
			if(this._contexts.Count > 0)
			{
				throw new InvalidOperationException();
			}
			this._contexts.AddRange(contexts);
        }

        // -----------------
        internal RenderScopeContext GetContextByPath(ScopePath path)
        {
			// A context needs a path with concrete item indexes; general paths are rejected.
			if (path.IsGeneral)
			{
				throw new Exception("Cannot use general path to select context");
			}

			// Contexts are created on first lookup, so any concrete path yields a context, never
			// null.
			RenderScopeContext context = this._contexts.Find(ctx => ctx.ScopePath == path);
			if (context == null)
			{
				context = new RenderScopeContext(this.ScopesMgr, path);
				this._contexts.Add(context);
			}

			return context;
		}

		// -----------------
		// -- clears all pages which are not equal to or in scopeSubPath
		internal void ClearContextsBySubpath(ScopePath scopeSubPath)
		{
			// Removes every context whose path lies under scopeSubPath, as decided by SubpathOf.
			this._contexts.RemoveAll(ctx => scopeSubPath.SubpathOf(ctx.ScopePath));
		}
		 
		// -----------------
		internal RenderScopeContext[] GetAllContexts()
        {
			return this._contexts.ToArray();
		}

		// -----------------
		public override string ToString()
		{
			string tostr = "{";
			foreach (var ctx in _contexts)
			{
				if (tostr.Length > 1) tostr += ", ";
				tostr += ctx.ScopePath.ToString();
			}
			tostr += "}";
			return tostr;
		}
	}
}
