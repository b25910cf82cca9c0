/*
 * Drives ScopesManager.ProcessRequest directly, without a live page, through BookPage. BookPage
 * rebuilds the control tree on every call and carries the serialized contexts in State, as the
 * session would. Get renders a full page. Post sends the three form fields of a client action and
 * decodes the JSON of refreshed scopes, while handlers record what they saw in Log. The facts
 * check action routing, child-to-parent notification, partial output, state across requests,
 * parent refresh absorbing a child, and ClientFault on bad input.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Script.Serialization;
using AspNetScopes.Framework;
using AspNetScopes.Framework.Controls;
using Xunit;

namespace AspNetScopes.Tests
{
	public class ManagerTests
	{
		// A page as its author writes it: a list whose items pick what a child control shows,
		// and a child control whose Close notifies the page to hide it. State is kept between
		// requests as the session keeps it.
		class BookPage
		{
			public string State;
			public List<string> Log = new List<string>();

			/// <summary>
			/// A new manager per call mirrors a new page per request; State is passed by ref so
			/// ProcessRequest replaces it.
			/// </summary>
			string Request(NameValueCollection form, bool isPostBack)
			{
				ScopesManager scopesMgr = new ScopesManager();
				scopesMgr.ProvideRootControl += delegate (object sender, ProvideRootControlEventArgs args)
				{
					args.RootScopeControl = CreateRoot();
				};
				return scopesMgr.ProcessRequest(form, isPostBack, ref State);
			}

			public string Get(bool isPostBack = false)
			{
				return Request(new NameValueCollection(), isPostBack);
			}

			public Dictionary<string, string> Post(string scope, string action, string argument)
			{
				string json = Request(new NameValueCollection {
					{ ScopesManager.ScopeField, scope }, { ScopesManager.ActionField, action }, { ScopesManager.ArgumentField, argument } }, false);
				return new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(json);
			}

			TestControl CreateRoot()
			{
				return new TestControl(
					"<div scope=\"list\"><!--scope-from--><div scope=\"item\"><a onclick=\"AspNetScopes.Action('Pick', {Id})\">{Mark}</a></div><!--scope-stop--></div>" +
					"<div scope=\"detail\"></div><p onclick=\"AspNetScopes.Action('Top', 0)\"></p>",
					(root, model) =>
					{
						// Two empty bindings give the item scopes 0-list$0-item and 0-list$1-item.
						model.SetDataBind(args => { args.NewItemBinding(); args.NewItemBinding(); }, "list");
						model.SetDataBind(args =>
						{
							RenderScopeContext ctx = root.Scopes.CurrentPath.Context;
							args.NewItemBinding();
							// {Id} becomes the length of the item's client id, e.g. 13 for
							// 0-list$1-item, which the first fact expects as action data.
							args.CurrBinder.Replace("{Id}", ctx.ScopeClientID.Length);
							// {Mark} renders - until the Mark action sets the param on that item's
							// context.
							args.CurrBinder.Replace("{Mark}", ctx.Params.ContainsKey("Mark") ? ctx.Params["Mark"] : "-");
						}, "list", "item");
						model.SetAction("Pick", args =>
						{
							Log.Add(string.Format("{0} {1} {2} {3}", args.ActionName, args.ActionData,
								root.Scopes.CurrentPath, root.Scopes.ActionPath.Context.ScopeClientID));
							RenderScopeContext detail = root.Scopes.CurrentPath.Fwd(0, "detail").Context;
							// Only detail is refreshed, so a Pick response holds just 0-detail.
							detail.Params["Id"] = args.ActionData;
							detail.IsVisible = true;
							detail.Refresh();
						}, "list", "item");
						model.SetAction("Mark", args =>
						{
							root.Scopes.ActionPath.Context.Params["Mark"] = "x";
							root.Scopes.ActionPath.Context.Refresh();
						}, "list", "item");
						model.SetAction("Reset", args =>
						{
							// The list and its item are both refreshed; the fact below expects
							// only 0-list to be sent.
							root.Scopes.ActionPath.Rew(1).Context.Refresh();
							root.Scopes.ActionPath.Context.Refresh();
						}, "list", "item");
						model.SetAction("Closed", args =>
						{
							Log.Add("Closed " + args.ActionData);
							root.Scopes.ActionPath.Context.IsVisible = false;
							root.Scopes.ActionPath.Context.Refresh();
						}, "detail");
						// Top is registered on the root scope; the last fact expects posting it to
						// fail with ClientFault.
						model.SetAction("Top", args => root.Scopes.NotifyAction("Up", null));
						model.SetControl(new TestControl("<b>{Id}</b><i onclick=\"AspNetScopes.Action('Close', 1)\"></i>",
							(detail, detailModel) =>
							{
								detailModel.SetDataBind(args =>
								{
									args.NewItemBinding();
									// Without an Id param, {Id} is left as written, which the
									// non-postback Get checks.
									if (detail.Context.Params.ContainsKey("Id")) args.CurrBinder.Replace(detail.Context.Params);
								});
								// The Close argument is forwarded, so the parent's Closed handler
								// logs it.
								detailModel.SetAction("Close", args => detail.Scopes.NotifyAction("Closed", args.ActionData));
							}), "detail");
					});
			}
		}

		[Fact]
		public void ActionRunsHandlerOfItsScopeWithArgument()
		{
			BookPage page = new BookPage();
			// Rendering prefixes each template action with the client id of its scope, and 13 is
			// the id length of item 1.
			Assert.Contains("AspNetScopes.Action('0-list$1-item', 'Pick', 13)", page.Get());
			page.Post("0-list$1-item", "Pick", "13");
			// ActionPath resolves to the posted item, while CurrentPath prints as / in the
			// handler.
			Assert.Equal(new[] { "Pick 13 / 0-list$1-item" }, page.Log);
		}

		[Fact]
		public void ChildNotifiesParentHandlerOfItsScope()
		{
			BookPage page = new BookPage();
			// The child's template renders inside detail, so its action carries 0-detail.
			Assert.Contains("AspNetScopes.Action('0-detail', 'Close', 1)", page.Get());
			Dictionary<string, string> refreshed = page.Post("0-detail", "Close", "1");
			Assert.Equal(new[] { "Closed 1" }, page.Log);
			// Closed hides detail, which comes back as an empty string.
			Assert.Equal(new Dictionary<string, string> { { "0-detail", "" } }, refreshed);
		}

		[Fact]
		public void ActionSendsOnlyRefreshedScopes()
		{
			BookPage page = new BookPage();
			page.Get();
			// The argument reaches the child's binding unchanged, é included, and the list is not
			// resent.
			Dictionary<string, string> refreshed = page.Post("0-list$1-item", "Pick", "13 é");
			Assert.Equal(new Dictionary<string, string> {
				{ "0-detail", "<b>13 é</b><i onclick=\"AspNetScopes.Action('0-detail', 'Close', 1)\"></i>" } }, refreshed);
		}

		[Fact]
		public void ContextStateIsKeptAcrossRequests()
		{
			BookPage page = new BookPage();
			page.Get();
			page.Post("0-list$0-item", "Pick", "7");
			// Get(true) is a postback, so the stored contexts bring back the picked 7.
			Assert.Contains("<div id=\"0-detail\"><b>7</b>", page.Get(true));
			page.Post("0-detail", "Close", "1");
			// Once hidden, the detail div is left out of the page.
			Assert.DoesNotContain("0-detail\"", page.Get(true));
			// A non-postback ignores stored state, so the placeholder is back.
			Assert.Contains("<div id=\"0-detail\"><b>{Id}</b>", page.Get(false));
		}

		[Fact]
		public void RefreshedParentDropsChildContextsAndIsSentOnce()
		{
			BookPage page = new BookPage();
			page.Get();
			// Mark refreshes only its item, which is returned alone ending with x.
			Assert.EndsWith(">x</a>", page.Post("0-list$1-item", "Mark", "")["0-list$1-item"]);
			Dictionary<string, string> refreshed = page.Post("0-list$1-item", "Reset", "");
			// Rebuilding the list clears the item's context, so its Mark param is gone.
			Assert.Equal(new[] { "0-list" }, refreshed.Keys);
			Assert.DoesNotContain(">x<", refreshed["0-list"]);
		}

		[Fact]
		public void BadActionsFailWithClientFault()
		{
			BookPage page = new BookPage();
			page.Get();
			// Covers an unknown scope, a client id without indexes, a root notify with nothing
			// above, and a manager with no root provider.
			Assert.Throws<ClientFault>(() => page.Post("0-nothing", "Pick", ""));
			Assert.ThrowsAny<Exception>(() => page.Post("list", "Pick", ""));
			Assert.Throws<ClientFault>(() => page.Post("", "Top", ""));
			Assert.Throws<ClientFault>(() => new ScopesManager().ProcessRequest(new NameValueCollection(), false, ref page.State));
		}
	}
}
