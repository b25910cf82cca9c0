/*
 * Renders controls through TestControl.Render, which builds and renders a tree without a page, and
 * compares the HTML exactly. The facts show scope divs getting ids of their client path in place
 * of scope. Data binding repeats the markup between scope-from and scope-stop once per item, and a
 * child control fills the scope it is attached to. Other facts cover the property helpers,
 * ClientFault for malformed templates and unknown scopes, hidden contexts, and path navigation.
 * The rest check client id parsing with subpath rules and the HTML parser's node kinds.
 */
using System;
using AspNetScopes.Framework;
using AspNetScopes.Framework.Internal;
using AspNetScopes.HtmlParsing;
using Xunit;

namespace AspNetScopes.Tests
{
	public class TreeTests
	{
		class Book
		{
			public string Title { get; set; }
			public int Year { get; set; }
			public string this[int i] { get { return Title; } }
		}

		[Fact]
		public void PageRenderWritesScopeDivsWithClientIds()
		{
			string html = TestControl.Render(new TestControl(
				"<p>x</p><div scope=\"a\" class=\"c\"><div>y</div><div scope=\"b\"/></div>"));
			// The scope attribute becomes id where it stood and other attributes stay. The
			// self-closed b div gets an end tag, and its id nests under a as 0-a$0-b.
			Assert.Equal("<p>x</p><div id=\"0-a\" class=\"c\"><div>y</div><div id=\"0-a$0-b\"></div></div>", html);
		}

		[Fact]
		public void DataBindRepeatsItemsWithOneContextEach()
		{
			Book[] books = { new Book { Title = "A", Year = 1 }, new Book { Title = "B", Year = 2 } };
			string html = TestControl.Render(new TestControl(
				"<div scope=\"list\"><h1>{Head}</h1><!--scope-from--><i>{Title} {Head}</i><div scope=\"item\">{Year}</div><!--scope-stop--></div>",
				(ctl, model) =>
				{
					model.SetDataBind(args =>
					{
						// Params on the list context reach items only through the explicit Replace
						// below; the {Head} outside the repeated part stays unreplaced.
						ctl.Scopes.CurrentPath.Context.Params["Head"] = "Books";
						foreach (Book book in books)
						{
							args.NewItemBinding();
							args.CurrBinder.Replace(book);
							args.CurrBinder.Replace(ctl.Scopes.CurrentPath.Context.Params);
						}
					}, "list");
				}));
			// The nested item scope has no binding of its own, so {Year} stays though the book has
			// a Year; items are numbered 0 and 1.
			Assert.Equal("<div id=\"0-list\"><h1>{Head}</h1><i>A Books</i><div id=\"0-list$0-item\">{Year}</div>" +
				"<i>B Books</i><div id=\"0-list$1-item\">{Year}</div></div>", html);
		}

		[Fact]
		public void ChildControlRendersItsTemplateInsideItsScope()
		{
			string html = TestControl.Render(new TestControl(
				"<div scope=\"main\"><div scope=\"side\"></div></div>",
				(ctl, model) => model.SetControl(new TestControl("<b>{N}</b>",
					(child, childModel) => childModel.SetDataBind(args =>
					{
						args.NewItemBinding();
						// This overload fills one named placeholder; 7 is written as its text.
						args.CurrBinder.Replace("{N}", 7);
					})), "main", "side")));
			// The child's markup goes inside side, whose id follows the path main/side given to
			// SetControl.
			Assert.Equal("<div id=\"0-main\"><div id=\"0-main$0-side\"><b>7</b></div></div>", html);
		}

		[Fact]
		public void PropertyHelpersReadNamedPublicProperty()
		{
			Book book = new Book { Title = "T", Year = 1999 };
			Assert.Equal("T", Utils.GetPropertyValue(book, "Title"));
			Assert.Equal("1999", Utils.GetPropertyString(book, "Year"));
			Assert.Equal(1999, Utils.GetPropertyInt(book, "Year"));
			// Assert.Throws needs exactly Exception, not a subtype, for a missing property.
			Assert.Throws<Exception>(() => Utils.GetPropertyValue(book, "Author"));
		}

		[Theory]
		[InlineData("<div scope=\"a\">x", "Scopes are not well formed")]
		[InlineData("<div>x", "Template DIVs are not well formed")]
		[InlineData("<p a=b>", "Expected attribute value")]
		[InlineData("<!--scope-from--><p>x</p>", "Invalid scope from/stop configuration")]
		[InlineData("", "Required template is not set")]
		public void MalformedTemplateFailsWithClientFault(string markup, string why)
		{
			// The reason may sit on the inner exception, so both messages are searched.
			ClientFault fault = Assert.Throws<ClientFault>(() => TestControl.Render(new TestControl(markup)));
			string message = fault.Message + (fault.InnerException != null ? fault.InnerException.Message : "");
			Assert.Contains(why, message);
		}

		[Fact]
		public void UnknownScopeInModelFailsWithClientFault()
		{
			// b is not a scope inside a, so SetDataBind throws while the model is built.
			Assert.Throws<ClientFault>(() => TestControl.Render(new TestControl("<div scope=\"a\"></div>",
				(ctl, model) => model.SetDataBind(args => { }, "a", "b"))));
		}

		[Fact]
		public void HiddenContextRendersNothing()
		{
			string html = TestControl.Render(new TestControl("<p>x</p><div scope=\"a\">y</div>",
				(ctl, model) => model.SetDataBind(args => ctl.Scopes.CurrentPath.Context.IsVisible = false, "a")));
			Assert.Equal("<p>x</p>", html);
		}

		[Fact]
		public void NavigatorMovesBetweenContexts()
		{
			RenderScopeContext[] seen = new RenderScopeContext[4];
			TestControl.Render(new TestControl("<div scope=\"list\"><div scope=\"item\"><div scope=\"leaf\"></div></div></div>",
				(ctl, model) =>
				{
					model.SetDataBind(args => { args.NewItemBinding(); args.NewItemBinding(); }, "list");
					// This bind runs once per list item, so seen ends up holding the contexts of
					// the last item, index 1.
					model.SetDataBind(args =>
					{
						ScopePathNavigator nav = ctl.Scopes.CurrentPath;
						seen[0] = nav.Context;
						seen[1] = nav.Rew(1).Context;
						seen[2] = nav.Fwd("item").Context;
						seen[3] = nav.Fwd("leaf").Context;
						// The item path has two scopes, so stepping back three, forward to an
						// unknown scope, or forward with no name all fail.
						Assert.Throws<ClientFault>(() => ctl.Scopes.CurrentPath.Rew(3));
						Assert.Throws<ClientFault>(() => ctl.Scopes.CurrentPath.Fwd("none"));
						Assert.Throws<ClientFault>(() => ctl.Scopes.CurrentPath.Fwd());
					}, "list", "item");
				}));
			Assert.Equal("0-list$1-item", seen[0].ScopeClientID);
			Assert.Equal("0-list", seen[1].ScopeClientID);
			Assert.Same(seen[0], seen[2]);
			Assert.Equal("0-list$1-item$0-leaf", seen[3].ScopeClientID);
		}

		[Fact]
		public void ClientIdRoundTripsAndSubpathsCompareIndexes()
		{
			ScopeTreeManager mgr = new ScopeTreeManager();
			// Index 0 on a and 2 on b; the client id joins index-name pairs with $.
			ScopePath path = ScopePath.EmptyExact.Append(0, "a", 2, "b");
			Assert.Equal("0-a$2-b", mgr.BuildClientScopePath(path));
			Assert.True(mgr.ParseClientScopePath("0-a$2-b") == path);

			Assert.True(path.Subpath(1).SubpathOf(path));
			Assert.False(ScopePath.EmptyExact.Append(1, "a").SubpathOf(path));
			// A general path is compared by names only, so its indexes are ignored; two exact
			// paths must agree on each index.
			Assert.True(ScopePath.EmptyGeneral.Append("a").SubpathOf(path));
			// A longer path is never a subpath of a shorter one.
			Assert.False(path.SubpathOf(path.Subpath(1)));
		}

		[Fact]
		public void ParserReadsNodeKinds()
		{
			HtmlParser parser = new HtmlParser(
				"<!DOCTYPE html><p id='x' hidden>t</p><br/><script src='s'/><!--c--><![CDATA[d]]><script>a<b</script>");
			var kinds = new System.Collections.Generic.List<string>();
			while (parser.ReadNextNode())
			{
				// Value is shown when set, else Name, with / marking an empty element.
				kinds.Add(parser.NodeType + ":" + (parser.Value ?? parser.Name) + (parser.IsEmptyElement ? "/" : ""));
				if (parser.Name == "p" && parser.NodeType == NodeTypes.Element)
				{
					Assert.Equal("x", parser.Attributes[0].Value);
					Assert.Null(parser.Attributes[1].Value);
				}
			}
			Assert.Equal(new[] { "Doctype:html", "Element:p", "Text:t", "EndElement:p", "Element:br/",
				"Element:script/", "Comment:c", "CDATA:d", "ScriptBlock:a<b" }, kinds);
			// An unterminated tag raises ParserError on read.
			Assert.Throws<ParserError>(() => new HtmlParser("<p").ReadNextNode());
		}
	}
}
