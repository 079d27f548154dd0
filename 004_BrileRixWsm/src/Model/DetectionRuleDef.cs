/*
 * Defines a detection rule: a computed context property whose expression comes from a condition
 * element, with terminator, disabled and ECMAScript flags, an optional timer and the name of an
 * exception template, which PopulateDocument writes back out. ParseCondition builds the rule from
 * XML and returns a TriggerRuleDef when a context definition is given. CreateExtraProperties looks
 * up the named exception template and runs its notification text and each e-mail set's detail text
 * through ExpandCustomMessage, with this rule as the callback. EvaluateProperty gathers every
 * referenced name so the application can find or create those properties.
 */
using System.Xml;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.System_Mappings;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using obj=System.Object;
using str=System.String;
using XmlMap=BrileRix.System_Mappings.Xml_Mappings;

namespace BrileRix.Wsm.Model
{
    using DOM = BrileRix.Xmlaccess.Xml.DOM;
    [System.Serializable]
	public class DetectionRuleDef:ComputedContextPropertyDef, CustomMessageCallback
	{
		public virtual bool IsDisabled()
		{
			return MIsDisabled;
		}
		virtual public void  SetDisabled(bool value)
		{
			MIsDisabled = value;
		}
		public DetectionRuleDef(string name, string expression) : base(name, expression)
		{
			MGenerated = false;
		}
		
		/* 
		 * Implementation of the ContextPropertyDef base class.
		 */
		
		public  override int GetPropertyType()
		{
			return 4;
		}
		
		protected internal override void CreateExtraProperties()
		{
			
			/*
			* One of my ExceptionTemplates may have a custom dynamic
			* message and my consumer may have had to automatically
			* create properties to support it.  I need to ask him to
			* create those now, i.e. after all of his peers have been
			* put in place.
			*/
			ExceptionTemplate et = AppDef.FindExceptionHandler(MExcTemplName);
			if (et != null)
			{
				NotificationDef notifDef = et.GetNotification();
				// Filled by EvaluateProperty during expansion; the expanded text is thrown away
				// and only the collected names are used.
				JArrayList props = new JArrayList();
				
				
				/*
				* Process the custom message bodies in-situ.
				*/
				if (notifDef != null)
				{
					string msg = notifDef.GetText();
					if (msg != null)
					{
						ExpandCustomMessage(msg, this, props);
					}
					JArrayList rules = notifDef.GetEmailSets();
					if (rules != null)
					{
						for (int i = 0, n = rules.Size(); i < n; i++)
						{
							EmailSet es = (EmailSet) rules.Get(i);
							msg = es.GetDetailText();
							// A null detail text is harmless here, because ExpandCustomMessage
							// returns an empty string without calling the callback.
							ExpandCustomMessage(msg, this, props);
						}
					}
				}
				/*
				* Now create any additional properties.
				*/
				for (int i = 0, n = props.Size(); i < n; i++)
				{
					string propName = (string) props.Get(i);
					// Names are not de-duplicated, so a property referenced in two messages is
					// looked up once for each reference.
					ContextPropertyDef cpDef = AppDef.FindOrCreateProperty(propName, BInDeclareDependencies);
				}
			}
		}
		
		public static DetectionRuleDef ParseCondition(XmlElement ecElement, DocumentInstance di, int serial, ContextDef cDef)
		{
			XPathExpression xpath = XPathExpressionFactory.Create("exm:expression", ExceptionManager.SNsm);
			string description = DOM.GetAttr(ecElement, null, "description");
			string terminator = DOM.GetAttr(ecElement, null, "terminator");
			string disabled = DOM.GetAttr(ecElement, null, "disabled");
			string exceptionTemplate = DOM.GetAttr(ecElement, null, "exceptionTemplate");
			string customMessage = DOM.GetAttr(ecElement, null, "message");
			string timeout = DOM.GetAttr(ecElement, null, "timeout");
			string timeoutUnits = DOM.GetAttr(ecElement, null, "timeout-units");
			string generatedName = DOM.GetAttr(ecElement, null, "generatedName");
			
			if (generatedName == null)
			{
				// Without a generatedName attribute the name comes from the serial; serial 3, for
				// example, gives drule-generated-name3.
				generatedName = "drule-generated-name" + Support.ToString(Framework.Lang.JInteger.ToString(serial));
			}
			
			// Only the first exm:expression child of the condition is used, and its trimmed text
			// becomes the rule expression.
			XmlElement exprElement = (XmlElement) di.Evaluate(xpath, ecElement).AsNodeSet().NextNode();
			string ecmascript = DOM.GetAttr(exprElement, null, "ecmascript");
			string expression = DOM.GetTrimmedText(exprElement);
			
			// A null cDef gives a plain DetectionRuleDef; otherwise a TriggerRuleDef that also
			// receives the custom message and template name.
			DetectionRuleDef drd = (cDef == null)?new DetectionRuleDef(generatedName, expression):new TriggerRuleDef(generatedName, expression, cDef, customMessage, exceptionTemplate);
			
			if (drd is TriggerRuleDef)
			{
				TriggerRuleDef trd = (TriggerRuleDef) drd;
				
				string displayExpression = DOM.GetAttr(ecElement, null, "displayExpression");
				string derivedExpression = DOM.GetAttr(ecElement, null, "derivedExpression");
				string endingMessage = DOM.GetAttr(ecElement, null, "endingMessage");
				
				trd.SetDisplayExpression(displayExpression);
				trd.SetDerivedExpression(derivedExpression);
				trd.SetEndingMessage(endingMessage);
				
				string simple = DOM.GetAttr(ecElement, null, "isSimple");
				// Only the exact string true sets isSimple; a missing attribute or any other
				// value, such as TRUE, gives false. Terminator, disabled and ecmascript follow the
				// same rule below.
				if (simple == null || (!simple.Equals("true")))
				{
					trd.SetIsSimple(false);
				}
				else
				{
					trd.SetIsSimple(true);
				}
			}
			
			if (timeout != null)
			{
				// If the timeout cannot be parsed, the error is logged and the duration falls back
				// to 1 in the given units; the timer is still created and named after the rule
				// with Timer appended.
				long lTimeout = 1;
				try
				{
					lTimeout = Framework.Lang.JLong.ParseLong(timeout);
				}
				catch (System.FormatException)
				{
					Lgr.Severe("condition timer duration value is invalid: " + Support.ToString(timeout));
				}
				TimerPropertyDef timer = new TimerPropertyDef(Support.ToString(generatedName) + "Timer");
				timer.SetDuration(lTimeout, timeoutUnits);
				drd.SetTimer(timer);
			}
			
			bool terminate = false;
			if (terminator != null && terminator.Equals("true"))
			{
				terminate = true;
			}

            Lgr.Finer("  Expression='" + Support.ToString(expression) + "'");

			drd.SetDescription(description);
            drd.SetTerminator(terminate);
			drd.SetDisabled(disabled != null && disabled.Equals("true"));
			drd.SetExpression(expression);
			if (ecmascript != null && ecmascript.Equals("true"))
			{
				drd.SetECMAScript(true);
			}
			drd.SetBuiltIn(true);
			drd.SetExceptionTemplate(exceptionTemplate);
			return drd;
		}
		
		public virtual void SetTimer(TimerPropertyDef timer)
		{
			MTimer = timer;
		}
		
		public virtual bool IsGenerated()
		{
			return MGenerated;
		}
		
		public virtual void  SetGenerated(bool generated)
		{
			MGenerated = generated;
		}
		
		public virtual TimerPropertyDef GetTimer()
		{
			return MTimer;
		}
		
		public virtual string GetExcTemplName()
		{
			return MExcTemplName;
		}
		
		virtual public void SetExceptionTemplate(System.String value)
		{
			MExcTemplName = value;
		}
		
		public virtual str GetWhenFalse()
		{
			return null;
		}

        /* <condition description="" terminator="" possibleException="true" exceptionTemplate="" exceptionType="ECMAScriptException" >
				<expression ecmascript="true">
					<![CDATA[
						[userLogging/aggregate/percentSlow] >= 75 && [userLogging/aggregate/opCount] >=10 && [userLogging/ws/none/operation/none/opCount] >= 10
    				]]>
				</expression>
           </condition>
        */
        public override XmlElement PopulateDocument(XmlDocument doc, XmlNode parent)
        {
            XmlElement conditionElement = XmlMap.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "condition");
            XmlMap.XmlElement.setAttribute(conditionElement, "description", Description);
            // The flags are written as true or false, and ParseCondition accepts only the exact
            // string true, so they read back unchanged.
            XmlMap.XmlElement.setAttribute(conditionElement, "terminator", BIsTerminator ? "true" : "false");
            XmlMap.XmlElement.setAttribute(conditionElement, "disabled", MIsDisabled ? "true" : "false");
            XmlMap.XmlElement.setAttribute(conditionElement, "exceptionTemplate", MExcTemplName);
            if (MTimer != null)
            {
                // The duration is written in its own units next to the unit name, matching the
                // timeout and timeout-units attributes ParseCondition reads.
                XmlMap.XmlElement.setAttribute(conditionElement, "timeout", Framework.Lang.JLong.ToString(MTimer.GetDurationInUnits()));
                XmlMap.XmlElement.setAttribute(conditionElement, "timeout-units", TimerPropertyDef.GetUnitsByValue(MTimer.GetTimeoutUnits()));
            }
            XmlMap.XmlNode.appendChild(parent, doc.CreateTextNode("\n"));
            XmlMap.XmlNode.appendChild(parent, conditionElement);
            
            XmlElement expressionElement = XmlMap.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "expression");
            
            if (IsECMAScript())
            {
                XmlMap.XmlElement.setAttribute(expressionElement, "ecmascript", "true");
            }
            XmlMap.XmlNode.appendChild(conditionElement, doc.CreateTextNode("\n"));
            XmlMap.XmlNode.appendChild(conditionElement, expressionElement);
            // A CDATA section keeps characters such as < and & in the expression from needing
            // escapes.
            XmlCDataSection cdata = doc.CreateCDataSection(Expression);
            XmlMap.XmlNode.appendChild(expressionElement, cdata);
            
			return conditionElement;
        }

		/*
		* This is part of the CustomMessageCallback interface.  It supports
		* the ability to replace a dollar-notation with a true-blue XPath
		* expression.
		*/
		public virtual string EvaluateProperty(string propertyName, object obj)
		{
			// obj must be the JArrayList given to ExpandCustomMessage; each name is recorded and
			// replaced by itself in square brackets, so $rate becomes [rate].
			JArrayList props = (JArrayList) obj;
			props.Add(propertyName);
			return "[" + Support.ToString(propertyName) + "]";
		}
		
		public static string ExpandCustomMessage(string s, CustomMessageCallback cb, object obj)
		{
			if (s == null)
			{
				return "";
			}
			System.Text.StringBuilder t = new System.Text.StringBuilder(2 * s.Length);
			int i = 0;
			int n = s.Length;
			// Scans s once, copying ordinary characters and replacing each $name reference with
			// whatever the callback returns.
			while (i < n)
			{
				char c = s[i++];
				if (c != '$')
				{
					BrileRix.System_Mappings.StringBuilder.append(t, c);
					continue ;
				}
				// A $ as the last character is dropped.
				if (i >= n)
				{
					continue ;
				}
				c = s[i++];
				if (c == '$')
				{
					BrileRix.System_Mappings.StringBuilder.append(t, c);
					continue ;
				}
				// A $ followed by anything but a letter or underscore is copied as is, so $5 stays
				// $5.
				if (!(char.IsLetter(c) || c == '_'))
				{
					BrileRix.System_Mappings.StringBuilder.append(t, '$');
					BrileRix.System_Mappings.StringBuilder.append(t, c);
					continue ;
				}

				int i0 = i - 1;
				int i1 = i0;
				while (i < n)
				{
					c = s[i];
					if (!char.IsLetter(c) && !char.IsDigit(c) && c != '_' && c != '.')
					{
						break;
					}
					i1 = i;
					i++;
				}
				// i1 is the last name character, so the substring ends one past it; a trailing dot
				// is removed and written after the replacement, so 'cost $total.' becomes 'cost
				// [total].' with EvaluateProperty.
				string propName = Framework.Lang.StringSupport.Substring(s, i0, (i1 + 1));
				bool trailingDot = false;
				if (propName.EndsWith("."))
				{
					trailingDot = true;
					propName = Framework.Lang.StringSupport.Substring(propName, 0, propName.Length - 1);
				}
				
				BrileRix.System_Mappings.StringBuilder.append(t, cb.EvaluateProperty(propName, obj));
				if (trailingDot)
				{
					BrileRix.System_Mappings.StringBuilder.append(t, '.');
				}
			}
			return t.ToString();
		}
		
		public virtual bool IsTerminator()
		{
			return BIsTerminator;
		}
		public virtual void SetTerminator(bool value)
		{
			BIsTerminator = value;
		}
		
		private bool BIsTerminator;
		
		
		private string MExcTemplName;
		private TimerPropertyDef MTimer;
		
		private bool MGenerated;
		
		private bool MIsDisabled;
		
		private static Logger Lgr;
		
		static DetectionRuleDef()
		{
			{
				Lgr = Logger.GetLogger("com.brilerix.wsm.model.DetectionRuleDef");
			}
		}
	}
}
