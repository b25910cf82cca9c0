/*
 * Turns a control's template markup into a tree of scope nodes and HTML nodes, then repeats this
 * for every child control depth-first. BuildControlStructure parses a template only when the
 * control's scope node has no children yet, then builds a ControlModel and recurses into its
 * ChildControls. BuildStructureFromTemplate walks the parser's nodes. DIVs carrying a single
 * 'scope' attribute open and close child TreeNodeScope nodes. 'scope-from' and 'scope-stop'
 * comments set the repeatable range. Everything else is appended as HTML text. The helpers share
 * m_currScope, m_parser and m_stackDivs, which describe the position of the parse in progress.
 */
#pragma warning disable 168
using System;
using System.Collections.Generic;
using System.Linq;
using AspNetScopes.HtmlParsing;
using System.Web;
using ParserError = AspNetScopes.HtmlParsing.ParserError;

namespace AspNetScopes.Framework.Internal
{
	// -----------------
	class ScopeTreeBuilder
	{
		internal ScopeTreeManager ScopesMgr { get; private set; }

		/// <summary>
		/// Holds one entry per open DIV: the scope ID for a scope DIV and null for a plain DIV, so
		/// an end tag can tell which kind it closes.
		/// </summary>
		private Stack<string> m_stackDivs;
		/// <summary>
		/// The node that new children are added to; it moves down on a scope DIV start tag and back
		/// to ParentNode on the matching end tag.
		/// </summary>
		private TreeNodeScope m_currScope;
		private HtmlParser m_parser;

		// -----------------
		public ScopeTreeBuilder(ScopeTreeManager scopesMgr)
		{
			this.ScopesMgr = scopesMgr;
			this.m_stackDivs = new Stack<string>();
			this.m_currScope = null;
		}

		// -----------------
		public void BuildControlStructure(ScopeControl control)
		{
			// A node that already has children is not parsed again; only the model setup and the
			// recursion below run for it.
			if (control.ScopeNode.ChildNodes.Count == 0)
			{
				ControlTemplate template = new ControlTemplate();
				control.SetTemplate(template);
				if (string.IsNullOrEmpty(template.Markup))
				{
					// The control supplies its markup through SetTemplate; null or empty markup
					// stops the build with a ClientFault naming the node path.
					throw new ClientFault("Required template is not set for control: {0}", control.ScopeNode.NodePath);
				}

				this.BuildStructureFromTemplate(control.ScopeNode, template.Markup);
			}

			// The model is set up after the structure exists, and each child control in it gets
			// its own template built before the next sibling.
			ControlModel ctrlModel = new ControlModel(control, this.ScopesMgr);
			control.SetupModel(ctrlModel);

			foreach (ScopeControl subControl in ctrlModel.ChildControls)
			{
				this.BuildControlStructure(subControl);
			}
		}

		// -----------------
		private void BuildStructureFromTemplate(TreeNodeScope scopeNode, string template)
		{
			try
			{
				this.m_currScope = scopeNode;
				this.m_parser = new HtmlParser(template);

				// Each parser node either changes the scope position (scope DIV tags and marker
				// comments, which 'continue') or falls through to be stored as HTML text.
				while (this.m_parser.ReadNextNode())
				{
					if (this.m_parser.NodeType == NodeTypes.Element ||
						this.m_parser.NodeType == NodeTypes.EndElement)
					{
						if (this.m_parser.Name.ToLower() == "div")
						{
							// ----------------
							if (this.m_parser.NodeType == NodeTypes.Element)
							{
								// Null here means the DIV has no single 'scope' attribute, so it
								// is handled as plain HTML.
								string scopeID = this.GetScopeID();
								if (scopeID != null)
								{
									// --- DIV start-tag with 'scope' attribute
									this.m_stackDivs.Push(scopeID);
									this.m_currScope = this.CreateChildScopeNode(scopeID);
									// A self-closing scope DIV such as <div scope="a"/> is opened
									// and closed at once: pop, finalize, step back to the parent.
									if (this.m_parser.IsEmptyElement)
									{
										this.m_stackDivs.Pop();
										this.FinalizeScopeNode(this.m_currScope);
										this.m_currScope = this.m_currScope.ParentNode;
									}
									// Skipping CreateChildHtmlNode keeps scope DIV tags out of the
									// HTML text; the renderer writes its own tag for them.
									continue;
								}
								else
								{
									// --- DIV start-tag without 'scope' attribute (plain HTML DIV)
									this.m_stackDivs.Push(null);
									// Plain DIV tags fall through and are kept as HTML text; only
									// the stack records them so their end tags pair correctly.
									if (this.m_parser.IsEmptyElement)
									{
										this.m_stackDivs.Pop();
									}
								}
							}
							// ----------------
							else if (this.m_parser.NodeType == NodeTypes.EndElement)
							{
								// Pop pairs this end tag with the latest open DIV; with an empty
								// stack Stack.Pop throws InvalidOperationException, which the last
								// catch wraps.
								string divData = this.m_stackDivs.Pop();
								if (divData != null)
								{
									// --- DIV end-tag with 'scope' attribute 
									this.FinalizeScopeNode(this.m_currScope);
									this.m_currScope = this.m_currScope.ParentNode;
									continue;
								}
							}
						}
					}
					else if (this.m_parser.NodeType == NodeTypes.Comment)
					{
						// ----------------
						if (this.m_parser.Value == "scope-from")
						{
							// Marker comments are consumed here and never copied into HTML text.
							this.MarkScopeFromNode();
							continue;
						}
						else if (this.m_parser.Value == "scope-stop")
						{
							this.MarkScopeStopNode();
							continue;
						}
						// ----------------
					}

					this.CreateChildHtmlNode();
				}

				// After the last node the walk must be back at the start node; otherwise a scope
				// DIV was left open.
				if (!object.Equals(this.m_currScope, scopeNode))
				{
					throw new ClientFault("Scopes are not well formed in template file");
				}
				if (this.m_stackDivs.Count > 0)
				{
					throw new ClientFault("Template DIVs are not well formed");
				}

				// The starting node itself is finalized last, after all nested scopes were
				// finalized at their end tags.
				this.FinalizeScopeNode(this.m_currScope);
			}
			catch (ParserError hexc)
			{
				// Parser errors and ClientFaults, including those thrown by the checks above, are
				// rewrapped as ClientFault; any other exception becomes a plain Exception.
				throw new ClientFault(hexc, "Scope tree builder failed due to parser error");
			}
			catch (ClientFault fexc)
			{
				throw new ClientFault(fexc, "Scope tree builder failed");
			}
			catch (Exception exc)
			{
				throw new Exception("Scope tree builder failed", exc);
			}
		}

		// -----------------
		private string GetScopeID()
		{
			// Attribute names are compared case-insensitively; zero or two 'scope' attributes both
			// give null.
			var items = this.m_parser.Attributes.Where(attr => attr.Key.ToLower() == "scope");
			if (items.Count() == 1)
				return items.Single().Value;

			return null;
		}

		// -----------------
		private TreeNodeScope CreateChildScopeNode(string scopeID)
		{
			// Attributes are copied with ToArray because the parser clears its list on the next
			// read; the start tag HTML is kept as read.
			TreeNodeScope childNode = new TreeNodeScope(
						scopeID,
						this.m_currScope,
						this.m_parser.NodeHtml,
						this.m_parser.Attributes.ToArray());
			this.m_currScope.ChildNodes.Add(childNode);
			return childNode;
		}

		// -----------------
		private TreeNodeHtml CreateChildHtmlNode()
		{
			// -----------------
			TreeNodeHtml childNode = this.m_currScope.ChildNodes.LastOrDefault() as TreeNodeHtml;
			// Consecutive HTML nodes merge into the last HTML child, but a new one starts when the
			// last child is a scope, when 'scope-from' marked the current count, or when
			// 'scope-stop' marked the last child. Example: children [html0], scope-from sets
			// FromNodeIdx 1, next text sees Count 1 == 1 and starts html1, so the repeatable range
			// begins cleanly.
			if (childNode == null ||
				this.m_currScope.ChildNodes.Count == this.m_currScope.FromNodeIdx ||
				this.m_currScope.ChildNodes.Count - 1 == this.m_currScope.StopNodeIdx)
			{
				// -----------------
				// -- do not add HTML after 'scope-from' and before 'scope-stop' - to exclude
				//    it from repeatable set of nodes
				childNode = new TreeNodeHtml(this.m_currScope);
				this.m_currScope.ChildNodes.Add(childNode);
			}

			// -----------------
			childNode.HtmlText.Append(this.m_parser.NodeHtml);
			return childNode;
		}

		// -----------------
		private void MarkScopeFromNode()
		{
			// -- NOTE: index of next childnode because it marks the node AFTER FROM
			this.m_currScope.FromNodeIdx = this.m_currScope.ChildNodes.Count;
		}

		// -----------------
		private void MarkScopeStopNode()
		{
			// -- NOTE: index of last childnode because it marks the node BEFORE STOP
			this.m_currScope.StopNodeIdx = this.m_currScope.ChildNodes.Count - 1;
		}

		// -----------------
		private void FinalizeScopeNode(TreeNodeScope scopeNode)
		{
			// A scope with no children keeps both indices at -1 and is not checked.
			if (scopeNode.ChildNodes.Count > 0)
			{
				// Without markers the whole child list repeats: 3 children give FromNodeIdx 0 and
				// StopNodeIdx 2.
				if (scopeNode.FromNodeIdx < 0 && scopeNode.StopNodeIdx < 0)
				{
					scopeNode.FromNodeIdx = 0;
					scopeNode.StopNodeIdx = Math.Max(scopeNode.ChildNodes.Count - 1, 0);
				}
				// A single marker leaves the other index at -1 or out of order and fails here; for
				// example from 2 and stop 1 throws.
				if (scopeNode.FromNodeIdx < 0 ||
						scopeNode.FromNodeIdx > scopeNode.StopNodeIdx ||
						scopeNode.StopNodeIdx > scopeNode.ChildNodes.Count - 1)
				{
					throw new ClientFault("Invalid scope from/stop configuration: {0}", scopeNode.NodePath);
				}
			}
		}
	}
}
