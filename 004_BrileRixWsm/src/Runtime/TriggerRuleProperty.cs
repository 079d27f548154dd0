namespace BrileRix.Wsm.Runtime
{
	using BrileRix.Util.Expression;
	using BrileRix.Wsm.Model;
	using System;

	/// <summary>Encapsulates all state needed to create and evaluate a rule.
	/// 1<bold>Create</bold>  if an exception instance needs to be created,
	/// the instance is created and given to the application instance for dispatching
	/// 2<bold>Update</bold> if an exception already exists, update the instance
	/// to reflect the new reevaluated state of the rule
	/// </summary>
	public class TriggerRuleProperty : DetectionRuleProperty
	{
		/// <summary>TriggerRuleProperty constructor.</summary>
		/// <param name="_app">specifies Application</param>
		/// <param name="_cpDef">specifies contextPropertyDef</param>
		public TriggerRuleProperty( Application _app, ContextPropertyDef _cpDef ) : base( _app, _cpDef )
		{
			SetOpOverload( new TriggerRuleProperty.OpOverload( this ) );
		}

		/// <summary>Construct an implementation-specific ExceptionInstance object, carrying
		/// the trigger delay of the rule's timer (0 if the rule has no timer).
		/// </summary>
		protected internal override ExceptionInstance CreateExceptionInstance()
		{
			TriggerRuleDef trDef = ( TriggerRuleDef )CpDef;
			TimerPropertyDef tpDef = trDef.GetTimer();
			// A rule with no timer gives a delay of 0, which marks no trigger delay.
			long tmout = ( tpDef == null ) ? 0L : tpDef.GetDurationMsec();

			return new TriggeredExcInstance( tmout, trDef.GetFullName() );
		}

		/// <summary>This overrides the ComputedContextProperty version
		/// so that we can catch variables created for exception rules.
		///
		/// Check if a variable of the given name exists for this rule.
		/// </summary>
		public override bool VarExists( String name )
		{
			TriggerRuleDef trDef = ( TriggerRuleDef )CpDef;
			return trDef.VarExists( name );
		}

		/// <summary>This overrides the ComputedContextProperty version
		/// so that we can catch variables created for exception rules.
		///
		/// Resolves the variable to the value of the property of that name
		/// in the context of this rule.
		/// </summary>
		public override OperandToken VarValue( OperandToken t )
		{
			String name = t.GetAsString();
			TriggerRuleDef trDef = ( TriggerRuleDef )CpDef;
			ContextPropertyDef ccpDef = ( ContextPropertyDef )trDef.GetContextDef().FindProperty( name );

			ContextProperty ccp = null;
			if ( ccpDef != null )
			{
				// A name that the context does not define resolves to a null property, which
				// MakeOperandToken is given as is.
				ccp = App.GetContextProperty( ccpDef.GetQualifiedName() );
			}
			return MakeOperandToken( ccp, t.GetColumn() );
		}

		internal class OpOverload : OpOverloadCallBackImpl
		{
			/// <summary>Operand type of a thrown exception</summary>
			private const int EXCEPTION_TYPE = 5;
			/// <summary>Operand type of a boolean result</summary>
			private const int BOOLEAN_TYPE = 7;
			/// <summary>Operator type of the logical "and"</summary>
			private const int LOGICAL_AND = 20;

			internal TriggerRuleProperty MProperty;

			public OpOverload( TriggerRuleProperty property )
			{
				MProperty = property;
			}

			/// <summary>implement a unary op; this can be called if there is no token value
			/// passed in.
			/// </summary>
			public override OperandToken UnaryOpValue( OperatorToken t, OperandToken arg1 )
			{
				if ( arg1.GetOperandType() == EXCEPTION_TYPE )
				{
					// check the exception, any unary op with True
					return new OperandToken( t.GetColumn(), EXCEPTION_TYPE, true );
				}
				else
					return base.UnaryOpValue( t, arg1 );
			}

			/// <summary>implement a binary op that has to be comput3ed anew (ie not the lazy
			/// version).
			/// </summary>
			public override OperandToken BinaryOpValue( OperatorToken t, OperandToken arg1, OperandToken arg2 )
			{
				OperandToken retOperand = null;

				if ( t.GetOperator().Type == LOGICAL_AND )
				{
					// "and" gives an exception only when both sides are exceptions. If only one
					// side is an exception, it is turned into a boolean and combined.
					if ( ( arg1.GetOperandType() == EXCEPTION_TYPE ) && ( arg2.GetOperandType() == EXCEPTION_TYPE ) )
					{
						// both are thrown exceptions
						retOperand = new OperandToken( arg1.GetColumn(), EXCEPTION_TYPE, true );
					}
					else
					{
						bool b2 = arg2.GetAsBoolean();
						bool b1 = arg1.GetAsBoolean();
						retOperand = new OperandToken( arg1.GetColumn(), BOOLEAN_TYPE, b2 && b1 );
					}
				}
				else
				{
					if ( ( arg1.GetOperandType() != EXCEPTION_TYPE ) && ( arg2.GetOperandType() != EXCEPTION_TYPE ) )
					{
						//both are real, do the default lazy op
						retOperand = base.BinaryOpValue( t, arg1, arg2 );
					}
					else
					{
						// else at least one is an exception, dont check the fnargs
						retOperand = new OperandToken( arg1.GetColumn(), EXCEPTION_TYPE, true );
					}
				}
				return retOperand;
			}
		}
	}
}
