/*
 * Holds per-request page state: the postback flags, the requested action's scope path, name and
 * argument, and render output for the whole page and per scope, keyed by ScopePath. A new instance
 * starts as a non-postback request with an empty partial-render map.
 */
using System.Collections.Generic;

namespace AspNetScopes.Framework.Internal
{
    internal class ScopePageContext
    {
		#region --- Public Properties ---

        public bool IsPostBack { get; set; }
        public bool IsAsyncPostBack { get; set; }
        public ScopePath ActionPath { get; set; }
        public string ActionName { get; set; }
        public string ActionArgument { get; set; }
        public string PageRenderResult { get; set; }
        public Dictionary<ScopePath, string> PartialRenderResult { get; private set; }
        

		#endregion

		#region --- Constructor ---

		public ScopePageContext()
		{
			IsPostBack = false;
			IsAsyncPostBack = false;
			ActionPath = null;
			ActionName = null;
			ActionArgument = null;
			PageRenderResult = null;
			PartialRenderResult = new Dictionary<ScopePath, string>();
		}

		#endregion
	}
}
