/*
 * Lets a control's SetupModel attach data-bind handlers, action handlers and child controls to
 * scopes of its own template. Scope ids are resolved as a general path relative to the control's
 * node, and an unknown path throws ClientFault. Action handlers are kept on the control's own node
 * and keyed by the target scope's path. Child controls are attached to their node and collected in
 * ChildControls.
 */
using System.Collections.Generic;
using AspNetScopes.Framework.Internal;

namespace AspNetScopes.Framework
{
	/// <summary>
	/// Given to ScopeControl.SetupModel; scopes are named by their ids from the control's own
	/// scope down (none: the control's scope itself).
	/// </summary>
	public class ControlModel
	{
		private ScopeControl _control;
		internal ScopeTreeManager ScopesMgr { get; private set; }
		internal List<ScopeControl> ChildControls { get; private set; }

		internal ControlModel(ScopeControl control, ScopeTreeManager scopesMgr)
		{
			this._control = control;
			this.ScopesMgr = scopesMgr;
			this.ChildControls = new List<ScopeControl>();
		}

		public void SetDataBind(DataBindHandler handler, params string[] scopeIDs)
		{
			// This is a plain assignment, so a second call for the same scope replaces the earlier
			// handler.
			this.FindScopeNode(scopeIDs).DataBindCallback = handler;
		}

		public void SetAction(string actionName, ActionHandler handler, params string[] scopeIDs)
		{
			TreeNodeScope scopeNode = this.FindScopeNode(scopeIDs);
			// The handler is keyed by the general path of the target node, so it serves every item
			// of a repeated scope.
			this._control.ScopeNode.ControlActions.AddActionHandler(scopeNode.NodePath, actionName, handler);
		}

		public void SetControl(ScopeControl childControl, params string[] scopeIDs)
		{
			childControl.AttachToNode(this.FindScopeNode(scopeIDs));
			this.ChildControls.Add(childControl);
		}

		private TreeNodeScope FindScopeNode(string[] scopeIDs)
		{
			TreeNodeScope scopeNode = this.ScopesMgr.FindNodeByPath(this._control.ScopeNode,
				ScopePath.EmptyGeneral.Append(scopeIDs));
			if (scopeNode == null)
			{
				throw new ClientFault("Scope not found: {0}", string.Join("/", scopeIDs));
			}
			return scopeNode;
		}
	}
}
