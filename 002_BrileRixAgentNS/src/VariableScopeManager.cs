#region Using Statements

using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework.Util;

#endregion

namespace BrileRix.AgentNS {

/// <summary>
/// 
/// The VariableScopeManager class maintains a stack of named variable scopes.
/// The trace executes within the aura of a global variable scope. Each
/// transaction may, in addition, execute within the aura of a named
/// "transient variable scope" created, and variableset, by a VariableSetGroup.
/// A transient variable scope has the same lifetime as a transaction.
/// A transient variable scope may call itself reentrantly, i.e., a fault handler
/// may branch into itself, leading to the creation of a nested variable scope.
///
/// When an action or group, for example, executes and creates some variables,
/// it registers that fact with the scope manager, causing a new variable scope
/// to be created.
///
/// A variable scope has the following properties:
///   o it supports a database of variable name/value pairs, which can be
///     read and written
///   o it is hierarchical, allowing scopes to know about their parents
///   o it is named, allowing scopes to be uniquely identified
///
/// A variable scope can be created without an accompanying parent scope as,
/// for example, in the case of a new transaction starting. However a
/// variable scope can also be explicitly created as the child of an existing
/// variable scope as, for example, in the execution of a variable set group,
/// where the group creates a new variable scope as a child of the enlosing
/// scope. In this case, the new scope becomes current.
///
/// When a variable scope finishes executing the scope is closed. When a scope
/// closes it is discarded and control returns to its parent scope.
///
/// </summary>
public class VariableScopeManager {
   /// <summary>Create a new variable scope without a parent and make it
   /// the current scope.
   /// </summary>
   /// <param name="scopeName"></param>
   public virtual void CreateScope(System.String scopeName)
   {
      // The new scope has no parent, so a PopScope issued from it will fail.
      SetCurrent( new VariableScope(this, scopeName));
   }

   /// <summary>
   /// Push a new variable scope onto the variable scope stack.
   /// Set it as the current scope. Save a reference to the returnsTo
   /// variable.
   /// </summary>
   /// <param name="scopeName"></param>
   /// <param name="returnVar"></param>
   public virtual void PushScope(System.String scopeName, System.String returnVar)
   {
      VariableScope child = new VariableScope(this, scopeName);
      // Linking must happen before SetCurrent so Pop on the child can find its parent.
      M_current.Push(child, returnVar);
      SetCurrent(child);
   }

   /// <summary>Pop the current variable scope and return to the parent.
   /// </summary>
   public virtual void PopScope()
   {
      // With no explicit value, the parent's return variable, if any, is set to an empty nodeset.
      PopScope(XPathObjectFactory.GetEmptyNodeset());
   }


   /// <summary>
   /// Pop the current variable scope and return to the
   /// parent scope. Since a VariableReturn may have returned a value, we
   /// save the value in the parent scope.
   /// </summary>
   /// <param name="returnVal"></param>
   public virtual void PopScope(XPathObject returnVal)
   {
      SetCurrent(M_current.Pop(returnVal));
   }

   /// <summary>
   /// Update a variable in the current variable scope.
   ///
   /// After calling SetVariable, the value is immediately available for 
   /// use by the caller. For example, a FCA property value is available
   /// immediately after a call to SetVariable has been made on it.
   /// The value is evaluated when it is stored.
   /// </summary>
   /// <param name="varName"></param>
   /// <param name="value"></param>
   public virtual void SetVariable(System.String varName, XPathObject value)
   {
      // Throws if no scope has been created or pushed yet, because M_current starts null.
      M_current.Set(varName, value);
   }

   /// <summary>Retrieve the variables of the current scope; used by xms() xsl
   ///                      function, and by SetVariableActivity
   /// </summary>
   /// <returns></returns>
   public virtual IJMap GetVariables()
   {
      return M_current.Get();
   }

   /// <summary>
   /// The scope manager must accept reset before shutting down
   /// for last entity destroyed.
   /// </summary>
   public virtual void Reset()
   {
      // Only the current scope is cleared; parent scopes keep their variables.
      M_current.Reset();
   }

   private void SetCurrent(VariableScope scope)
   {
      M_current = scope;
      // The scope name is also published globally so expression evaluation knows which scope is
      // active; both must change together.
      XPathObjectSupport.SetVariableScopeName(scope.GetName());
   }


   // ================================================================
   // Class VariableScope

   /// <summary>
   /// 
   /// 
   /// A variable scope is a set of variables known to the xpath expression
   /// evaluation context. When SetVariableActivity or VariableSetGroup create a new variable
   /// and set its value, they register the creating action/group with the scope
   /// manager, causing the action/group to obtain a new variable scope. That
   /// scope is set as "current", causing the expression evaluation context to
   /// base itself on this scope for all other activities.
   ///
   /// To facilitate this, a VariableScope contains 1) a reference to its parent
   /// scope and 2) a set of variables that will be used as its execution context
   /// by the SDK when it evaluates xpath expressions. When a variable scope closes,
   /// i.e., the group or action ends execution, control returns to its parent
   /// scope, which is made the current one.
   ///
   /// A set of variables in a VariableSetGroup is stored as properties in the scope.
   ///
   /// </summary>
   internal class VariableScope
   {
      internal VariableScope(VariableScopeManager _enclosing, System.String name)
      {
         InitBlock(_enclosing);
         M_name = name;
      }
      private void  InitBlock(VariableScopeManager enclosingInstance)
      {
         this._enclosing = enclosingInstance;
      }

      /// <summary>Add a new variable to the current scope. No check is made to see
      /// if the variable already exists.
      /// </summary>
      /// <param name="var"></param>
      /// <param name="value"></param>
      internal virtual void  Set(System.String var, XPathObject value)
      {
         if (M_variables == null)
         {
            M_variables = new JHashMap();
         }

         /*
         * evaluate the XPath Object now so all users get a consistent
         * value, like fca property values.
         */
         value.CalculateNow();
         // Names are stored as QNames with a null namespace; setting an existing name replaces its
         // value.
         M_variables.Put(new QName(null, var), value);
      }

      internal virtual void  Reset()
      {
         if (M_variables != null)
         {
            M_variables.Clear();
         }
         // Dropping the cached view and return target forces Get to rebuild the view and stops a
         // later Pop from writing into a stale return variable.
         M_ro_variables = null;
         M_returnVar = null;
      }

      /// <summary>Retrieve a read-only view of the properties of this scope.
      /// </summary>
      internal virtual IJMap Get()
      {
         if (M_variables == null)
         {
            // Returns null, not an empty map, until the first Set, so callers must handle null.
            return null;
         }

         // The read-only view is created once and cached; it wraps the live map, so later Set
         // calls show through it without rebuilding.
         if (M_ro_variables == null)
         {
            M_ro_variables = JCollections.UnmodifiableMap(M_variables);
         }

         return M_ro_variables;
      }

      internal virtual void  Push(VariableScope childScope, System.String returnVar)
      {
         // Each push overwrites the parent's return-variable name, so only the most recent child's
         // return target is remembered.
         M_returnVar = returnVar;
         childScope.M_parentScope = this;
      }

      internal virtual VariableScope Pop(XPathObject returnVal)
      {
         // The return-variable name lives on the parent, recorded by Push; a null name means the
         // value is dropped. A root scope has no parent, so popping it throws
         // NullReferenceException.
         System.String retVar = M_parentScope.M_returnVar;
         if (retVar != null)
         {
            M_parentScope.Set(retVar, returnVal);
         }
         // The popped child is not unlinked from its parent; it is simply no longer current and is
         // left for collection.
         return M_parentScope;
      }

      internal virtual System.String GetName()
      {
         return M_name;
      }

      private VariableScopeManager _enclosing;
      private IJMap M_variables;
      private IJMap M_ro_variables;
      private VariableScope M_parentScope;
      private System.String M_returnVar;
      private System.String M_name;
   }

   // Class VariableScope
   // ================================================================

   // ================================================================
   // class VariableScopeManager data members

   private VariableScope M_current;

}
}
