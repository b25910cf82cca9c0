/*
 * Gives data-bind and action handlers access to the paths they run under. A caller sets the window
 * with PrepareForDataBind or PrepareForAction before a handler and clears it with
 * ResetClientFacade afterwards. CurrentPath and ActionPath throw outside such a window.
 * NotifyAction forwards an action to the control that contains this control.
 */
#pragma warning disable 168
using System;

using AspNetScopes.Framework.Internal;

namespace AspNetScopes.Framework
{
	/**
	 *  Used inside action and data-bind event handlers
	 */
    public class ScopesClientFacade
    {
		private TreeNodeScope _controlNode;
		private ScopePath _currentPath;
		private ScopePath _actionPath;

		internal ScopeTreeManager ScopesMgr { get; private set; }

		/// <summary>
		/// Each read builds a new navigator from the stored path, so moving one navigator leaves
		/// the facade and other navigators unchanged.
		/// </summary>
		public ScopePathNavigator CurrentPath
		{
			get
			{
				if(this._currentPath == null)
				{
					throw new ClientFault("Current path is not available in the current context");
				}
				return new ScopePathNavigator(this.ScopesMgr, this._currentPath);
			}
		}
		public ScopePathNavigator ActionPath
		{
			get
			{
				if(this._actionPath == null)
				{
					throw new ClientFault("Action path is not available in the current context");
				}
				return new ScopePathNavigator(this.ScopesMgr, this._actionPath);
			}
		}

		internal ScopesClientFacade(ScopeTreeManager scopesMgr, TreeNodeScope controlNode)
		{
			this.ScopesMgr = scopesMgr;
			this._controlNode = controlNode;
			this._currentPath = null;
			this._actionPath = null;
		}

		public void NotifyAction(string actionName, object actionData)
		{
			if(this._actionPath == null)
			{
				throw new ClientFault("Can notify only during action");
			}
			// Works only for a node whose control differs from its parent node's control; the
			// action is then invoked on that parent control's scope node with this node's path as
			// source.
			if (this._controlNode.ParentNode == null ||
				object.Equals(this._controlNode.Control, this._controlNode.ParentNode.Control))
			{
				throw new ClientFault("Cannot notify action because parent control is absent");
			}

			TreeNodeScope ctrlParentNode = this._controlNode.ParentNode.Control.ScopeNode;
			this.ScopesMgr.InvokeActionHandler(this._controlNode.NodePath, ctrlParentNode, actionName, actionData);
        }

        /// <summary>
        /// A data-bind window has a current path but no action path, so NotifyAction and ActionPath
        /// throw during it.
        /// </summary>
        internal void PrepareForDataBind(ScopePath currentPath)
        {
			if (currentPath == null)
			{
				throw new ArgumentNullException();
			}
			this._currentPath = currentPath;
			this._actionPath = null;
		}

        /// <summary>
        /// The action window sets both paths: the control where the handler runs and the scope that
        /// started the action.
        /// </summary>
        internal void PrepareForAction(ScopePath actionControlPath, ScopePath actionSourcePath)
        {
			if (actionControlPath == null || actionSourcePath == null)
			{
				throw new ArgumentNullException();
			}
			this._currentPath = actionControlPath;
			this._actionPath = actionSourcePath;
		}

        internal void ResetClientFacade()
        {
			this._currentPath = null;
			this._actionPath = null;
        }
    }
}
