/*
 * Carries data-binding and action arguments to handlers. A DataBindArgs keeps an ordered list of
 * ItemBinder objects. NewItemBinding appends one and CurrBinder returns the most recent, so a
 * handler must call NewItemBinding before it uses CurrBinder. Each ItemBinder records
 * placeholder-to-text pairs, and every Replace overload ends in the string version, where a later
 * call for the same placeholder overwrites the earlier one. Utils reads object properties by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web.UI;
using System.Linq;
using System.Web;
using AspNetScopes.Framework.Internal;

namespace AspNetScopes.Framework
{
    public class DataBindArgs : EventArgs
    {
		internal List<ItemBinder> _itemBinders;

		public ItemBinder CurrBinder
		{ 
			get 
			{ 
				// Throws until NewItemBinding has been called at least once.
				if (_itemBinders.Count == 0)
				{
					throw new Exception("At least one item must be added");
				}
				return _itemBinders.Last(); 
			} 
		}

        internal DataBindArgs(ScopePath scopePath)
        {
            _itemBinders = new List<ItemBinder>();
        }

		public void NewItemBinding()
		{
			// Each call starts a fresh, empty map for the next item, and earlier binders stay in
			// the list.
			_itemBinders.Add(new ItemBinder(this));
		}

	}

	/// <summary>
	/// Name and argument of the action that a handler runs for.
	/// </summary>
	public class ActionArgs : EventArgs
	{
		public string ActionName { get; private set; }
		public object ActionData { get; private set; }

		internal ActionArgs(string actionName, object actionData)
		{
			ActionName = actionName;
			ActionData = actionData;
		}
	}

	public class ItemBinder
	{
		internal DataBindArgs _parentArgs;
		internal Dictionary<string, string> _mapReplaces;

		internal ItemBinder(DataBindArgs parentArgs)
		{
			_parentArgs = parentArgs;
			_mapReplaces = new Dictionary<string, string>();
		}

        public void Replace(string placeholder, string replacement)
        {
			if (placeholder == null || replacement == null)
			{
				throw new ArgumentNullException();
			}

			// Last write wins: Replace("{x}", "a") followed by Replace("{x}", "b") leaves "b".
			if (_mapReplaces.ContainsKey(placeholder))
			{
				_mapReplaces[placeholder] = replacement;
			}
			else
			{
				_mapReplaces.Add(placeholder, replacement);
			}
		}

		public void Replace(string placeholder, object replacement)
		{
			if (placeholder == null || replacement == null)
			{
				throw new ArgumentNullException();
			}

			Replace(placeholder, replacement.ToString());
		}

		public void Replace(object data, params string[] propertyNames)
        {
			if (data == null)
			{
				throw new ArgumentNullException();
			}
			// An empty list means every public property without index parameters.
			if (propertyNames.Length == 0)
			{
                //by default replace all properties that take no index
				propertyNames = data.GetType().GetProperties().Where(prop => prop.GetIndexParameters().Length == 0).Select(prop => prop.Name).ToArray();
			}
			
            foreach (string propName in propertyNames)
			{
				PropertyInfo prop = data.GetType().GetProperty(propName);
				if (prop != null)
				{
					// The key is the property name in braces, and a null value becomes an empty
					// string. A Name property holding "Ann" maps "{Name}" to "Ann".
					Replace("{" + prop.Name + "}", prop.GetValue(data, null) + "");
				}
				else
				{
					// Names handled before the missing one have already been recorded.
					throw new Exception("Property not found: " + propName);
				}
			}
        }

        public void Replace(ScopeParams scopeParams, params string[] paramNames)
        {
			if (scopeParams == null)
			{
				throw new ArgumentNullException();
			}
			if (paramNames.Length == 0)
			{
                //by default replace all parameters
				paramNames = scopeParams._params.Keys.ToArray();
			}
			
            foreach (string paramName in paramNames)
			{
                if (scopeParams.ContainsKey(paramName))
                {
					// The key is the parameter name in braces, as in the property overload.
					Replace("{" + paramName + "}", scopeParams[paramName]);
				}
				else
				{
					throw new Exception("Parameter not found: " + paramName);
				}
			}
        }
	}

	/// <summary>
	/// Contém rotinas úties para serem usados em qualquer método do programa
	/// </summary>
	public static class Utils
	{
		public static object GetPropertyValue(object obj, string propertyName)
		{
			PropertyInfo prop = obj.GetType().GetProperty(propertyName);

			if (prop != null)
			{
				return prop.GetValue(obj, null);
			}
			else
			{
				throw new Exception("Property not found");
			}
		}

		public static string GetPropertyString(object obj, string propertyName)
		{
			// Concatenation turns a null value into an empty string.
			return GetPropertyValue(obj, propertyName) + "";
		}

		public static int GetPropertyInt(object obj, string propertyName)
		{
			object val = GetPropertyValue(obj, propertyName);
			// Convert.ToInt32 returns 0 for null and throws for text that is not a number.
			return Convert.ToInt32(val);
		}
	}

}
