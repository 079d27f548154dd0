using System;
using BrileRix.Framework.Util;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Awpx.Framework.View;
using BrileRix.Awpx.Framework.Common;
using BrileRix.Awpx.Framework.Controller;

namespace BrileRix.Awpx.Tags {
	/// <summary>This tag generates an &amp;lt;a&amp;gt; HTML anchor tag and
	/// processes any nested tags.</summary>
	public class AwpxHtmlAnchorTag : AwpxBaseTag {

		private String Action;
		private String Href;
		private String ExtendedHref;
		private String Confirm;
		private String EncodeState;
		private Object OverrideState;
		private bool SkipCheck;
		private String OnClick = null;

		/// <summary>
		/// Gets the value for the href attirbute.
		/// </summary>
		/// <returns>The href attribute value.</returns>
		public virtual String GetHref() {
			return Href;
		}

		/// <summary>
		/// Sets the value to be used for the href attribute.
		/// </summary>
		/// <param name="value">The href attribute value.</param>
		public virtual void SetHref(String value) {
			Href = value;
		}

		/// <summary>
		/// Gets the value for the xhref attirbute.
		/// </summary>
		/// <returns>The xhref attribute value.</returns>
		public virtual String GetXhref() {
			return ExtendedHref;
		}

		/// <summary>
		/// Sets the value to be used for the xhref attribute.
		/// </summary>
		/// <param name="value">The xhref attribute value.</param>
		public virtual void SetXhref(String value) {
			ExtendedHref = value;
		}

		/// <summary>
		/// Gets the action attribute value.
		/// </summary>
		/// <returns>The action attribute value.</returns>
		public virtual String GetAction() {
			return Action;
		}

		/// <summary>
		/// Sets the value to be used for the action attribute.
		/// </summary>
		/// <param name="value">The action attribute value.</param>
		public virtual void SetAction(String value) {
			Action = value;
		}


		/// <summary>
		/// Gets the confirm attribute value.
		/// </summary>
		/// <returns>The confirm attirbute value.</returns>
		public virtual String GetConfirm() {
			return Confirm;
		}


		/// <summary>
		/// Sets the value to be used for the confirm attribute.
		/// </summary>
		/// <param name="value">The confirm attirbute value.</param>
		public virtual void SetConfirm(String value) {
			Confirm = value;
		}
		
		/// <summary>
		/// Gets the encode_state attribute value.
		/// </summary>
		/// <returns>The encode_state attirbute value.</returns>
		public virtual String GetEncodeState() {
			return EncodeState;
		}

		/// <summary>
		/// Sets the value to be used for the encode_state attribute.
		/// </summary>
		/// <param name="value">The encode_state attirbute value.</param>
		public virtual void SetEncodeState(String value) {
			EncodeState = value;
		}

		/// <summary>
		/// Gets the onClick attribute value.
		/// </summary>
		/// <returns>The onClick attirbute value.</returns>
		public virtual String GetOnClick() {
			return OnClick;
		}

		/// <summary>
		/// Sets the value to be used for the onClick attribute.
		/// </summary>
		/// <param name="value">The onClick attirbute value.</param>
		public virtual void SetOnClick(String value) {
			OnClick = value;
		}
        
		/// <summary>
		/// Gets the OverrideState attribute value.
		/// </summary>
		/// <returns>The OverrideState attirbute value.</returns>
		public virtual Object GetOverrideState() {
			return OverrideState;
		}

		/// <summary>
		/// Sets the value to be used for the OverrideState attribute.
		/// </summary>
		/// <param name="value">The OverrideState attirbute value.</param>
		public virtual void SetOverrideState(Object value) {
			OverrideState = value;
		}

		/// <summary>
		/// Gets the SkipCheck attribute value.
		/// </summary>
		/// <returns>The SkipCheck attirbute value.</returns>
		public virtual bool GetSkipCheck() {
			return SkipCheck;
		}

		/// <summary>
		/// Sets the value to be used for the SkipCheck attribute.
		/// </summary>
		/// <param name="value">The SkipCheck attirbute value.</param>
		public virtual void SetSkipCheck(bool value) {
			SkipCheck = value;
		}
		
	    	/// <summary>
	    	/// EncodeState is matched case-sensitively, so only the exact string "true" turns state
	    	/// encoding on; "True" or "1" leave it off.
	    	/// </summary>
	    	private bool IsStateEncoded() {
	        	return EncodeState != null && EncodeState.Equals("true");
	    	}


		/// <summary>
		/// Takes the navigational state as encodes it at client side
		/// through the onClick attribute. To be called inside an execute.
		///</summary>	
		private String EncodeAction() {
			// The action only reaches the server by submitting a form, so an action link outside
			// any form cannot work and is rejected while rendering.
			AwpxHtmlFormTag firstFormTag = PageContext.GetCurrentFormTag();
			if (firstFormTag == null) {
				throw new TagEngineException("&lt;a&gt; tags that use actions must be nested inside &lt;form&gt; tags");
			}
			String formId = firstFormTag.GetId();
			String Action = this.Action;

			AwpxPageHandler handler = ((RequestContext)PageContext.GetRequestContext()).GetPageHandlerRendered();
			if (handler == null) {
				throw new TagEngineException("Cannot use an action on a page without a page handler backing class");
			}
			// The local Action, not the field, holds the encoded form, so the attribute value
			// stays unchanged if the tag renders again.
			Action = AwpxHtmlUtils.EncodeAction(handler, this.Action);
			
			String confirmStr = "";
			// Confirm is appended raw as an extra script argument, so it must already be a valid
			// script expression such as a quoted string. An empty value adds nothing.
			if (Confirm != null && Confirm.Length > 0) {
				confirmStr = ", " + Confirm;
			}
			
			// The fourth argument carries encoded navigation parameters. An empty string means the
			// submit sends no extra state.
			if (HasAttributes() || IsStateEncoded()) {
				return "return awpxSubmitHandler(event, '" + formId + "','" + Action + "','" + CreateEncodedParameters(handler) + "'" + confirmStr + ");";
			} else {
				return "return awpxSubmitHandler(event, '" + formId + "','" + Action + "',''" + confirmStr + ");";
			}
		}

		private bool HasAttributes() {
			// OverrideState alone counts as having attributes, even when the tag sets no unchecked
			// attributes.
			return GetUncheckedAttributesAsMap().Size() > 0 || OverrideState != null;
		}

		private String CreateEncodedParameters(AwpxPageHandler handler) {
			// Existing navigator state is merged in only when encode_state is "true"; otherwise
			// only this tag's attributes and overrides are used.
			IJMap oldState =  IsStateEncoded() ? handler.GetNavigator().GetStateAsParameters() : null;
			IJMap newState = GetUncheckedAttributesAsMap();
			// OverrideState must be a map with string keys. Attributes set directly on the tag win
			// over override entries that share the same key.
			if (OverrideState != null) {
				IJMap tempMap = ((IJMap)GetOverrideState());
				IJIterator entries = ((IJCollection)tempMap.EntrySet()).Iterator();
				while (entries.HasNext()) {
					IJMap_Entry entry = (IJMap_Entry) entries.Next();
					String strKey = (String)entry.GetKey();
					Object objValue = entry.GetValue();
					if (!newState.ContainsKey(strKey)) {
						newState.Put(strKey, objValue);
					}
				}
			}
			IJMap map = AwpxNavigationStateHelper.GetNavigationStateWithOverrides(handler, oldState, newState);
			return AwpxHtmlUtils.BuildQueryString(map);
		}
		
		private String CreateEncodedAction(String genHref) {
			AwpxPageHandler handler = ((RequestContext)PageContext.GetRequestContext()).GetPageHandlerRendered();
			// Without a page handler there is no navigation state to merge, so the href is
			// returned unchanged.
			if (handler != null) {
				return AwpxHtmlUtils.AppendQueryString(genHref, CreateEncodedParameters(handler));
			}
			return genHref;
		}

		private String GenerateHref() {
			String href = null;
			if (Action != null) {
				// With an action set, the href does nothing by itself and the onclick submit does
				// the work. It still goes through the relative-reference step below.
				href = "javascript:void(0);";
			} else {
				if (ExtendedHref != null) {
					href = ExtendedHref;
				} else if (Href != null) {
					href = Href;
				} else {
					// With no action, xhref or href, no href attribute is written at all.
					return null;
				}
				if (HasAttributes() || IsStateEncoded()) {
					href = CreateEncodedAction(href);
				}
			}

			// Any colon, including one in a "javascript:" or "mailto:" value, marks the href as
			// absolute and skips the application-relative rewrite.
			if (!IsAbsoluteUrl(href)) {
				href = PageContext.MakeAppRelativeReference(href);
			}

			if (href != null && !GetSkipCheck()) {
				if (AwpxFrameworkUtils.IsAwpxUrl(href)) {
					int indexOfQuestion = href.IndexOf('?');
					// Parameters are wrapped in ~sol=1 and ~eol=1 markers only when there is a
					// non-empty query. For example, "p.x?a=1" becomes "p.x?~sol=1&a=1&~eol=1". A
					// trailing "?" alone is left as it is.
					if (indexOfQuestion != -1 && indexOfQuestion != (href.Length - 1)) {
						String sol = "~sol" + "=1";
						String eol = "~eol" + "=1";
						String href1 = href.Substring(0, indexOfQuestion);
						String href2 = href.Substring(indexOfQuestion + 1);
	
						// An already wrapped query is not wrapped again, so the markers never
						// double.
						if (!(href2.StartsWith(sol) && href2.EndsWith(eol))) {
							href = href1 + "?" + sol + "&" + href2 + "&" + eol;
						}
					}
				}
			}

			return href;
		}

		/// <summary>
		/// Returns the onClick handler: the encoded action if an action is set,
		/// otherwise the onClick attribute value.
		///</summary>		
		private String GenerateOnClick() {
			// An action takes precedence, so any onClick attribute is ignored when an action is
			// set.
			if (Action != null) {
				return EncodeAction();
			}
			
			if (OnClick != null) {
				return OnClick;
			}
			
			return null;
		}
		
		/// <inheritdoc/>
		public override void Execute() {
			String moduleId = PageContext.GetRequestContext().GetModuleId();

			Out.Write("<a");

			String href = GenerateHref();
			if (href != null) {
				Out.Write(" href=\"");
				Out.WriteEscapedText(href);
				Out.Write("\"");
			}

			String onClick = GenerateOnClick();
			if (onClick != null) {
				Out.Write(" onclick=\"");
				Out.Write(System.Net.WebUtility.HtmlEncode(onClick));
				Out.Write("\"");
			}

			EmitUndefinedAttributes();

			Out.Write(">");

    		PageContext.ProcessContent();

			Out.Write("</a>");
		}
		
		/// <summary>
		/// Returns "true" if the url contains a colon, i.e. names a protocol.
		/// </summary>
		/// <param name="url">URL to check
		/// </param>
		/// <returns>returns true or false respectively</returns>
		private bool IsAbsoluteUrl(String url) {
			// A string with no colon counts as relative. A null url would throw here, but
			// GenerateHref never passes null.
			if (url.IndexOf(":") == -1) {
				return false;
			}
			return true;
		}			
	}
}
