/*
 * Authorization strategy that permits an action when the caller holds any one of a configured list
 * of roles, and otherwise returns the base class's standard deny verdict. The role list comes from
 * role child elements, a comma-separated attribute, a supplied list or a CSV string. Judge walks
 * that list in order and stops at the first match. ToString builds a text form such as
 * permitRoles(admin,ops) and caches it on the first call.
 */
using System;
using System.Text;
using System.Xml;
using BrileRix.Xmlaccess;
using BrileRix.AgentNS;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;
using BrileRix.Util.Text;
using BrileRix.Security.PIP;

namespace BrileRix.AgentSec.Authz
{
	using Xml = BrileRix.Xmlaccess.Xml;
	//THIS IS NOT A THREAD-SAFE OBJECT.
	public class RoleStrategy:StrategyBase
	{
		private const string STRATEGY_NAME = "permitRoles";
		private const string ALLOWED_ROLES_TAG = "allowedRoles";
		private const string ROLE_TAG = "role";
		private const string ALLOWED_ROLES_ATTR = "allowedRoles";
		private static TextManager Errors = Package.Errors;
		private IJList AllowedRoles;
		private String StrategyString;
		public RoleStrategy (AuthzFacilityConfigurator azCfg, XmlElement sElem):base(azCfg, STRATEGY_NAME)
		{
			XmlElement allowedRoles = Xml.DOM.GetChildElement(sElem, BrileRix.Xmlaccess.Xml.Namespace.AP, ALLOWED_ROLES_TAG);
			// When the allowedRoles child element is present, the attribute of the same name is
			// never read.
			if (allowedRoles!=null)
			{
				AllowedRoles = new JLinkedList();
				XmlElement roleElement = Xml.DOM.GetFirstChildElement(allowedRoles);
				while(roleElement!=null)
				{
					if (Xml.DOM.IsNodeNamed(roleElement, BrileRix.Xmlaccess.Xml.Namespace.AP, ROLE_TAG))
					{
						string role = Xml.DOM.GetTrimmedText(roleElement);
						// Role texts that are null or blank after trimming are skipped, so they
						// never reach Judge.
						if (role!=null && !"".Equals(role))
							AllowedRoles.Add(role);
					}
					roleElement = Xml.DOM.GetNextElement(roleElement);
				}
			
			}
			else
			{
				String allowedRolesCSV = sElem.GetAttribute(ALLOWED_ROLES_ATTR);
				SetRolesFromCSV(allowedRolesCSV);
			}
			
			if (AllowedRoles==null)
				AllowedRoles = new JLinkedList();
		}
		public RoleStrategy (AuthzFacilityConfigurator azCfg, IJList allowedRoles):base(azCfg, STRATEGY_NAME)
	    {
			// The caller's list is kept as given, so later changes to it still affect Judge.
			AllowedRoles = allowedRoles;
		}
		public RoleStrategy (AuthzFacilityConfigurator azCfg, String rolesCSV):base(azCfg, STRATEGY_NAME)
	    {
			SetRolesFromCSV (rolesCSV);
		}
		private void SetRolesFromCSV (String rolesCSV)
		{
			AllowedRoles = new JLinkedList();
			// A null CSV leaves an empty list, and Judge then always denies.
			if (rolesCSV!=null)
			{
				// For example, " admin, ops" gives the tokens " admin" and " ops", which are
				// stored as "admin" and "ops".
				JStringTokenizer strtok = new JStringTokenizer(rolesCSV, ",");
				while(strtok.HasMoreTokens())
				{
				    // CSV tokens are trimmed, as the realm trims its own list of roles.
				    AllowedRoles.Add(strtok.NextToken().Trim());
				}
			}
		}
		public override Verdict Judge (Context ctx, OperationDescriptor opPhase, BrileRix.AgentNS.Action action)
		{
			IJIterator rolesIt = AllowedRoles.Iterator();
			while (rolesIt.HasNext())
			{
				String role = (String)rolesIt.Next();
				if (UserInfoHelper.IsUserInRole(ctx, role))
				    return Verdict.STD_PERMIT;
			}
			// Reached when no listed role matched, including when the list is empty.
			return StdDenyVerdict(ctx, opPhase, Errors, action);
		}
		public override String ToString()
		{
			// Built once and cached, so later changes to a supplied list do not show up here.
			if (StrategyString==null)
			{
				StringBuilder identityValueBuffer = new StringBuilder(RoleStrategy.STRATEGY_NAME);
				identityValueBuffer.Append('(');
				bool notFirst = false;
				IJIterator it = AllowedRoles.Iterator();
				while(it.HasNext())
				{
					if (notFirst)
					    identityValueBuffer.Append(',');
					StringBufferSupport.Append(identityValueBuffer, it.Next());
					notFirst = true;
				}
				identityValueBuffer.Append(')');
				StrategyString = identityValueBuffer.ToString();
			}
			return StrategyString;
		}
	}
}
