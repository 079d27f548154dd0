using BrileRix.Util.Text.Parse;
using BrileRix.Framework.Util;

namespace BrileRix.Util.Expression
{
	//#[INFO] Callback to process function calls and variable lookups

	public interface CallBack
	{ 
	  /// <summary>
	  /// Supplies the value of a variable operand.
	  /// </summary>
	  OperandToken	    VarValue( OperandToken t );
	  /// <summary>
	  /// Supplies the result of a function call given its evaluated arguments.
	  /// </summary>
	  OperandToken	    FuncValue( OperandToken t, JArrayList args );

	  bool		    VarExists( string name );
	  bool		    FuncExists( string name );
	}

	//#[INFO] Callback to provide a more user friendly plugin mechanism
	//#[INFO] for all the operators.  It overrides null CallBack values.

	public interface OperatorOverloadingCallBack
	{
	  /// <summary>
	  /// Gives operator results; per the note above, it overrides null CallBack values.
	  /// </summary>
	  OperandToken	    UnaryOpValue( OperatorToken t, OperandToken arg1 );
	  OperandToken	    BinaryOpValue( OperatorToken t, OperandToken arg1, OperandToken arg2 );
	  OperandToken	    TrinaryOpValue( OperatorToken t, OperandToken condition, OperandToken trueCond, OperandToken falseCond );
	}

	//#[INFO] Callback to allow the expression to specialize the serialized output

	public interface TranslationCallBack
	{
	  
	  // Operands

	  string	    VarValue( OperandToken t );
	  /// <summary>
	  /// Each method gives the serialized text for one kind of operand.
	  /// </summary>
	  string	    StrValue( OperandToken t );
	  string	    NumValue( OperandToken t );
	  string	    BoolValue( OperandToken t );
	  string	    ObjValue( OperandToken t );

	  string	    UndefinedValue( OperandToken t );
	  string	    NoValue( OperandToken t );
	  /// <summary>
	  /// Arguments are already translated into their output text.
	  /// </summary>
	  string	    FuncValue( OperandToken t, IJList processedArgs );

	  // Operators
	  
	  string	    UnaryOpValue( OperatorToken t, string arg );
	  /// <summary>
	  /// Operands arrive as already translated text and are combined into the operator's output.
	  /// </summary>
	  string	    BinaryOpValue( OperatorToken t, string arg1, string arg2 );
	  string	    TrinaryOpValue( OperatorToken t, string arg1, string arg2, string arg3 );
	}
}
