#pragma warning disable 168
using System;
using AspNetScopes.Framework.Controls;

namespace AspNetScopes.Framework.Controls
{
	/**
	 *	Documentation to fwks
	 * =================
	ScopesMgr.ProvideRootControl += delegate(object aScopesMgr, ProvideRootControlEventArgs args)
	{
		args.RootScopeControl = new RenderControlTest();
	};
	 * =========
	 */
	/// <summary>
	/// <see cref="ProvideRootControlEventArgs">Documentation</see>
	/// </summary>
	public class ProvideRootControlEventArgs : EventArgs
    {
        /// <summary>
        /// Root control the handler must supply; it is null until a handler sets it.
        /// </summary>
        public ScopeControl RootScopeControl { get; set; }

		public ProvideRootControlEventArgs()
		{
			this.RootScopeControl = null;
		}
	}
}
