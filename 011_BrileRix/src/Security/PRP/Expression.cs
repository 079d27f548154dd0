using System;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess;
using BrileRix.Security.PRP.Util;

namespace BrileRix.Security.PRP
{
    /*
     * Represents Expression;
     *
     * Has access to Functions Map and NamespaceMap;
     * The evaluation involves XPath and extension function;
     */
    public interface Expression : CheckReader
    {
        /// <summary>
        /// Gives back the raw expression text.
        /// </summary>
        String GetAsString();

        // ======================================================
        // SET && GET methods that use XPath 
        // ======================================================
        NamespaceMap GetNamespaceMap();

        /*
         * It make a defensive copy of the NamespaceMap.
         */
        void    SetNamespaceMap(NamespaceMap map);

        /// <summary>
        /// Compiled form of the text set through SetExpression.
        /// </summary>
        XPathExpression    GetXPathExpression();

        /// <summary>
        /// Replaces the expression text; later XPath evaluation uses the namespace map set on this
        /// expression.
        /// </summary>
        void    SetExpression(String expression);

        /// <summary>
        /// Text form of the whole expression object.
        /// </summary>
        String ValueOf();
    }
}
