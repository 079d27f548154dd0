/*
 * Common base for the UI wrappers of web services and operations. It keeps the container id, a
 * URL-encoded copy of it (JsId), a link and an override state map. Subclasses fill
 * ShortDisplayName and supply the full display name. The parameterless constructor leaves every
 * field null.
 */
namespace BrileRix.Products.Deved.Ui.Model
{
    using BrileRix.Framework.Util;
    using BrileRix.Awpx.Utils;

    public abstract class KuiObject
	{
		protected internal string ShortDisplayName;
		private string Link;
		private IJMap OverrideStateMap;
		private string JsId;
		private string Id;

		public abstract string GetDisplayName();

		protected internal KuiObject()
		{
		}

		protected internal KuiObject (string id, string link, IJMap overrideState)
		{	
			Id = id;
            // The encoded form is computed once here; JsId does not follow later changes to the
            // id.
            JsId = AwpxHtmlUtils.UrlEncode(id);
			Link = link;
			OverrideStateMap = overrideState;
		}

		public virtual string GetId()
		{
			return Id;
		}
		public string GetShortDisplayName()
		{
			return ShortDisplayName;
		}
		public string GetJsId()
		{
			return JsId;
		}
		public string GetLink()
		{
			return Link;
		}
		public virtual IJMap GetOverrideStateMap()
		{
			return OverrideStateMap;
		}
	}

    }
