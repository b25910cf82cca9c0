using System;
using System.IO;
using System.Text;
using AspNetScopes.Framework;
using AspNetScopes.Framework.Internal;

namespace AspNetScopes.Tests
{
	// A control as a page author writes one: a template and a model setup.
	class TestControl : ScopeControl
	{
		public string Markup;
		public Action<TestControl, ControlModel> Setup;

		public TestControl(string markup, Action<TestControl, ControlModel> setup = null)
		{
			Markup = markup;
			Setup = setup;
		}

		public override void SetTemplate(ControlTemplate template)
		{
			template.Markup = Markup;
		}

		public override void SetupModel(ControlModel model)
		{
			if (Setup != null) Setup(this, model);
		}

		// Builds and renders the tree as the manager control does for a page.
		public static string Render(ScopeControl root)
		{
			ScopeTreeManager mgr = new ScopeTreeManager();
			root.AttachToNode(mgr.RootNode);
			new ScopeTreeBuilder(mgr).BuildControlStructure(root);
			MemoryStream stream = new MemoryStream();
			new ScopeTreeRenderer().RenderScopeStructure(ScopePath.EmptyExact, mgr.RootNode, stream, true, true);
			return Encoding.ASCII.GetString(stream.ToArray());
		}
	}
}
