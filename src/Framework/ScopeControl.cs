using AspNetScopes.Framework.Internal;

namespace AspNetScopes.Framework
{
	/// <summary>
	/// A part of the page: its template, and in SetupModel its data binding, actions and child
	/// controls.
	/// </summary>
	public abstract class ScopeControl
	{
		internal TreeNodeScope ScopeNode { get; private set; }
		public ScopesClientFacade Scopes { get; private set; }
		/// <summary>
		/// Context of the scope the control is attached to, for the item being rendered or acted on.
		/// </summary>
		public RenderScopeContext Context { get; internal set; }

		public abstract void SetTemplate(ControlTemplate template);
		public abstract void SetupModel(ControlModel model);

		internal void AttachToNode(TreeNodeScope scopeNode)
		{
			this.ScopeNode = scopeNode;
			this.Scopes = new ScopesClientFacade(scopeNode.ScopesMgr, scopeNode);
			scopeNode.Control = this;
			scopeNode.IsControlNode = true;
		}
	}

	public class ControlTemplate
	{
		public string Markup { get; set; }
	}
}
