/*
 * Runs the scope framework for one page request and writes its result. In PreRender it builds the
 * scope tree from the root control supplied through ProvideRootControl. It restores the previous
 * render contexts from session on postbacks, invokes any posted action and renders. A normal
 * request keeps the page HTML for Render, which writes the embedded client script first. A request
 * carrying an action name instead has its whole response replaced by JSON of the refreshed scopes,
 * and the response is ended. The contexts are saved back to session after each request.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;
using System.Web.UI;
using AspNetScopes.Framework.Internal;

namespace AspNetScopes.Framework.Controls
{
	/// <summary>
	/// Page control that hosts the root ScopeControl (see ProvideRootControlEventArgs): renders the
	/// scope tree where it stands and answers the actions posted by the client script.
	/// </summary>
	public class ScopesManager : Control
	{
		internal const string ScopeField = "AspNetScopes_Scope";
		internal const string ActionField = "AspNetScopes_Action";
		internal const string ArgumentField = "AspNetScopes_Argument";

		public event EventHandler<ProvideRootControlEventArgs> ProvideRootControl;

		internal ScopeTreeManager ScopesMgr { get; private set; }
		private string _output;

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// -- contexts are kept in the session for the next request of the same page
			string stateKey = "AspNetScopes:" + this.Page.AppRelativeVirtualPath;
			string state = this.Page.Session[stateKey] as string;
			// ProcessRequest must run here first: it creates ScopesMgr, which the async check
			// below reads, and sets _output for Render.
			this._output = this.ProcessRequest(this.Page.Request.Form, this.Page.IsPostBack, ref state);
			this.Page.Session[stateKey] = state;

			if (this.ScopesMgr.GlobalCtx.IsAsyncPostBack)
			{
				this.Page.Response.Clear();
				this.Page.Response.ContentType = "application/json";
				this.Page.Response.Write(this._output);
				// Response.End aborts the rest of the page, so Render never appends the script and
				// page markup to the JSON.
				this.Page.Response.End();
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// The client script is read from the assembly's embedded resource on every render and
			// inlined ahead of the scope markup.
			using (Stream script = typeof(ScopesManager).Assembly.GetManifestResourceStream("AspNetScopes.js"))
			{
				writer.Write("<script type=\"text/javascript\">");
				writer.Write(new StreamReader(script).ReadToEnd());
				writer.Write("</script>");
			}
			writer.Write(this._output);
		}

		/// <summary>
		/// Builds the tree, runs the posted action and renders: the page part, or for an async post
		/// the JSON of each refreshed scope's client id to its HTML. The state holds the contexts
		/// stored by the previous request and gets those of this one.
		/// </summary>
		internal string ProcessRequest(NameValueCollection form, bool isPostBack, ref string state)
		{
			// Controls and handlers are rebuilt on each request; only the render contexts carry
			// over, through state.
			this.ScopesMgr = new ScopeTreeManager();
			ProvideRootControlEventArgs args = new ProvideRootControlEventArgs();
			if (this.ProvideRootControl != null)
			{
				this.ProvideRootControl(this, args);
			}
			// With no handler or no root, this fails before anything is rendered or state is
			// changed.
			if (args.RootScopeControl == null)
			{
				throw new ClientFault("Root scope control is not provided");
			}
			// The root must sit on the root node before the builder walks the control structure
			// from it.
			args.RootScopeControl.AttachToNode(this.ScopesMgr.RootNode);
			new ScopeTreeBuilder(this.ScopesMgr).BuildControlStructure(args.RootScopeControl);

			ScopePageContext globalCtx = this.ScopesMgr.GlobalCtx;
			globalCtx.ActionName = form[ActionField];
			// Any posted action field, even an empty one, makes the request async and therefore a
			// postback.
			globalCtx.IsAsyncPostBack = globalCtx.ActionName != null;
			globalCtx.IsPostBack = isPostBack || globalCtx.IsAsyncPostBack;
			if (globalCtx.IsAsyncPostBack)
			{
				string clientPath = form[ScopeField];
				// An empty or missing scope field targets the root scope.
				globalCtx.ActionPath = string.IsNullOrEmpty(clientPath) ?
					ScopePath.EmptyExact : this.ScopesMgr.ParseClientScopePath(clientPath);
				globalCtx.ActionArgument = form[ArgumentField];
			}

			// Stored contexts are used only on postbacks, so a plain GET starts from fresh
			// contexts and overwrites what was stored.
			if (globalCtx.IsPostBack && state != null)
			{
				this.ScopesMgr.LoadRenderContexts((RenderScopeContext[])new LosFormatter().Deserialize(state));
			}

			if (globalCtx.ActionName != null)
			{
				// The action path is exact, e.g. 0-list$1-item is the second item of list. The
				// handler is looked up through the control that owns that node.
				TreeNodeScope actionNode = this.ScopesMgr.FindNodeByPath(this.ScopesMgr.RootNode, globalCtx.ActionPath);
				if (actionNode == null)
				{
					throw new ClientFault("Action scope not found: {0}", form[ScopeField]);
				}
				this.ScopesMgr.InvokeActionHandler(actionNode.NodePath, actionNode.Control.ScopeNode,
					globalCtx.ActionName, globalCtx.ActionArgument);
			}

			string output;
			if (globalCtx.IsAsyncPostBack)
			{
				Dictionary<string, string> refreshed = new Dictionary<string, string>();
				// Each context is cleared below itself before rendering, so its descendants are
				// rebuilt. The tests expect a parent and its child refreshed together to come back
				// as the parent alone.
				foreach (RenderScopeContext ctx in this.ScopesMgr.GetScopeRefreshList())
				{
					this.ScopesMgr.ClearContextBranch(ctx);
					TreeNodeScope node = this.ScopesMgr.FindNodeByPath(this.ScopesMgr.RootNode, ctx.ScopePath);
					// Only the scope's inner HTML is rendered, without its own div. A hidden scope
					// yields an empty string.
					globalCtx.PartialRenderResult[ctx.ScopePath] = this.RenderScopes(ctx.ScopePath, node, false);
					refreshed[ctx.ScopeClientID] = globalCtx.PartialRenderResult[ctx.ScopePath];
				}
				output = new JavaScriptSerializer().Serialize(refreshed);
			}
			else
			{
				globalCtx.PageRenderResult = this.RenderScopes(ScopePath.EmptyExact, this.ScopesMgr.RootNode, true);
				output = globalCtx.PageRenderResult;
			}

			StringWriter stateWriter = new StringWriter();
			// State is written on every request, async or not, so the next postback sees the
			// changes this action made.
			new LosFormatter().Serialize(stateWriter, this.ScopesMgr.GetRenderContexts());
			state = stateWriter.ToString();
			return output;
		}

		private string RenderScopes(ScopePath scopePath, TreeNodeScope scopeNode, bool includeStartEndTags)
		{
			MemoryStream stream = new MemoryStream();
			new ScopeTreeRenderer().RenderScopeStructure(scopePath, scopeNode, stream, includeStartEndTags, true);
			// Decoded as UTF-8 so non-ASCII output, such as an é passed in an argument, survives.
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}
}
