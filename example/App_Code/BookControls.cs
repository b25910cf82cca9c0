/*
 * Defines a fixed three-book catalogue and two scope controls that show it. The root control
 * renders one linked paragraph per book in its list scope. Clicking a link posts Select, whose
 * handler stores the book id in the detail scope's params, makes that scope visible and refreshes
 * it. The child control, attached to detail, looks the book up by that id on binding and hides its
 * scope when none matches. Its close link notifies Closed, which the root handles on the detail
 * scope by hiding and refreshing it.
 */
using System.Linq;
using AspNetScopes.Framework;

public class Book
{
	public int Id { get; set; }
	public string Title { get; set; }
	public string Author { get; set; }

	/// <summary>
	/// BookDetailControl matches these ids by their string form against the stored Id param, so id
	/// 2 matches "2".
	/// </summary>
	public static readonly Book[] All = {
		new Book { Id = 1, Title = "Dune", Author = "Frank Herbert" },
		new Book { Id = 2, Title = "Emma", Author = "Jane Austen" },
		new Book { Id = 3, Title = "Ulysses", Author = "James Joyce" }
	};
}

// Root control: the list of books; choosing one shows it in the child control's scope.
public class BookListControl : ScopeControl
{
	public override void SetTemplate(ControlTemplate template)
	{
		template.Markup = @"<h2>Books</h2>
<div scope=""list""><!--scope-from--><p><a href=""#"" onclick=""AspNetScopes.Action('Select', {Id}); return false;"">{Title}</a></p><!--scope-stop--></div>
<div scope=""detail"" style=""border: 1px solid gray""></div>";
	}

	public override void SetupModel(ControlModel model)
	{
		model.SetDataBind(args =>
		{
			foreach (Book book in Book.All)
			{
				// Each binding repeats the markup between scope-from and scope-stop once, filling
				// {Id} and {Title} from the book's properties.
				args.NewItemBinding();
				args.CurrBinder.Replace(book);
			}
		}, "list");
		model.SetAction("Select", args =>
		{
			RenderScopeContext detail = Scopes.CurrentPath.Fwd("detail").Context;
			// The id is stored on the detail context before Refresh, so the child's data bind can
			// read it when the scope is re-rendered.
			detail.Params["Id"] = args.ActionData;
			detail.IsVisible = true;
			detail.Refresh();
		}, "list");
		model.SetAction("Closed", args =>
		{
			// Closed is registered on the detail scope, so ActionPath is that scope; once hidden,
			// the refresh sends it back empty.
			Scopes.ActionPath.Context.IsVisible = false;
			Scopes.ActionPath.Context.Refresh();
		}, "detail");
		model.SetControl(new BookDetailControl(), "detail");
	}
}

// Child control: the chosen book, with a link that asks the parent to close it.
public class BookDetailControl : ScopeControl
{
	public override void SetTemplate(ControlTemplate template)
	{
		template.Markup = @"<div scope=""book""><h3>{Title}</h3><p>by {Author}</p>
<a href=""#"" onclick=""AspNetScopes.Action('Close', 0); return false;"">close</a></div>";
	}

	public override void SetupModel(ControlModel model)
	{
		model.SetDataBind(args =>
		{
			// Before any Select there is no Id param, so no book matches and the scope is hidden.
			Book book = Book.All.FirstOrDefault(b => Context.Params.ContainsKey("Id") && b.Id.ToString() == (string)Context.Params["Id"]);
			Scopes.CurrentPath.Context.IsVisible = book != null;
			args.NewItemBinding();
			if (book != null) args.CurrBinder.Replace(book);
		}, "book");
		// Close carries no data and is passed on to the handler the parent registered on the
		// detail scope.
		model.SetAction("Close", args => Scopes.NotifyAction("Closed", null), "book");
	}
}
