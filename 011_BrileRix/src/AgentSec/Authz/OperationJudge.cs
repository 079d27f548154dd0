/*
 * Decides whether one operation phase may proceed by checking policy-store rules against the
 * message context. Judge first refreshes the cached necessary and sufficient rule lists under a
 * lock once the shelf life has run out, then evaluates each rule's XPath expression through the
 * context. Every necessary rule must hold, and when sufficient rules exist at least one of them
 * must hold too. A deny records a processing fault on the action that lists the reasons.
 * RefreshPolicyForTarget fetches the policies matching this service, operation and phase, and
 * splits their rules between the two lists.
 */
namespace BrileRix.AgentSec.Authz
{
	using Action = BrileRix.AgentNS.Action;
	using ActionException = BrileRix.AgentNS.ActionException;
	using Context = BrileRix.AgentNS.Context;
	using JLong = BrileRix.Framework.Lang.JLong;
	using JSystem = BrileRix.Framework.Lang.JSystem;
	using Support = BrileRix.Framework.Support;
	using IJCollection = BrileRix.Framework.Util.IJCollection;
	using IJIterator = BrileRix.Framework.Util.IJIterator;
	using IJList = BrileRix.Framework.Util.IJList;
	using IJMap = BrileRix.Framework.Util.IJMap;
	using JArrayList = BrileRix.Framework.Util.JArrayList;
	using JDate = BrileRix.Framework.Util.JDate;
	using JHashMap = BrileRix.Framework.Util.JHashMap;
	using PRPAccessor = BrileRix.Security.PRP.PRPAccessor;
	using PRPResult = BrileRix.Security.PRP.PRPResult;
	using Policy = BrileRix.Security.PRP.Policy;
	using Rule = BrileRix.Security.PRP.Rule;
	using Target = BrileRix.Security.PRP.Target;
	using StringBuilderSupport = BrileRix.System_Mappings.StringBuilder;
	using Level = BrileRix.Logging.Level;
	using Logger = BrileRix.Logging.Logger;
	using TextManager = BrileRix.Util.Text.TextManager;
	using NamespaceResolver = BrileRix.Xmlaccess.NamespaceResolver;
	using XPathExpression = BrileRix.Xmlaccess.XPathExpression;
	using XsltException = System.Xml.Xsl.XsltException;
	public class OperationJudge
	{
		/// <summary>
		/// Shelf life arrives in seconds and is multiplied by this to get milliseconds.
		/// </summary>
		private const long MILLIS_PER_SECOND = 1000L;
		private static readonly string NL;
		private static readonly string CLASS_NAME;
		private static BrileRix.Logging.Logger Logger;
		private static BrileRix.Util.Text.TextManager Errors;
		private PRPUsageDescriptor PrpDesc;
		/// <summary>
		/// Added to the fetch time to get the next refresh deadline; a configured 30 seconds
		/// becomes 30000 here.
		/// </summary>
		private long PolicyShelfLifeMillis;
		private OperationDescriptor OpDesc;
		/// <summary>
		/// Each refresh replaces both lists with new ones while the lock is held, so a Judge call
		/// that copied the old references keeps iterating lists that no refresh changes.
		/// </summary>
		private IJList NecRules;
		private IJList SufRules;
		/// <summary>
		/// Absolute time in milliseconds after which the next Judge call refetches the rules.
		/// </summary>
		private long RefreshAtMillis = -1;
		/// <summary>
		/// Time of the last successful fetch, used only in the refresh log message.
		/// </summary>
		private long PrevGotPolicyAtMillis = -1;
		public OperationJudge(OperationDescriptor op, PRPUsageDescriptor prpDesc, int shelfLife)
		{
			OpDesc = op;
			PrpDesc = prpDesc;
			// The multiplication is done in long, so a large int shelf life cannot overflow.
			PolicyShelfLifeMillis = shelfLife * MILLIS_PER_SECOND;
			// A missing accessor only logs a warning here, and Judge then permits every call.
			// Calling GetPRPAccessor on the descriptor builds an accessor if none exists yet, so
			// this check can create one.
			if (! (PrpDesc != null && PrpDesc.GetPRPAccessor() != null))
			{
				string msg = Errors.GetText("missing-PRPAccessor");
				Logger.Log(Level.WARNING, msg);
			}
			NecRules = new JArrayList();
			SufRules = new JArrayList();
			// Zero makes the first Judge call refresh, because the current time is always greater.
			RefreshAtMillis = 0L;
			PrevGotPolicyAtMillis = 0L;
		}
		/// <summary>
		/// Returns STD_PERMIT or STD_DENY, or a Verdict built from 0 and the fault when refreshing
		/// fails or an expression is bad; each deny path also sets a processing fault on the
		/// action.
		/// </summary>
		public virtual Verdict Judge(Context ctx, Action action)
		{
			// The log levels are read once per call, so message texts are only built when they
			// would be logged.
			bool loggableFiner = Logger.IsLoggable(Level.FINER);
			bool loggableFinest = Logger.IsLoggable(Level.FINEST);
			string msg = null;
			System.Text.StringBuilder mb = null;
			// With no policy store to consult, the operation is permitted rather than denied.
			if (PrpDesc == null || PrpDesc.GetPRPAccessor() == null)
			{
				if (loggableFiner)
				{
					msg = Errors.GetText("permit-because-missing-PRPAccessor");
					Logger.Log(Level.FINER, msg);
				}
				return Verdict.STD_PERMIT;
			}
			// If shelf life time is expired, refresh the policy rule walls ...
			IJList necRules, sufRules;
			lock (this)
			{
				// The refresh runs while the lock is held, so concurrent callers wait and then
				// read the fresh lists instead of refetching.
				if (JSystem.CurrentTimeMillis() > RefreshAtMillis)
				{
					try
					{
						// If this throws, RefreshAtMillis is not advanced, so the next call tries
						// again.
						RefreshPolicyForTarget();
					}
					catch (System.Exception ex)
					{
						msg = Errors.GetText("prp-refresh-exception", ex);
						// A refresh failure denies with a Client.AccessDenied fault that carries
						// the exception text.
						return new Verdict(0, ctx.SetProcessingFault(action, "Client.AccessDenied", null, msg, null));
					}
				}
				// Copying the references under the lock gives this call one consistent pair of
				// lists even if another thread refreshes later.
				necRules = NecRules;
				sufRules = SufRules;
			}
			IJIterator it = null;
			Rule rule = null;
			XPathExpression expr = null;
			string ruleDesc = null;
			bool isPermit = false;
			// OK, now, we go through necessary rules.  If any goes BAD, we disallow
			try
			{
				it = necRules.Iterator();
				while (it.HasNext())
				{
					rule = (Rule) it.Next();
					expr = rule.GetExpression().GetXPathExpression();
					if (loggableFinest)
					{
						msg = Errors.GetText("OperationJudge-checking-rule", OpDesc, rule.ValueOf());
						Logger.Log(Level.FINEST, msg);
					}
					// Each rule is an XPath expression evaluated against the message context and
					// read as a boolean.
					isPermit = ctx.Evaluate(expr, null).AsBoolean();
					if (loggableFinest)
					{
						msg = Errors.GetText("OperationJudge-vote", isPermit ?"OK" : "NOT-OK");
						Logger.Log(Level.FINEST, msg);
					}
					// The first failing necessary rule denies at once. A non-blank description is
					// appended after the verdict text, as NL, the necessary-rule text, NL, then
					// four spaces and the description.
					if (!isPermit)
					{
						msg = Errors.GetText("verdict-is", OpDesc, "DENIED");
						ruleDesc = rule.GetDescription();
						ruleDesc = ruleDesc == null ?"" : ruleDesc.Trim();
						if (!"".Equals(ruleDesc))
						{
							mb = new System.Text.StringBuilder(msg);
							StringBuilderSupport.append(mb, NL);
							StringBuilderSupport.append(mb, Errors.GetText("necessary-rule-must-be-met"));
							StringBuilderSupport.append(mb, NL);
							StringBuilderSupport.append(mb, "    ");
							StringBuilderSupport.append(mb, ruleDesc);
							msg = mb.ToString();
						}
						ctx.SetProcessingFault(action, "Client.AccessDenied", null, msg, null);
						return Verdict.STD_DENY;
					}
				}
			/*
				*  If all the necessary rules said it's a go, check out the
				*  sufficient rules.  If any of the sufficient rules say it's a
				*  go, then it's a go.  Otherwise, it's not a go.
				*/
				int ct = 0;
				// The first sufficient rule that holds permits at once. Each one that fails adds a
				// numbered line, so two failing rules described "A" and blank give "    1) A" and
				// "    2) " followed by the no-rule-description text, under a header created on
				// the first failure.
				it = sufRules.Iterator();
				while (it.HasNext())
				{
					rule = (Rule) it.Next();
					expr = rule.GetExpression().GetXPathExpression();
					ruleDesc = rule.GetDescription();
					ruleDesc = ruleDesc == null ?"" : ruleDesc.Trim();
					if (loggableFinest)
					{
						msg = Errors.GetText("OperationJudge-checking-rule", OpDesc, rule.ValueOf());
						Logger.Log(Level.FINEST, msg);
					}
					isPermit = ctx.Evaluate(expr, null).AsBoolean();
					if (loggableFinest)
					{
						msg = Errors.GetText("OperationJudge-vote", isPermit ?"OK" : "NOT-OK");
						Logger.Log(Level.FINEST, msg);
					}
					if (isPermit)
						return Verdict.STD_PERMIT;
					if (ct == 0)
					{
						mb = new System.Text.StringBuilder(NL);
						StringBuilderSupport.append(mb, Errors.GetText("one-sufficient-rule-must-be-met"));
						StringBuilderSupport.append(mb, NL);
					}
					ct++;
					if ("".Equals(ruleDesc))
						ruleDesc = Errors.GetText("no-rule-description");
					StringBuilderSupport.append(mb, "    ");
					StringBuilderSupport.append(mb, ct);
					StringBuilderSupport.append(mb, ") ");
					StringBuilderSupport.append(mb, ruleDesc);
					StringBuilderSupport.append(mb, NL);
				}
			}
			catch (XsltException ex)
			{
				// The fault names the expression that was being handled and uses the
				// PolicyStore.BadXPath code instead of Client.AccessDenied.
				msg = Errors.GetText("bad-xpath", expr);
				Logger.Log(Level.WARNING, msg);
				return new Verdict(0, ctx.SetProcessingFault(action, "PolicyStore.BadXPath", ex, msg, null));
			}
			/*
			*  Good to go if we had no rules at all at this point ...
			*/
			bool defaultIsPermit = false;
			// Reaching here means every necessary rule held and no sufficient rule did. Sufficient
			// rules present means deny. No sufficient rules but some necessary ones means permit.
			// No rules at all falls back to the descriptor's ifNoRules default.
			if (sufRules.Size() == 0)
			{
				if (necRules.Size() > 0)
				{
					defaultIsPermit = true;
				}
				else
				{
					defaultIsPermit = PrpDesc.IsDefaultPermit();
					if (!defaultIsPermit)
					{
						mb = new System.Text.StringBuilder(NL);
						StringBuilderSupport.append(mb, Errors.GetText("default-no-rules-verdict-is-deny"));
					}
				}
			}
			if (!defaultIsPermit)
			{
				// The builder is non-null on every path that reaches here, either from the
				// sufficient-rule loop or from the no-rules branch. The verdict line is placed in
				// front of the collected reasons.
				StringBuilderSupport.insert(mb, 0, Errors.GetText("verdict-is", OpDesc, "DENIED"));
				ctx.SetProcessingFault(action, "Client.AccessDenied", null, mb.ToString(), null);
				return Verdict.STD_DENY;
			}
			return Verdict.STD_PERMIT;
		}
		/**
		* This refreshes the prpAccessor policy for the target
		*/
		private void RefreshPolicyForTarget()
		{
			// The target is built from the service string, the operation name and the phase code.
			// The accessor's cache is cleared before the query.
			string webServiceName = OpDesc.GetPolicyTargetServiceString();
			string operationName = OpDesc.GetName();
			int messageContext = PhaseAsInt(OpDesc.GetPhase());
			PRPAccessor prpAccessor = PrpDesc.GetPRPAccessor();
			prpAccessor.ClearCache();
			Target target = prpAccessor.NewTarget(webServiceName, operationName, messageContext);
			PRPResult prpResult = prpAccessor.GetMatchingPolicies(target);
			// On a non-OK status nothing has changed yet: the lists and timestamps keep their old
			// values, and Judge turns the exception into a deny.
			if (prpResult.GetStatus() != BrileRix.Security.PRP.PRPStatus_Constants.OK)
			{
				string msg = Errors.GetText("prp-fetch-policy-error");
				Logger.Log(Level.SEVERE, msg);
				throw new ActionException(msg);
			}
			// The deadline counts from this moment, which comes after the policies have been
			// fetched.
			long currTime = JSystem.CurrentTimeMillis();
			NecRules = new JArrayList();
			SufRules = new JArrayList();
			IJIterator polIter, ruleIter;
			Policy policy;
			Rule rule;
			// Rules from all returned policies are pooled in result order. Any rule that is not
			// necessary counts as sufficient.
			for (polIter = prpResult.Iterator(); polIter.HasNext(); )
			{
				policy = (Policy) polIter.Next();
				for (ruleIter = policy.GetRuleList().Iterator(); ruleIter.HasNext(); )
				{
					rule = (Rule) ruleIter.Next();
					if (rule.IsNecessary())
					{
						NecRules.Add(rule);
					}
					else
					{
						SufRules.Add(rule);
					}
				}
			}
			if (Logger.IsLoggable(Level.FINER))
			{
				// Elapsed is measured from the previous deadline, not from the previous fetch. On
				// the first refresh it equals the current time, because RefreshAtMillis is still
				// 0.
				JLong elapsedLong = new JLong(currTime - RefreshAtMillis);
				BrileRix.Framework.Lang.JInteger prpSize = new BrileRix.Framework.Lang.JInteger(prpResult.Size());
				BrileRix.Framework.Lang.JInteger necSize = new BrileRix.Framework.Lang.JInteger(NecRules.Size());
				BrileRix.Framework.Lang.JInteger sufSize = new BrileRix.Framework.Lang.JInteger(SufRules.Size());
				JDate nowDate = new JDate(currTime);
				JDate prevDate = new JDate(PrevGotPolicyAtMillis);
				Logger.Log(Level.FINER, Errors.GetText("OperationJudge-refresh-policy-stats", OpDesc, elapsedLong, nowDate, prevDate, prpSize, necSize, sufSize));
			}
			PrevGotPolicyAtMillis = currTime;
			// For example, a fetch at 1000000 with a 30000 ms shelf life means the next refresh
			// comes on the first call after 1030000.
			RefreshAtMillis = currTime + PolicyShelfLifeMillis;
		}
		/// <summary>
		/// Maps "input" to 1, "output" to 2 and "fault" to 4. The match is case-sensitive, and any
		/// other value, null included, gives -1.
		/// </summary>
		private int PhaseAsInt(string phase)
		{
			int messageContext = - 1;
			if ("input".Equals(phase))
			{
				messageContext = 1;
			}
			else if ("output".Equals(phase))
			{
				messageContext = 2;
			}
			else if ("fault".Equals(phase))
			{
				messageContext = 4;
			}
			return messageContext;
		}
		static OperationJudge()
		{
			// The line separator comes from the system property and is used between lines of deny
			// messages.
			NL = JSystem.GetProperty("line.separator");
			CLASS_NAME = Package.NAME + ".OperationJudge";
			Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
			Errors = Package.Errors;
		}
	}
}
