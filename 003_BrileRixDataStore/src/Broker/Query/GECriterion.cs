/*
 * Builds a greater-or-equal comparison with the same shortcuts as EQCriterion, turning a string
 * name into a DataProperty and a value into a DataValue, e.g. ("age", 18) renders as (age >= 18).
 */
namespace BrileRix.DataStore.Broker.Query {
    using System;
    using BrileRix.Framework.Util;

    public class GECriterion : SingleCriterion {
        public GECriterion(BaseData name, BaseData value) :
            base(name, value, Criterion.GE) {
        }

        public GECriterion(BaseData name, string value) : this(name, new DataValue(value)) {
        }

        public GECriterion(String name, String value)
            : this(new DataProperty(name), new DataValue(value)) {
        }

        public GECriterion(String name, JDate value) : this(new DataProperty(name), new DataValue(value)){
        }

        public GECriterion(String name, int value)
            : this(new DataProperty(name), new DataValue(value)) {
        }
    }
}
