/*
 * Declares a collector of named counts: each count is added with an entity and a Criterion, read
 * back by name, written as XML, and cleared.
 */
using System;
using BrileRix.DataStore.Broker.Query;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Wsm.Deploy
{
    public interface Stats
    {
        void AddCount(string name, string entity, Criterion crit);

        int GetCountResult(String name);

        void ToXML(XMLCreator xmlCreator);

        void ClearResults();
    }//end interface Stats

}//end namespace BrileRix.Wsm.Deploy
