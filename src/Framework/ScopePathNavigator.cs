#pragma warning disable 168
using System.Linq;
using AspNetScopes.Framework.Internal;

namespace AspNetScopes.Framework
{
	/**
	 *	This class represents helper tool for ASPX-page code to navigate through scope-path
	 *	and stacks of scope data. For example if you have dynamically built tree of scopes
	 *	each of them might be bound to some information record, and when 'action' is
	 *	called you have two scope-paths: 'current' path where action is actually executed (e.g.
	 *	ListBox scope), and 'source' control that initiated action (e.g. Edit link). This ScopePathNavigator
	 *	allows you to access action source path and make forward/rewind moves through the tree
	 *	and grab the data scopes accordingly.
	 */
    public class ScopePathNavigator
    {
		internal ScopeTreeManager ScopesMgr { get; private set; }
        public RenderScopeContext Context { get; private set; }

		private ScopePath _currPath;
		private int? _savedAxis;

		/// <summary>
		/// Throws ClientFault when the path does not lead to a node in the tree.
		/// </summary>
		internal ScopePathNavigator(ScopeTreeManager scopesMgr, ScopePath path)
		{
			this.ScopesMgr = scopesMgr;
			this.Context = null;
			this._currPath = path;
			this._savedAxis = null;

			this.UpdateContext();
		}

		// -------------------
		public ScopePathNavigator Fwd(params object[] segments)
		{
			if (segments == null || segments.Length == 0)
			{
				throw new ClientFault("Path cannot be empty");
			}

			int prevLen = this._currPath.Length;
			// Appends segments and moves to the context at the longer path; throws if no node
			// exists there.
			this._currPath = this._currPath.Append(segments);

			// -- in case if nodes were removed earlier (Rew) - restore axis value
			if (this._savedAxis != null)
				this._currPath[prevLen].Axis = this._savedAxis.Value;
			this._savedAxis = null;

			this.UpdateContext();
			return this;
		}

		// -------------------
		// -- Note: after rewind 'set' option is not available - so use manual access 
		//          to context (when needed)
		public ScopePathNavigator Rew(int countSteps)
		{
			// Steps must be between 1 and the path length; rewinding the whole length leaves an
			// empty path.
			if (countSteps <= 0 || countSteps > this._currPath.Length)
			{
				throw new ClientFault("Invalid number of steps");
			}

			// -- remember axis value (in case if after rewind we need forward action)
			this._savedAxis = this._currPath[this._currPath.Length - countSteps].Axis;

			this._currPath = this._currPath.Subpath(this._currPath.Length - countSteps);
			this.UpdateContext();
			return this;
		}

		// -------------------
		private void UpdateContext()
		{
			TreeNodeScope scopeNode = this.ScopesMgr.FindNodeByPath(this.ScopesMgr.RootNode, this._currPath);
			if (scopeNode == null)
			{
				throw new ClientFault("Node not found");
			}

			this.Context = scopeNode.RenderContextPool.GetContextByPath(this._currPath);
		}

		// -------------------
		public override string ToString()
		{
			return this._currPath.ToString();
		}

	}
}
