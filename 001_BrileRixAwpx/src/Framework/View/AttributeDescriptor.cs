using System;
using System.Reflection;
using BrileRix.Awpx.Framework.Common;
using BrileRix.Awpx.Utils;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Util;

namespace BrileRix.Awpx.Framework.View
{
	/// <summary>This class models a Tag Library attribute descriptor.</summary>
	public class AttributeDescriptor
	{
		/// <summary>The name of this attribute.</summary>
		private System.String Name;
		/// <summary>The target namespace of this attribute.</summary>
		private System.String Tns;
		/// <summary>The type of this attribute.</summary>
		private System.String Type;
		/// <summary>Does the value represent an expression?</summary>
		private bool IsExpr;
		/// <summary>Is this configuration attribute required?</summary>
		private bool Required;
		/// <summary>
		/// Resolved once on first use and then reused, so every handler passed in later is assumed
		/// to be of the same class as the first one.
		/// </summary>
		private System.Reflection.MethodInfo SetMethod;
		private System.String MethodName;
		private TagDescriptor Td;

		public AttributeDescriptor(TagDescriptor _td)
		{
			Td = _td;
		}

		public virtual TagDescriptor GetTagDescriptor()
		{
			return Td;
		}

		/// <summary>Gets the name of this attribute.</summary>
		public virtual System.String GetName()
		{
			return Name;
		}

		/// <summary>Sets the name of this attribute.</summary>
		public virtual void SetName(System.String value)
		{
			Name = value;
		}

		/// <summary>Returns whether or not this attribute is an expression</summary>
		public virtual bool GetIsExpression()
		{
			return IsExpr;
		}

		/// <summary>Sets whether this attribute is an expression</summary>
		public virtual void SetIsExpression(bool value)
		{
			IsExpr = value;
		}

		/// <summary>Gets the targetNamespace of this attribute.</summary>
		public virtual System.String GetTargetNamespace()
		{
			return Tns;
		}

		/// <summary>Sets the targetNamespace of this attribute.</summary>
		public virtual void SetTargetNamespace(System.String value)
		{
			Tns = value;
		}

		/// <summary>Gets the type of this attribute.</summary>
		public virtual System.String getType()
		{
			return Type;
		}

		/// <summary>Sets the type of this attribute.</summary>
		public virtual void SetType(System.String value)
		{
			Type = value;
		}

		/// <summary>Determines if this attribute is required.</summary>
		public virtual bool IsRequired()
		{
			return Required;
		}

		/// <summary>Sets whether or not this attribute is required.</summary>
		public virtual void SetRequired(bool value)
		{
			Required = value;
		}

		/// <summary>Sets the value of a configuration property for a given tag handler.</summary>
		/// <param name="pageContext">the page context.</param>
		/// <param name="th">the tag handler whose property we want to set.</param>
		/// <param name="value">the value.</param>
		public virtual void SetHandlerProperty(PageContext pageContext, TagHandler th, System.String value)
		{
			BrileRix.Logging.Logger _Logger = BrileRix.Awpx.Utils.AwpxLoggerUtil.GetRenderLogger(pageContext.GetRequestContext().GetApplicationId());
			// Reflection failures from a missing or inaccessible setter are only logged below; a
			// failure inside the setter itself is rethrown as TagEngineException.
			try
			{
				/* START Calculate value & type to set. */
				System.Object attributeValue = null;
				
				/* the class expected by the SetXxxx method */
				System.Type setMethodArgumentClass = null;
				
				/* the class to evaluate */
				System.Type evaluationClass = null;
				
				/* the expression, if any */
				System.String expr = null;
				
				/* the expression length */
				System.Int32 exprLength = value.Length;
				
				/* is the value an expression evaluated by AWPX? */
				if (exprLength > 1 && value[0] == '@')
				{
					//expr inline, ie., attr=@epr
					expr = BrileRix.System_Mappings.String.substring(value, 1);
				}
				else if (exprLength > 2 && value[0] == '`' && value[exprLength - 1] == '`')
				{
					//expr quoted, ie., attr=`expr`
					expr = BrileRix.Framework.Lang.StringSupport.Substring(value, 1, exprLength - 1);
					// test for case where expr = ``
					if (expr.IndexOf('`') != - 1)
					{
						expr = null;
						value = pageContext.EvaluateAttributeExpression(this, value);
					}
				}
					//
					// if there is anywhere an embedded ``,
					// we assume that there is an expression.  If there are
					// multiple expressions in a value string, we are obliged to
					// treat the whole thing as a string, since we don't know
					// the eval type (may be String).
				else if (value.IndexOf('`') != - 1)
				{
					value = pageContext.EvaluateAttributeExpression(this, value);
				}
					//
					// the above test can't distinguish between embedded expressions
					// and inert wildcards, so the flag IsExpr marks an expression.
					//
				else if (IsExpr)
				{
					expr = value;
				}
				
				/* calculate the attribute's type */
				
				if (BrileRix.Framework.Lang.StringSupport.EqualsIgnoreCase(Type, "string"))
				{
					setMethodArgumentClass = typeof(System.String);
					evaluationClass = typeof(System.String);
				}
				else if (Type.Equals("boolean"))
				{
					setMethodArgumentClass = typeof(System.Boolean);
					evaluationClass = typeof(BrileRix.Framework.Lang.JBoolean);
				}
				else if (Type.Equals("Boolean"))
				{
					setMethodArgumentClass = typeof(BrileRix.Framework.Lang.JBoolean);
					evaluationClass = typeof(BrileRix.Framework.Lang.JBoolean);
				}
				else if (Type.Equals("int"))
				{
					setMethodArgumentClass = typeof(System.Int32);
					evaluationClass = typeof(BrileRix.Framework.Lang.JInteger);
				}
				else if (Type.Equals("Integer"))
				{
					setMethodArgumentClass = typeof(BrileRix.Framework.Lang.JInteger);
					evaluationClass = typeof(BrileRix.Framework.Lang.JInteger);
				}
				else if (Type.Equals("double"))
				{
					setMethodArgumentClass = typeof(System.Double);
					evaluationClass = typeof(BrileRix.Framework.Lang.JDouble);
				}
				else if (Type.Equals("Double"))
				{
					setMethodArgumentClass = typeof(BrileRix.Framework.Lang.JDouble);
					evaluationClass = typeof(BrileRix.Framework.Lang.JDouble);
				}
				else if (BrileRix.Framework.Lang.StringSupport.EqualsIgnoreCase(Type, "Object"))
				{
					/* Polymorphic attributes: attribute can be any object produced by an expression, including null if the
					expression is null valued */
					setMethodArgumentClass = typeof(System.Object);
					evaluationClass = typeof(System.Object);
				}
				else
					throw new TagEngineException(null,"Attribute '" + BrileRix.Framework.Support.ToString(Name) + "' has an invalid type ('" + BrileRix.Framework.Support.ToString(Type) + "')");
				/* END Calculate value & type to set. */
				
				if (SetMethod == null)
				{
					// A setter name is built from the attribute name, for example "maxRows" gives
					// "setMaxRows"; an empty Name would make the Substring call fail.
					System.Type[] parameterTypes = new System.Type[]{setMethodArgumentClass};
					MethodName = "set" + BrileRix.Framework.Support.ToString(BrileRix.Framework.Lang.StringSupport.Substring(Name, 0, 1).ToUpper()) + BrileRix.Framework.Support.ToString(BrileRix.System_Mappings.String.substring(Name, 1));
					SetMethod = BrileRix.Framework.Lang.ReflectionSupport.GetMethod(th.GetType(), MethodName, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public, null, System.Reflection.CallingConventions.Any, parameterTypes, null);
				}
				
				/* calculate the attribute value object */
				
				if (expr != null)
				{
					if (((System.Object) evaluationClass == (System.Object) typeof(System.String)))
					{
						attributeValue = pageContext.EvaluateStringExpression(this, expr);
					}
					else if (((System.Object) evaluationClass == (System.Object) typeof(BrileRix.Framework.Lang.JBoolean)))
					{
						attributeValue = pageContext.EvaluateBooleanExpression(this, expr);
					}
					else if (((System.Object) evaluationClass == (System.Object) typeof(BrileRix.Framework.Lang.JInteger)))
					{
						attributeValue = pageContext.EvaluateIntegerExpression(this, expr);
					}
					else if (((System.Object) evaluationClass == (System.Object) typeof(BrileRix.Framework.Lang.JDouble)))
					{
						attributeValue = pageContext.EvaluateDoubleExpression(this, expr);
					}
					else if (((System.Object) evaluationClass == (System.Object) typeof(System.Object)))
					{
						attributeValue = pageContext.EvaluateObjectExpression(this, expr);
					}
					// The evaluator's null marker becomes a real null, so the setter receives null
					// for a null-valued expression.
					if (attributeValue == BrileRix.Awpx.Framework.Common.NullObject.NULL)
					{
						/* Evaluated to null, must clear attribute from member variable */
						attributeValue = null;
					}
				}
				else
				{
					if (((System.Object) evaluationClass == (System.Object) typeof(System.String)))
					{
						attributeValue = value;
					}
					else if (((System.Object) evaluationClass == (System.Object) typeof(BrileRix.Framework.Lang.JBoolean)))
					{
						// Only the exact string "true" counts as true; "TRUE", "yes" or "1" all
						// become false.
						if (value.Equals("true"))
							attributeValue = BrileRix.Framework.Lang.JBoolean.TRUE;
						else
							attributeValue = BrileRix.Framework.Lang.JBoolean.FALSE;
					}
					else if (((System.Object) evaluationClass == (System.Object) typeof(BrileRix.Framework.Lang.JInteger)))
					{
						try
						{
							// Literal numbers that do not parse are reported with the attribute
							// name and value instead of a raw FormatException.
							attributeValue = new BrileRix.Framework.Lang.JInteger(BrileRix.Framework.Lang.JInteger.ParseInt(value));
						}
						catch (System.FormatException)
						{
							throw new TagEngineException("Attribute '" + BrileRix.Framework.Support.ToString(Name) + "' has an invalid value ('" + BrileRix.Framework.Support.ToString(value) + "'); it must be an integer");
						}
					}
					else if (((System.Object) evaluationClass == (System.Object) typeof(BrileRix.Framework.Lang.JDouble)))
					{
						try
						{
							attributeValue = new BrileRix.Framework.Lang.JDouble(BrileRix.Framework.Lang.JDouble.ParseDouble(value));
						}
						catch (System.FormatException)
						{
							throw new TagEngineException("Attribute '" + BrileRix.Framework.Support.ToString(Name) + "' has an invalid value ('" + BrileRix.Framework.Support.ToString(value) + "'); it must be a double");
						}
					}
					else if (((System.Object) evaluationClass == (System.Object) typeof(System.Object)))
					{
						/* Arbitrary object attributes must be expression values */
						throw new TagEngineException("Attribute '" + BrileRix.Framework.Support.ToString(Name) + "' requires an expression");
					}
				}
				
				// Primitive setters need boxed .NET values; a null from an expression on a
				// primitive-typed attribute is passed through as is.
				if (ObjectUtil.IsDotNet() && attributeValue != null)
				{
					/* Primitive argument types need boxed .NET values for reflection. */
					if (((System.Object) setMethodArgumentClass == (System.Object) typeof(System.Boolean)))
					{
						attributeValue = PlatformObjectUtil.Box(((BrileRix.Framework.Lang.JBoolean) attributeValue).BooleanValue());
					}
					else if (((System.Object) setMethodArgumentClass == (System.Object) typeof(System.Int32)))
					{
						attributeValue = PlatformObjectUtil.Box(((BrileRix.Framework.Lang.JNumber) ((BrileRix.Framework.Lang.JInteger) attributeValue)).IntValue());
					}
					else if (((System.Object) setMethodArgumentClass == (System.Object) typeof(System.Double)))
					{
						attributeValue = PlatformObjectUtil.Box(((BrileRix.Framework.Lang.JNumber) ((BrileRix.Framework.Lang.JDouble) attributeValue)).DoubleValue());
					}
				}
				
				System.Object[] argv = new System.Object[]{attributeValue};
				BrileRix.Framework.Lang.ReflectionSupport.Invoke(SetMethod, th, argv);
			}
			catch (BrileRix.Framework.Lang.JNoSuchMethodException)
			{
				// A missing setter is only a warning, so the attribute is silently ignored for
				// this handler.
				_Logger.Warning("Class '" + BrileRix.Framework.Support.ToString(th.GetType().FullName) + "' has no '" + BrileRix.Framework.Support.ToString(MethodName) + "' method.");
			}
			catch (System.MemberAccessException)
			{
				_Logger.Warning("IllegalAccessException executing method '" + BrileRix.Framework.Support.ToString(MethodName) + "' of Tag Class '" + BrileRix.Framework.Support.ToString(th.GetType().FullName) + "'");
			}
			catch (System.Reflection.TargetInvocationException ex)
			{
				// An exception thrown by the setter itself is wrapped and propagates to the page.
				throw new TagEngineException(ex);
			}
		}
	}
}
