using System.Collections.Generic;

namespace AspNetScopes.Framework.Internal
{
	/// <summary>
	/// Action handlers a control registered, each under a general scope path and an action name.
	/// </summary>
	internal class ActionHandlersSetup
	{
		private class Entry
		{
			public ScopePath Path;
			public string ActionName;
			public ActionHandler Handler;
		}

		private List<Entry> _entries = new List<Entry>();

		internal void AddActionHandler(ScopePath path, string actionName, ActionHandler handler)
		{
			this._entries.Add(new Entry { Path = path, ActionName = actionName, Handler = handler });
		}

		internal ActionHandler FindActionHandler(ScopePath path, string actionName)
		{
			Entry entry = this._entries.Find(e => e.Path == path && e.ActionName == actionName);
			return entry != null ? entry.Handler : null;
		}
	}
}
