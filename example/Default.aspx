<%@ Page Language="C#" %>
<%@ Import Namespace="AspNetScopes.Framework.Controls" %>
<%@ Register Assembly="AspNetScopes" Namespace="AspNetScopes.Framework.Controls" TagPrefix="scopes" %>
<script runat="server">
	protected void Page_Load(object sender, EventArgs e)
	{
		ScopesMgr.ProvideRootControl += delegate(object aScopesMgr, ProvideRootControlEventArgs args)
		{
			args.RootScopeControl = new BookListControl();
		};
	}
</script>
<!DOCTYPE html>
<html>
<head><title>AspNetScopes example</title></head>
<body>
	<form runat="server">
		<scopes:ScopesManager ID="ScopesMgr" runat="server" />
	</form>
</body>
</html>
