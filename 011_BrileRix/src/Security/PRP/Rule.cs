/*
 * Declares a cloneable rule with necessary and sufficient flags, an integer condition mode, a
 * description and an Expression; SetRule sets description, expression text and mode in one call.
 */
using System;

using BrileRix.Security.PRP.Util;

namespace BrileRix.Security.PRP
{
    public interface Rule : ICloneable, CheckReader
    {
        bool    IsNecessary();
        bool    IsSufficient();

        int     GetConditionMode();
        void    SetConditionMode(int value);

        String  GetDescription();
        void    SetDescription(String desc);


        Expression   GetExpression();
        void         SetRule(String description, String expression, int mode);

        String ValueOf();
    }
}
