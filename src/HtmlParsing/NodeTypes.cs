/*
 * Kinds of nodes the HTML parser distinguishes, with None as zero.
 */
namespace AspNetScopes.HtmlParsing
{
    internal enum NodeTypes
    {
        None = 0,
        Element,
        EndElement,
        ScriptBlock,
        Text,
        CDATA,
        Comment,
        Doctype
    }
}
