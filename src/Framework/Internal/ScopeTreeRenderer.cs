/*
 * Writes a scope tree as UTF-8 HTML to a stream. RenderScopeStructure recurses through scope
 * nodes. For each node it takes the render context for the given path, runs the node's data-bind
 * callback to collect item binders, and writes the HTML before FromNodeIdx once. It writes the
 * FromNodeIdx..StopNodeIdx range once per item binder and the HTML after StopNodeIdx once. Child
 * scopes inside the range get paths extended with the item index and scope ID, so each repetition
 * has its own context. RenderHtmlNode applies binder replacements and rewrites AspNetScopes.Action
 * calls to carry the scope's client ID.
 */
#pragma warning disable 168
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using AspNetScopes.HtmlParsing;
using System.Text.RegularExpressions;
using System.IO;

namespace AspNetScopes.Framework.Internal
{
    // -----------------
	class ScopeTreeRenderer
	{
		// -----------------
		public ScopeTreeRenderer()
		{
		}

		// -----------------
		// Note: If scope-path is defined withing the tree - it is used
		// as rendering context for all lower-level controls
		public void RenderScopeStructure(ScopePath scopePath, TreeNodeScope scopeNode, Stream stream,
            bool includeStartEndTags, bool isVisible)
        {
			// GetContextByPath adds a context to the node's pool on first use, so every path
			// rendered here ends up with one, flagged through NeedStoring.
			RenderScopeContext renderScopeCtx = scopeNode.RenderContextPool.GetContextByPath(scopePath);
			renderScopeCtx.NeedStoring = true;
			// A context already hidden writes nothing and skips its children.
			if (!renderScopeCtx.IsVisible)
			{
				return;
			}

			// Only the root and nodes whose control differs from the parent's set the control's
			// Context; inner scopes of the same control leave it as set above them.
			if (scopeNode.ParentNode == null ||
				!object.Equals(scopeNode.Control, scopeNode.ParentNode.Control))
			{
				scopeNode.Control.Context = renderScopeCtx;
			}

			// --- do pre-binding for repeatable items			
			DataBindArgs dataBindArgs = new DataBindArgs(scopePath);

            // The facade holds the current path only while the callback runs and is reset right
            // after.
            if (scopeNode.DataBindCallback != null)
            {
				scopeNode.Control.Scopes.PrepareForDataBind(renderScopeCtx.ScopePath);
				scopeNode.DataBindCallback(dataBindArgs);
				scopeNode.Control.Scopes.ResetClientFacade();
			}

			// --- in case if no any item-binders are added - 
			//     it means there is only one item to render - so create default item binder
			if (dataBindArgs._itemBinders.Count == 0)
			{
				// -- for not repeatable items - create empty item binder
				dataBindArgs.NewItemBinding();
			}


			// If the callback hid the context, children are still walked, so their contexts and
			// callbacks are created and run, but no output is written.
			if (!renderScopeCtx.IsVisible)
			{
				isVisible = false;
			}

			// The root has a null ScopeID and never gets a DIV; includeStartEndTags false lets a
			// caller write only the inner content.
			if (isVisible && scopeNode.ScopeID != null)
			{
				if (includeStartEndTags)
				{
					// ==================================
					// WRITE div START (scope start tag)
					this.WriteScopeStartTag(scopeNode, renderScopeCtx, stream);
				}
			}

			// A node with no children writes nothing between its tags, and FromNodeIdx/StopNodeIdx
			// stay -1.
			if (scopeNode.ChildNodes.Count > 0)
			{
				if (isVisible)
				{
					// --- outside of scope
					for (int i = 0; i < scopeNode.FromNodeIdx; i++)
					{
						TreeNodeHtml nextHtmlNode;
						nextHtmlNode = (scopeNode.ChildNodes[i] as TreeNodeHtml);
						if (nextHtmlNode != null)
						{
							this.RenderHtmlNode(nextHtmlNode, null, null, stream);
						}
					}
				}
				// --- in scope
                for (int iItemBind = 0; iItemBind < dataBindArgs._itemBinders.Count; iItemBind++)
                {
                    // Example: FromNodeIdx 1, StopNodeIdx 2 and three binders write nodes 1 and 2
                    // three times, once per binder.
                    for (int iNode = scopeNode.FromNodeIdx; iNode <= scopeNode.StopNodeIdx; iNode++)
                    {

						TreeNodeScope childScopeNode = scopeNode.ChildNodes[iNode] as TreeNodeScope;
                        if (childScopeNode != null)
                        {
                            // ==================================
                            // --- RENDER CHILD SCOPE
                            ScopePath childScopePath = scopePath.Append(iItemBind, childScopeNode.ScopeID);

                            // The current isVisible is passed on, so a hidden parent suppresses
                            // output in the whole subtree.
                            this.RenderScopeStructure(childScopePath, childScopeNode, stream, true, isVisible);
                            continue;
                        }

                        TreeNodeHtml htmlNode = scopeNode.ChildNodes[iNode] as TreeNodeHtml;
                        if (htmlNode != null)
                        {
                            // ==================================
                            if (isVisible)
                            {
                                {
                                    // --- RENDER HTML
                                    ItemBinder itemBinder = dataBindArgs._itemBinders[iItemBind];
                                    // HTML in the range uses the binder of the current repetition
                                    // plus this scope's context for the action rewrite.
                                    this.RenderHtmlNode(htmlNode, itemBinder, renderScopeCtx, stream);

                                }

							} // if (isVisible)

							continue;
                        }

                        // --- unknown node type
                        throw new Exception("Unknown type of tree node");

                    }
                }
                // HTML after the range is written once with no binder and no context, so neither
                // replacements nor the action rewrite apply.
                if (isVisible)
                {
                    // --- outside of scope
                    for (int i = scopeNode.StopNodeIdx + 1; i < scopeNode.ChildNodes.Count; i++)
                    {
                        TreeNodeHtml nextHtmlNode;
                        nextHtmlNode = (scopeNode.ChildNodes[i] as TreeNodeHtml);
                        if (nextHtmlNode != null)
                        {
                            this.RenderHtmlNode(nextHtmlNode, null, null, stream);
                        }
                    }
                }
            }

			if (isVisible && scopeNode.ScopeID != null)
			{
				if (includeStartEndTags)
				{
					// ==================================
					// WRITE close div (scope end tag)
					this.WriteScopeEndTag(scopeNode, stream);
				}
			}
		}

		// -----------------
		private void RenderHtmlNode(TreeNodeHtml htmlNode, 
            ItemBinder itemBinder, RenderScopeContext scopeCtx, Stream stream)
		{
            // Each binder key is replaced by its value across the whole node text, in the order
            // the binder enumerates them.
            string html = htmlNode.HtmlText.ToString();

			// -----------------
			// --- apply individual binding
			if (itemBinder != null)
			{
				foreach (var item in itemBinder._mapReplaces)
				{
					html = html.Replace(item.Key, item.Value);
				}
			}

			// -----------------
			// --- Modify scope action calls to use actual unique client-side scope ID			

			if (scopeCtx != null)
			{
				// Group 1 is the prefix up to the first argument's opening quote, group 2 the
				// quote itself; matching is case-insensitive and spans lines.
				Regex regex = new Regex(
					@"(AspNetScopes\.Action\s*\(\s*)(""|')\w+\2\s*,\s*[^,]+\)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
				MatchCollection matches = regex.Matches(html);
				// Matches are rewritten last to first so the indices of earlier matches stay valid
				// as the text length changes.
				for (int i = (matches.Count - 1); i >= 0 && matches[i].Success; i--)
				{
					string quote = matches[i].Groups[2].Value;
					int scopeIDPos = matches[i].Groups[1].Index;
					int scopeIDLen = matches[i].Groups[1].Length;
					// The prefix gains the client ID as a new first argument:
					// AspNetScopes.Action('save', x) becomes AspNetScopes.Action('<client id>',
					// 'save', x), using the same quote as the action name.
					string scopeIDSub = string.Format("AspNetScopes.Action({0}{1}{0}, ", quote, scopeCtx.ScopeClientID);
					html = html.Remove(scopeIDPos, scopeIDLen);
					html = html.Insert(scopeIDPos, scopeIDSub);
				}
			}

			// -----------------
			byte[] bHtml = Encoding.UTF8.GetBytes(html);
			stream.Write(bHtml, 0, bHtml.Length);
		}

		// -----------------
		private void WriteScopeStartTag(TreeNodeScope scopeNode, RenderScopeContext scopeCtx, 
			Stream stream)
		{
			// The tag is rebuilt rather than reusing the original: id becomes the client ID, and
			// every other original attribute except 'scope' is written double-quoted, with a null
			// value giving key="".
			StringBuilder startTag = new StringBuilder();
			startTag.Append("<div");
			startTag.Append(" id=\"").Append(scopeCtx.ScopeClientID).Append("\"");

			foreach (var attr in scopeNode.OrigAttributes)
			{
				if (!attr.Key.Equals("scope", StringComparison.OrdinalIgnoreCase))
				{
					startTag.Append(" ").Append(attr.Key).Append("=").Append("\"").Append(attr.Value).Append("\"");
				}
			}
			startTag.Append(">");

			byte[] bDivStart = Encoding.UTF8.GetBytes(startTag.ToString());
			stream.Write(bDivStart, 0, bDivStart.Length);
		}

		// -----------------
		private void WriteScopeEndTag(TreeNodeScope scopeNode, Stream stream)
		{
			// Pairs with WriteScopeStartTag and is written only under the same visibility and
			// includeStartEndTags conditions.
			byte[] bDivEnd = Encoding.ASCII.GetBytes("</div>");
			stream.Write(bDivEnd, 0, bDivEnd.Length);
		}
	}
}
