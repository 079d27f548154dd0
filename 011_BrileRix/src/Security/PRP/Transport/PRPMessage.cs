using System;
using BrileRix.Framework.Util;

namespace BrileRix.Security.PRP.Transport
{
    /*
     * Interface: PRPMessage
     * =====================
     * Represents the PRPMessage body;
     * 
     * One of the message has been chosen to be instantiate inside,
     * the PRPMessage; Current choices: 
     * 
     *      PRPGetMessage
     *      PRPAddMessage
     *      PRPUpdateMessage
     *      PRPRemoveMessage
     *      PRPListMessage
     */
    public interface PRPMessage
    {
        /// <summary>
        /// Name of the operation this message carries, such as get, add, update, remove or list.
        /// </summary>
        String GetOperation();

        void SetOperation(String operation);

        // ======================================================
        // SET and GET of elements
        // ======================================================

        /*
         * Method: GetElement
         * ==================
         * Should return the element if defined;
         *
         * Returns:
         *      element
         *
         * Change: SetElement(PRPElement element)
         * Change: GetResponse()
         */
        PRPElement GetElement();


        /*
         * Method: NewElement
         * ==================
         * Is a convenience method to construct PRPElement directly from the
         * PRPMessage it belongs to;
         *
         * It does not add the new element to the message or return the 
         * existing element, but simply invokes the PRPMessage constructor
         *
         * Returns:
         *          new PRPElement
         *
         * Change: GetElement()
         */
        PRPElement NewElement();


        /*
         * Method: SetElement
         * ==================
         * Accepts properly initialized element, sets and return it;
         *
         * Returns:
         *      element
         *
         * Change: GetElement()
         * Change: Parameters: element;
         */
        PRPElement SetElement(PRPElement element);

        // ======================================================
        // SET and GET of responses
        // ======================================================
        /*
         * Method: GetResponse
         * ===================
         * Should return the response if defined;
         *
         * Returns:
         *      response
         *
         * Requirement: Response should be defined
         */
        PRPResponse GetResponse();


        /*
         * Method: NewResponse
         * ===================
         * Is a convenience method to construct PRPResponse directly from the
         * PRPMessage it belongs to;
         *
         * Returns:
         *          new PRPResponse
         *
         * Requirement: New response should be defined
         */
        PRPResponse NewResponse();
    }
}
