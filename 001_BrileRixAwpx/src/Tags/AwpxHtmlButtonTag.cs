using System;
using System.Text;
using BrileRix.Framework.Util;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Utils;
using BrileRix.Awpx.Framework.View;
using BrileRix.Awpx.Framework.Common;
using BrileRix.Awpx.Framework.Controller;

namespace BrileRix.Awpx.Tags {
	/// <summary>This tag generates an HTML &amp;lt;button&amp;gt; tag.</summary>
	/// <remarks>
	/// <para>
	/// AwpxHtmlButtonTag represents an HTML button tag instance.
	/// When it uses an action it must be nested inside a &amp;lt;form&amp;gt; tag.
	/// </para>
	/// </remarks>
	public class AwpxHtmlButtonTag : AwpxBaseTag {

		private String OnClick;
		private String Action;
		private String Confirm;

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

		/// <inheritdoc/>
		public override void Execute() {
			Out.Write("<button");
			if(Action != null) {
				AwpxHtmlFormTag firstFormTag = PageContext.GetCurrentFormTag();
				// The form check runs only when an action is set; a plain button may stand outside
				// a form.
				if (firstFormTag == null)
					throw new TagEngineException("&lt;button&gt; tags must be nested inside &lt;form&gt; tags");

				String formId = firstFormTag.GetId();
				// A form with a null id yields no generated handler, and the button falls back to
				// its own onClick attribute.
				if(formId != null) {
					String Action = this.Action;

					AwpxPageHandler handler = ((RequestContext)PageContext.GetRequestContext()).GetPageHandlerRendered();
					// Unlike the anchor, a button without a page handler still submits, using the
					// action string as written.
					if (handler != null) {
						Action = AwpxHtmlUtils.EncodeAction(handler, this.Action);
					}

					String confirmStr = "";
					if (Confirm != null && Confirm.Length > 0) {
						confirmStr = ", " + Confirm;
					}
					if (HasAttributes()) {
						// The generated handler overwrites the onClick field, so after this render
						// any onClick attribute set by the page is lost.
						this.OnClick = "return awpxSubmitHandler(event, '" + formId + "','" + Action + "','" + CreateAttributesAsEncodedUrl() + "'" + confirmStr + ");";
					} else {
						this.OnClick = "return awpxSubmitHandler(event, '" + formId + "','" + Action + "',''" + confirmStr + ");";
					}		
				}
			}

			if(OnClick != null) {
				Out.Write(" onClick=\"" + System.Net.WebUtility.HtmlEncode(OnClick) + "\"");
			}

			EmitUndefinedAttributes();

			Out.Write(" >");

			PageContext.ProcessContent();

			Out.Write("</button>");
		}

		private bool HasAttributes() {
			return GetUncheckedAttributesAsMap().Size() > 0;
		}
        
		private String CreateAttributesAsEncodedUrl() {
			StringBuilder sb = new StringBuilder();
			IJMap attrs = GetUncheckedAttributesAsMap();
			IJIterator entries = ((IJCollection)attrs.EntrySet()).Iterator();
			while (entries.HasNext()) {
				IJMap_Entry entry = (IJMap_Entry) entries.Next();
				String key = (String)entry.GetKey();
				String val = (String)entry.GetValue();
				// Only values are URL-encoded; keys go in as they are. Every attribute value must
				// be a string, or the cast throws.
				sb.Append(key).Append('=').Append(AwpxHtmlUtils.UrlEncode(val));
				if (entries.HasNext()) {
					sb.Append('&');
				}
			}
			return sb.ToString();
		}
	}
}
