/*
 * A tree node that accumulates literal HTML text in a StringBuilder and keeps a reference to the
 * scope node it belongs to.
 */
using System.Text;
using System.Web.UI;
using AspNetScopes.Framework;
using AspNetScopes.Framework.Internal;

namespace AspNetScopes.Framework.Internal
{
    internal class TreeNodeHtml : TreeNodeBase
    {
		#region --- Public Properties ---
		
		public TreeNodeScope ParentNode { get; private set; }
        public StringBuilder HtmlText { get; private set; }

        #endregion

        #region --- Constructor ---

        public TreeNodeHtml(TreeNodeScope parentNode)
        {
            ParentNode = parentNode;
            HtmlText = new StringBuilder();
        }

		#endregion

	}
}
