#pragma warning disable 168
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AspNetScopes.HtmlParsing;

namespace AspNetScopes.Framework.Internal
{
	/**
	 *	Scope node contains scope nested nodes (scopes) and html nodes (for prerendering).
	 *	During rendering each scope node is reprersented as few div items which can be replaced
	 *	using js code when needed (e.g. when query data changed or error occurs)
	 */
	class TreeNodeScope : TreeNodeBase
    {
        // null is allowed only for root node
        internal string ScopeID { get; private set; }
        internal ScopePath NodePath { get; private set; }
        internal ScopeTreeManager ScopesMgr { get; private set; }

        internal TreeNodeScope ParentNode { get; private set; }
        internal string OrigStartTag { get; private set; }
        internal KeyValuePair<string, string>[] OrigAttributes { get; private set; }
		internal List<TreeNodeBase> ChildNodes { get; private set;}
        // --- convenient method
        internal List<TreeNodeScope> ChildScopeNodes
        {
            get
            {
				// Builds a new list on each call, so adding to it does not change the tree.
				return this.ChildNodes.OfType<TreeNodeScope>().ToList();
            }
		}
		// --- this part is required for erroneous set of scope nodes - 'from' and 'stop' parts
		internal int FromNodeIdx { get; set; }
        internal int StopNodeIdx { get; set; }

        internal ScopeControl Control { get; set; }
        internal bool IsControlNode { get; set; }
        internal DataBindHandler DataBindCallback { get; set; }
        internal RenderScopeContextsPool RenderContextPool { get; private set; }
        internal ActionHandlersSetup ControlActions { get; private set; }

		internal TreeNodeScope(string scopeID, TreeNodeScope parentNode,
			string origStartTag, KeyValuePair<string, string>[] origAttributes)
        {
            this.ScopeID = scopeID;
            // The path extends the parent's path, so the parent's path must be built first and a
            // child must never be created without a parent.
            this.NodePath = parentNode.NodePath.Append(scopeID);
            this.ScopesMgr = parentNode.ScopesMgr;

            this.ParentNode = parentNode;
            this.OrigStartTag = origStartTag;
            this.OrigAttributes = origAttributes;
            // Inherits the parent's control until a control assigns itself, which is how the
            // renderer detects shared-control nodes.
            this.Control = parentNode.Control;

            this.InitializeExt();
        }

        // --- for root scope
        internal TreeNodeScope(ScopeTreeManager scopesMgr)
        {
            this.ScopeID = null;
            // Only the root has a null ScopeID and the empty general path.
            this.NodePath = ScopePath.EmptyGeneral;
            this.ScopesMgr = scopesMgr;
            this.ParentNode = null;
            this.OrigStartTag = null;
            this.OrigAttributes = null;
			this.Control = null;

			this.InitializeExt();
        }

        // -----------------
        private void InitializeExt()
        {
            this.ChildNodes = new List<TreeNodeBase>();

			// -- is set when 'scope-from' node is detected
			this.FromNodeIdx = -1;
            this.StopNodeIdx = -1;

            this.IsControlNode = false;
            this.DataBindCallback = null;
            // Each node keeps its own context pool, one context per concrete path through it.
            this.RenderContextPool = new RenderScopeContextsPool(this.ScopesMgr);
            this.ControlActions = new ActionHandlersSetup();
        }

        private byte[] GetStartTag()
        {
            return Encoding.ASCII.GetBytes(this.OrigStartTag);
        }

        private byte[] GetEndTag()
        {
            return Encoding.ASCII.GetBytes("</div>");
        }

        public override string ToString()
        {
            return string.Format("{{\"{0}\", {1}}}", this.ScopeID, this.NodePath.ToString());
        }
    }
}
