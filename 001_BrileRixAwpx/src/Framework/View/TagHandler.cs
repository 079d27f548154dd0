/*
 * Declares the contract for a handler bound to one XmlNode and a PageContext. It holds lists of
 * undefined and unchecked attributes, an Execute step and a link to a parent handler of the same
 * type, so handlers can be chained upward.
 */
using System;
using System.Xml;

using BrileRix.Framework.Util;

namespace BrileRix.Awpx.Framework.View
{
    public interface TagHandler
    {
        PageContext GetPageContext();
        void SetPageContext(PageContext pc);
        JArrayList GetUndefinedAttributes();
        void SetUndefinedAttributes( JArrayList list );
        JArrayList GetUncheckedAttributes();
        IJMap GetUncheckedAttributesAsMap();
        void SetUncheckedAttributes( JArrayList list );
        void Execute();
        void SetCurrentNode( XmlNode node );
        XmlNode GetCurrentNode();

        String GetUncheckedAttributeValue( String attrName );
        String GetAttributeValue( String attrName );
        String GetAttributeValue( String @namespace, String attrName );
        void SetParentTagHandler( TagHandler th );
        TagHandler GetParentTagHandler();
    }
}
