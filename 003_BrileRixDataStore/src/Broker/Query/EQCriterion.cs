/*
 * Builds an equality comparison; the shortcut constructors wrap a string name in a DataProperty
 * and a string, date or int in a DataValue, so new EQCriterion("age", 5) renders as (age = 5).
 */
namespace BrileRix.DataStore.Broker.Query {
    using System;
    using BrileRix.Framework.Util;

    public class EQCriterion : SingleCriterion {
        public EQCriterion(BaseData name, BaseData value) :
            base(name, value, Criterion.EQ) {
        }

        public EQCriterion(BaseData name, string value) : this(name, new DataValue(value)) {
        }

        public EQCriterion(String name, String value)
            : this(new DataProperty(name), new DataValue(value)) {
        }

        public EQCriterion(String name, JDate value) 
            : this(new DataProperty(name), new DataValue(value)) {
        }

        public EQCriterion(String name, int value)
            : this(new DataProperty(name), new DataValue(value)) {
        }
    }
}
