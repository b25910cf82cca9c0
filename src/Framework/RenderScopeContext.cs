/*
 * Serializable per-scope render state: parameters, a client ID derived from the scope path, and
 * visibility. NeedRefresh and NeedStoring are excluded from serialization, so a deserialized
 * context starts with both false until LoadRenderContexts sets NeedStoring or Refresh sets
 * NeedRefresh.
 */
using System;
using AspNetScopes.Framework.Internal;

namespace AspNetScopes.Framework
{
    [Serializable]
    public class RenderScopeContext
    {
        #region --- Internal properties ---

        internal ScopePath ScopePath { get; private set; }
        [NonSerialized]
        internal bool NeedRefresh;
        [NonSerialized]
        internal bool NeedStoring;

        #endregion

        #region --- Public Properties ---

        public ScopeParams Params { get; private set; }
        public string ScopeClientID { get; private set; }
        public bool IsVisible { get; set; }

        #endregion

        #region --- Constructor
        
        internal RenderScopeContext(ScopeTreeManager scopesMgr, ScopePath path)
        {
            Params = new ScopeParams();
            ScopePath = path;
            // Null for an empty path, since BuildClientScopePath returns null there.
            ScopeClientID = scopesMgr.BuildClientScopePath(path);
            IsVisible = true;
            NeedRefresh = false;
            NeedStoring = false;
        }

        #endregion

        #region --- Public methods ---

        public void Refresh()
        {
            NeedRefresh = true;
        }

        public override string ToString()
        {
            return string.Format("{0} => {1}", ScopePath, Params);
        }

        #endregion
    }
}
