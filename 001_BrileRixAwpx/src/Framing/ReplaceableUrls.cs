/*
 * Holds a map from URLs that are to be replaced to the URLs that replace them, and is stored in
 * the session where AwpxFramingNavigator.ReplaceUrl looks it up. ToString lists each pair on its
 * own line in the form "URL [old] --> new]".
 */
using System;
using System.Text;
using IJIterator = BrileRix.Framework.Util.IJIterator;
using IJMap = BrileRix.Framework.Util.IJMap;
using JArrayList = BrileRix.Framework.Util.JArrayList;
using JHashMap = BrileRix.Framework.Util.JHashMap;

namespace BrileRix.Awpx.Framing {

    public class ReplaceableUrls {
        private JHashMap Urls;
        /// <summary>
        /// The constructor is internal, so only code in this assembly can create the object that
        /// gets stored in the session.
        /// </summary>
        internal ReplaceableUrls(){
            _AP_Init();
        }
        internal virtual void SetReplaceableUrl(String replaceableUrl){
        }
        internal virtual string FindReplacement(String intendedUrl){
        return null;
        }
        private String Get(String url){
            return (String)Urls.Get(url);
        }
        private void Set(String replacedUrl, String newUrl){
            Urls.Put(replacedUrl, newUrl);
        }
        public override String ToString() {
            StringBuilder sb = new StringBuilder();
            IJIterator i = Urls.KeySet().Iterator();
            while (i.HasNext()) {
                String key = (String) i.Next();
                String value = (String) Urls.Get(key);
                sb.Append("URL [").Append(key).Append("] --> ")
                    .Append(value).Append("]\n");
            }
            return sb.ToString();
        }
        private void _AP_Init(){
            Urls = new JHashMap();
        }
    }
}
