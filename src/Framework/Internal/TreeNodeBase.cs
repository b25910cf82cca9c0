/*
 * Common base for the scope and HTML nodes held in TreeNodeScope.ChildNodes.
 */
#pragma warning disable 168
using AspNetScopes.HtmlParsing;

namespace AspNetScopes.Framework.Internal
{
    // -----------------
    abstract class TreeNodeBase
    {
        protected TreeNodeBase()
        {
        }
    }
}
