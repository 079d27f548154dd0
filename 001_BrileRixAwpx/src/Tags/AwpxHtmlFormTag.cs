using System;
using System.Text;
using BrileRix.Framework.Util;
using BrileRix.Awpx.Utils;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framework.View;
using BrileRix.Awpx.Framework.Common;

namespace BrileRix.Awpx.Tags {
	/// <summary>Represents a &amp;lt;form&amp;gt; HTML tag.</summary>
	public class AwpxHtmlFormTag : AwpxBaseTag {

		private String Action;
		private String Method	;
		private String Id;
		private String UseCustomAction;
		private String	IncludeHiddenFields;
		private StringBuilder ViewStateSB;

		/// <summary>
		/// Gets the action attribute value.
		/// </summary>
		/// <returns>The action attribute value.</returns>
		public virtual String GetAction() {
			return Action;
		}

		/// <summary>
		/// Sets the action attribute value.
		/// </summary>
		/// <param name="value">The action attribute value.</param>
		public virtual void SetAction(String value) {
			Action = value;
		}

		/// <summary>
		/// Gets the method attribute value.
		/// </summary>
		/// <returns>The method attribute value.</returns>
		public virtual String GetMethod() {
			return Method;
		}

		/// <summary>
		/// Sets the value to be used for the method attribute.
		/// </summary>
		/// <param name="value">The method attribute value.</param>
		public virtual void SetMethod(String value) {
			Method = value;
		}

		/// <summary>
		/// Gets the id attribute value.
		/// </summary>
		/// <returns>The form id.</returns>
		public virtual String GetId() {
			return Id;
		}

		/// <summary>
		/// Sets the value to be used for the form id attribute.
		/// </summary>
		/// <param name="value">The id attribute value.</param>
		public virtual void SetId(String value) {
			Id = value;
		}

		/// <summary>
		/// Gets the usecustomaction attribute value.
		/// </summary>
		/// <returns>The useCustomAction.</returns>
		public virtual String GetUseCustomAction() {
			return UseCustomAction;
		}

		/// <summary>
		/// Sets the value to be used for the useCustomAction attribute.
		/// </summary>
		/// <param name="value">The useCustomAction attribute value.</param>
		public virtual void SetUseCustomAction(String value) {
			UseCustomAction = value;
		}

		/// <summary>
		/// Gets the includehiddenfields attribute value.
		/// </summary>
		/// <returns>The includehiddenfields.</returns>
		public virtual String GetIncludeHiddenFields() {
			return IncludeHiddenFields;
		}

		/// <summary>
		/// Sets the value to be used for the includehiddenfields attribute.
		/// </summary>
		/// <param name="value">The includehiddenfields attribute value.</param>
		public virtual void SetIncludeHiddenFields(String value) {
			IncludeHiddenFields = value;
		}
		
		private bool IsCustomAction() {
	    	return UseCustomAction != null && UseCustomAction.Equals("true");
		}


		private bool ShouldIncludeHiddenFields() {
			return (!(IsCustomAction())) || (IncludeHiddenFields != null && IncludeHiddenFields.Equals("true")); 
		}


		/// <inheritdoc/>
		public override void Execute() {
			// Nesting is detected through the page-wide current form. It is set below and cleared
			// after the content is processed.
			if (PageContext.GetCurrentFormTag() != null) {
				throw new TagEngineException("&lt;form&gt; tags may not be nested");
			}
			PageContext.SetCurrentFormTag(this);

			Out.Write("<form");
			if (Id == null) {
				// Forms without an id get one from the page context, because nested anchors and
				// buttons target the form by id.
				Id = PageContext.GetCurrentFormId();
			}
			Out.Write(" id=\"");
			Out.Write(Id);
			Out.Write("\"");

			if(!(IsCustomAction())) {
				Action = PageContext.GetRoot().GetCurrentWebPageName(false);
				int index = Action.LastIndexOf('/');
				if (index > -1) {
					// Only the last path segment of the page name is kept. For example,
					// "app/orders/list.x" becomes "list.x".
					Action = Action.Substring(index + 1);
				}
			
				AwpxPageHandler handler = GetRootPageHandler();
				if (handler != null) {
					IJMap oldState = handler.GetNavigator().GetStateAsParameters();
					IJMap newState = GetUncheckedAttributesAsMap();
					IJMap parameters =  AwpxNavigationStateHelper.GetNavigationStateWithOverrides(handler, oldState, newState);
					Action = AwpxHtmlUtils.AppendQueryString(Action, parameters);
				}

			}

			if (Action != null) {
				Out.Write(" action=\"");
				String Action = this.Action;
				if (AwpxFrameworkUtils.IsAwpxTaggedPageUrl(Action)) {
					Action = PageContext.MakeAppRelativeReference(Action);
				}
				if (Action != null) {
					int index = Action.IndexOf('?');
					// This uses the same ~sol/~eol wrapping as anchor hrefs, but the action
					// attribute is written unescaped.
					if (index != -1 && index != (Action.Length - 1)) {
						Action = Action.Substring(0, index) + '?' + "~sol" + "=1&" + Action.Substring(index + 1) + '&' + "~eol" + "=1";
					}
				}
				Out.Write(Action);
				Out.Write("\"");
			}

			if (GetMethod() != null) {
				Out.Write(" method=\"");
				Out.Write(GetMethod());
				Out.Write("\"");
			} else {
				Out.Write(" method=\"POST\"");
			}
			
			EmitUndefinedAttributes();

			Out.Write(">");

			// The view state buffer must exist before the content is processed, because nested
			// tags call AddViewStateItem while it runs.
			ViewStateSB = new StringBuilder(128); // will be one of the last things emitted inside a form
			 	
			if (ShouldIncludeHiddenFields()) {
				Out.IncrementIndentLevel();
				Out.WriteLine();
				// The ~action field starts as "unset"; the submit script fills it in with the
				// chosen action.
				Out.Write("<input type=\"hidden\" id=\"" + Id + "~action" + "\" name=\"" + 
					"~action" + "\" value=\"" + "unset" + "\" />");
			}

			PageContext.ProcessContent();

			// The current form is cleared before the trailing fields are written, so a later
			// sibling form is not seen as nested.
			PageContext.SetCurrentFormTag(null);

			if (ShouldIncludeHiddenFields()) {
				try {
					AwpxPageHandler handler = GetRootPageHandler();
					if (handler != null) {
						String pageState = handler.GetPageSessionState();
						if (pageState != null && pageState.Length > 0) {
							Out.IncrementIndentLevel();
							Out.WriteLine();
							Out.Write("<input type=\"hidden\" name=\"" + "~ps" + "\" value=\"");
							Out.WriteEscapedText(pageState);
							Out.Write("\" />");
							Out.DecrementIndentLevel();
						}
					}
				} catch (AwpxException e) {
					throw new TagEngineException(e);
				}
			
				if (ViewStateSB != null) {
					Out.WriteLine();
					Out.Write("<input type=\"hidden\" name=\"" + "~vs" + "\" value=\"");
					Out.WriteEscapedText(ViewStateSB.ToString());
					Out.Write("\" />");
	    		}

				Out.DecrementIndentLevel();
			}
			Out.WriteLine();
			Out.Write("</form>");
		}

		/// <summary>
		/// Adds an item to the view state emitted as a hidden field of the form.
		/// </summary>
		/// <param name="itemName">A local variable name .</param>
		/// <param name="itemValue">A local variable value.</param>
		public virtual void AddViewStateItem(String itemName, String itemValue) {
			if(itemName != null && itemValue != null) {
				// Items are joined query-string style. For example, a=1 then b=x y gives
				// "a=1&b=x+y" or "a=1&b=x%20y", depending on UrlEncode. This method must only be
				// called while the form is rendering.
				if(ViewStateSB.Length > 0) {
					ViewStateSB.Append('&');
				}
				ViewStateSB.Append(itemName);
				ViewStateSB.Append('=');
				ViewStateSB.Append(AwpxHtmlUtils.UrlEncode(itemValue));
			}
		}
	}
}
