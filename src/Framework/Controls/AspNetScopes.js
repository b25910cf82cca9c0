// Client part of AspNetScopes: posts an action to the page and puts the refreshed scopes in place.
var AspNetScopes = {
	Action: function (scopeClientId, actionName, actionArgument) {
		var xhr = new XMLHttpRequest();
		xhr.open("POST", window.location.href, true);
		xhr.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
		xhr.onload = function () {
			var scopes = JSON.parse(xhr.responseText);
			for (var id in scopes) {
				document.getElementById(id).innerHTML = scopes[id];
			}
		};
		xhr.send("AspNetScopes_Scope=" + encodeURIComponent(scopeClientId) +
			"&AspNetScopes_Action=" + encodeURIComponent(actionName) +
			"&AspNetScopes_Argument=" + encodeURIComponent(actionArgument));
	}
};
