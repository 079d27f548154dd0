/*
 * Declares the contracts for deployed applications and their runtime records: application
 * instances, exception instances with annotations, the correlated groups those exceptions belong
 * to, and the deployment operations over all of them. DeployOps is the hub. It deploys and resets
 * ApplicationDef models against an ExceptionManager, manages agents, fetches and removes
 * ExcInstance and GroupInstance records by id or by Criterion, and fills a Stats object. An
 * ExcInstance links back to its GroupInstance, and GroupInstance.MakeCurrent receives a DeployOps.
 */
using System;
using BrileRix.Wsm.Model;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Metadata;
using BrileRix.Framework.Util;
using BrileRix.DataStore.Broker.Query;

namespace BrileRix.Wsm.Deploy
{
	public interface AppInstance		{long GetStartTime();
		string GetInstanceID();
		string GetName();
		int GetIdNumber();
        /// <summary>
        /// Declared as a pair with ReleaseContextForWrite; nothing in the interface itself ties
        /// each acquire to a matching release.
        /// </summary>
        void AcquireContextForWrite();
        void ReleaseContextForWrite();
	}//end AppInstance interface

	/// <summary>
	/// Extending IComparable lets exception instances be ordered through CompareTo; the ordering
	/// key is left to each implementer.
	/// </summary>
	public interface ExcInstance : IComparable	{
		string GetKeysForDisplay();
		GroupInstance GetGroupInstance();
		string GetGroupName();
		long GetGroupId();
		int	GetGroupDefnId();
		string GetCreateTime();
		/// <summary>
		/// The create time is exposed both as a display string and as a raw long.
		/// </summary>
		long GetCreateTimeUnformatted();
		long GetID();
		string GetTemplateName();
		string GetTemplateId();
		string GetExplanation();
		bool IsResolved();
		string GetTriggerMsg();
		string GetTriggerMsgTime();
		int GetMessageNum();
		void SetStatus(string status);
		string GetStatus();
		string GetPriority();
		/// <summary>
		/// The note, timestamp, type and user given here correspond to the getters on Annotation.
		/// </summary>
		Annotation NewAnnotation(string note, long cTime, string type, string user);
		IJList GetAnnotations();
		void ToXML(XMLCreator creator);
		void SetViewed(bool val);
		bool GetViewed();
	}

	public interface GroupInstance	{
		long GetStartTime();
		string GetKeysForDisplay();
		JArrayList GetCorrelationKeys();
		string GetName();
        int GetGroupId();
		string GetPropertyValue(string qname);
		IJList GetContextProperties();
        int GetNumMessages();
        IJList GetMessageList();
        void MakeCurrent(DeployOps deployer);
        bool IsLive();
	}//end interface GroupInstance

	public interface Annotation {
		long GetID();
		string getType();
		string GetUser();
		string GetNote();
		long GetTimeStamp();
		string GetTimeStampFormatted();
	}//end interface Annotation

    public interface DeployOps	
    {
        ApplicationDef Deploy(ApplicationDef application, ExceptionManager model);
        void Undeploy(int appId);
        ApplicationDef ResetFromDeployed(int idNumber, ExceptionManager model);
        IJList FetchGroupDefns(Criterion crit, ExceptionManager model);
        ExceptionManager ResetAllFromDeployed();
        IJList AddAgentToDeployed(OmAgent agent);
        void RemoveAgentFromDeployed(AgentDef agent);
        IJList RefreshAgents(ExceptionManager model);
        IJList RefreshAgent(string agentName, ExceptionManager model);
        void RenameAgent(string oldName, string newName);
        IJList FetchExceptions();
        /// <summary>
        /// This overload takes a query type, a skip count, a result size and a Criterion, unlike
        /// the parameterless FetchExceptions.
        /// </summary>
        IJList FetchExceptions(int queryType, int skip, int resultSize, Criterion crit );
        ExcInstance FetchExcInstance(long id);
        IJList FetchGroups(int queryType, int skip, int resultSize, Criterion crit);
        GroupInstance FetchGroup(long groupInstanceID);
        void RemoveGroup(long groupInstanceID);
        void RemoveGroups(Criterion crit);
        IJList FetchActionLists();
        BrileRix.Wsutility.Wsdl.WSDLReader FetchWSDL(WebServiceDef webService);
        void UpdateException(ExcInstance exc);
        void RemoveExcInstance(long excId);
        void RemoveExceptions(Criterion criterion);
        void SetStore(OmPersistence persistence);
        Stats FetchStats(Stats stats);
    }//end interface DeployOps 

}//end namespace BrileRix.Wsm.Deploy
