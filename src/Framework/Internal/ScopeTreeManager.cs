/*
 * Manages the scope tree rooted at RootNode and the page-wide context shared with it. Saved render
 * contexts come in through LoadRenderContexts, which hands each one to the pool of its matching
 * node. They go out through GetRenderContexts, which gathers the ones flagged for storing. Nodes
 * are found by walking scope IDs from a start node, and action handlers run against a context
 * picked from GlobalCtx.ActionPath. The class also converts scope paths to and from the
 * '$'-separated client form, and walks branches to clear contexts or to list those needing
 * refresh.
 */
using System;
using System.Text;
using System.Web;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace AspNetScopes.Framework.Internal
{
    internal class ScopeTreeManager
    {
		#region --- Internal properties ---

        internal TreeNodeScope RootNode { get; private set; }
		internal ScopePageContext GlobalCtx { get; private set; }
        #endregion

        #region --- Constructor ---

        internal ScopeTreeManager()
        {
            RootNode = new TreeNodeScope(this);
            GlobalCtx = new ScopePageContext();
        }
        #endregion

        #region --- Render Contexts ---

        internal void LoadRenderContexts(IEnumerable<RenderScopeContext> contexts)
        {
            SetScopeContextsAux(RootNode, contexts);
            foreach (var ctx in contexts)
            {
                // GetRenderContexts keeps only contexts with NeedStoring set, so flagging every
                // loaded one keeps them in the next collection.
                ctx.NeedStoring = true;
            }
        }

		private void SetScopeContextsAux(TreeNodeScope scopeNode, IEnumerable<RenderScopeContext> allContexts)
        {
            // A node receives the contexts whose path has exactly its depth and passes SubpathOf
            // against its own path. The recursion then repeats this for each child.
            IEnumerable<RenderScopeContext> ctxs = allContexts.Where(ctx => (
                ctx.ScopePath.Length == scopeNode.NodePath.Length && ctx.ScopePath.SubpathOf(scopeNode.NodePath)
            ));
			scopeNode.RenderContextPool.InitContexts(ctxs);
            foreach (var childNode in scopeNode.ChildScopeNodes)
            {
                SetScopeContextsAux(childNode, allContexts);
            }
        }

		internal RenderScopeContext[] GetRenderContexts()
		{
			List<RenderScopeContext> list = new List<RenderScopeContext>();
			CollectContextsAux(RootNode, list);
			return list.ToArray();
		}

		private void CollectContextsAux(TreeNodeScope scopeNode, List<RenderScopeContext> contexts)
		{
			foreach (var ctx in scopeNode.RenderContextPool.GetAllContexts())
			{
				if (ctx.NeedStoring)
				{
					contexts.Add(ctx);
				}
			}
			foreach (var childNode in scopeNode.ChildScopeNodes)
			{
				CollectContextsAux(childNode, contexts);
			}
		}
    
		#endregion

		#region --- Tree Operations ---

        internal TreeNodeScope FindNodeByPath(TreeNodeScope startNode, ScopePath path)
        {
            TreeNodeScope currNode = startNode;
			// Each path element selects one level, matched by Name against ScopeID among children
			// of type TreeNodeScope. An empty path returns startNode, and the first unmatched
			// level returns null.
			for (int i = 0; i < path.Length; i++)
            {
                bool found = false;

                foreach (var childNode in currNode.ChildNodes.OfType<TreeNodeScope>())
				{
                    if (childNode.ScopeID == path[i].Name)
					{
						currNode = childNode;
						found = true;
                        break;
					}
				}
                if (!found)
				{
					return null;
				}
			}
			return currNode;
		}

		internal void InvokeActionHandler(ScopePath handlerPath, TreeNodeScope actionControlNode, 
            string actionName, object actionData)
		{
            ActionHandler handler = actionControlNode.ControlActions.FindActionHandler(handlerPath, actionName);
            if (handler != null)
            {
                // Relies on GlobalCtx.ActionPath being set first. The context is looked up with
                // the Subpath of the action path at the control node's depth. When the handler
                // path is deeper than the control node, the action path passed on is the Subpath
                // at the handler's depth instead.
                ScopePath scopePath = GlobalCtx.ActionPath.Subpath(actionControlNode.NodePath.Length);
                ScopePath actionPath = GlobalCtx.ActionPath;
                if (handlerPath.Length > actionControlNode.NodePath.Length)
                {
                    actionPath = actionPath.Subpath(handlerPath.Length);
                }
                
                actionControlNode.Control.Context = actionControlNode.RenderContextPool.GetContextByPath(scopePath);
                actionControlNode.Control.Scopes.PrepareForAction(scopePath, actionPath);

                handler.Invoke(new ActionArgs(actionName, actionData));
                actionControlNode.Control.Scopes.ResetClientFacade();
            }

		}

		#endregion

		#region --- Client Scope Paths ---

        internal ScopePath ParseClientScopePath(string strScopePath)
        {
            List<object> pathElements = new List<object>();
            // Expects one number-dash-name part per element, joined by '$', so "0-a$1-b" yields 0,
            // "a", 1, "b". An empty string throws, as does a part without exactly one dash or a
            // non-numeric number.
            foreach (string part in strScopePath.Split('$'))
            {
                string[] pair = part.Split('-');
                if (pair.Length != 2)
                {
                    throw new Exception("Bad client id");
                }
                pathElements.Add(int.Parse(pair[0]));
                pathElements.Add(pair[1]);
            }
            return ScopePath.EmptyExact.Append(pathElements.ToArray());
        }

        internal string BuildClientScopePath(ScopePath scopePath)
        {
            // An empty path yields null rather than an empty string.
            if (scopePath.Length > 0)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < scopePath.Length; i++)
                {
                    if (i > 0)
                    {
                        sb.Append("$");
                    }
                    sb.Append(scopePath[i].ToString());
                }
                return sb.ToString();
            }
            return null;
        }

		#endregion

		#region --- Branch Operations ---

        internal void ClearContextBranch(RenderScopeContext branchRootCtx)
        {
            TreeNodeScope branchNode = FindNodeByPath(RootNode, branchRootCtx.ScopePath);
            ClearBranchContextsAux(branchRootCtx.ScopePath, branchNode);
        }

        private void ClearBranchContextsAux(ScopePath rootPath, TreeNodeScope scopeNode)
        {
            // Only nodes deeper than the branch root are cleared, so the root's own context
            // survives.
            if (rootPath.Length < scopeNode.NodePath.Length)
            {
                scopeNode.RenderContextPool.ClearContextsBySubpath(rootPath);
            }
            foreach (var childNode in scopeNode.ChildScopeNodes)
            {
                ClearBranchContextsAux(rootPath, childNode);
            }
        }

        internal RenderScopeContext[] GetScopeRefreshList()
        {
            return GetBranchRefreshListAux(RootNode);
        }

        /// <summary>
        /// Children are gathered first. This node's contexts flagged NeedRefresh are then listed
        /// ahead of them, and any child entry for which a flagged context here passes SubpathOf is
        /// dropped, so a scope refreshed through its ancestor is not listed twice.
        /// </summary>
        private RenderScopeContext[] GetBranchRefreshListAux(TreeNodeScope scopeNode)
        {
            List<RenderScopeContext> childList = new List<RenderScopeContext>();
            foreach (var childNode in scopeNode.ChildScopeNodes)
            {
                childList.AddRange(GetBranchRefreshListAux(childNode));
            }

            List<RenderScopeContext> list = new List<RenderScopeContext>();
            list.AddRange(scopeNode.RenderContextPool.GetAllContexts().Where(ctx => ctx.NeedRefresh));
            foreach (var renderCtx in list)
            {
                childList.RemoveAll(ctx => renderCtx.ScopePath.SubpathOf(ctx.ScopePath));
            }
            list.AddRange(childList);
            return list.ToArray();
        }

		#endregion
	}
}
