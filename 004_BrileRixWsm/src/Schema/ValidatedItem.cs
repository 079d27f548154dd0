/*
 * Holds the validation constraints for one named item: a data type, four numeric bounds, a list of
 * allowed values, a regex pattern with a description, and minimum and maximum lengths. Each
 * constraint has a setter and a getter, and most also have a Has method that reports whether the
 * constraint was set. Numeric bounds count as unset while they are NaN, lengths while they are
 * zero or below, and allowed values while the list is empty. The class only stores constraints and
 * never checks a value against them; callers read them and apply the checks.
 */
namespace BrileRix.Wsm.Schema {
    using System;
    using System.Xml.Schema;
    using System.Text.RegularExpressions;
    using BrileRix.Framework.Util;
    using BrileRix.Framework.Lang;
    
    public class ValidatedItem {
        private System.String Identifier = null;
        private System.String DataType = null;
        /// <summary>
        /// All four bounds start as NaN in the constructor, and assigning NaN again makes the
        /// matching Has method return false.
        /// </summary>
        private System.Double MinInclusive;
        private System.Double MinExclusive;
        private System.Double MaxInclusive;
        private System.Double MaxExclusive;
        private IJList AllowedValues = null;
        private System.String Pattern = null;
        private System.Text.RegularExpressions.Regex PatternRE = null;
        private System.String PatternDescription = null;
        /// <summary>
        /// Zero means no limit, so a length limit of exactly zero cannot be expressed.
        /// </summary>
        private System.Int32 MinLength = 0;
        private System.Int32 MaxLength = 0;
        
        
        public virtual System.String GetPatternDescription() {
            return PatternDescription;
        }
        
        public virtual void SetPatternDescription(System.String patternDescription) {
            this.PatternDescription = patternDescription;
        }
        
        /// <summary>
        /// Bounds start as NaN so every Has bound check is false, and the allowed-value list is
        /// created empty so AddAllowedValue and HasAllowedValues never meet a null list.
        /// </summary>
        public ValidatedItem(System.String identifier) {
            this.Identifier = identifier;
            this.MinInclusive = System.Double.NaN;
            this.MinExclusive = System.Double.NaN;
            this.MaxInclusive = System.Double.NaN;
            this.MaxExclusive = System.Double.NaN;
            this.AllowedValues = new JLinkedList();
        }
        
        public virtual System.String GetIdentifier() {
            return Identifier;
        }
        
        public virtual void SetDataType(System.String dataType) {
            this.DataType = dataType;
        }
        
        public virtual System.String GetDataType() {
            return DataType;
        }
        
        public virtual void SetMinInclusive(System.Double minInclusive) {
            this.MinInclusive = minInclusive;
        }
        
        public virtual System.Double GetMinInclusive() {
            return MinInclusive;
        }
        
        public virtual System.Boolean HasMinInclusive() {
            // Any non-NaN value counts as set, including zero: after SetMinInclusive(0) this
            // returns true.
            return !(new JDouble(MinInclusive).IsNaN());
        }
        
        public virtual void SetMinExclusive(System.Double minExclusive) {
            this.MinExclusive = minExclusive;
        }
        
        public virtual System.Double GetMinExclusive() {
            return MinExclusive;
        }
        
        public virtual System.Boolean HasMinExclusive() {
            return !(new JDouble(MinExclusive).IsNaN());
        }
        
        public virtual void SetMaxInclusive(System.Double maxInclusive) {
            this.MaxInclusive = maxInclusive;
        }
        
        public virtual System.Double GetMaxInclusive() {
            return MaxInclusive;
        }
        
        public virtual System.Boolean HasMaxInclusive() {
            return !(new JDouble(MaxInclusive).IsNaN());
        }
        
        public virtual void SetMaxExclusive(System.Double maxExclusive) {
            this.MaxExclusive = maxExclusive;
        }
        
        public virtual System.Double GetMaxExclusive() {
            return MaxExclusive;
        }
        
        public virtual System.Boolean HasMaxExclusive() {
            return !(new JDouble(MaxExclusive).IsNaN());
        }
        
        public virtual void AddAllowedValue(System.String value) {
            AllowedValues.Add(value);
        }
        
        /// <summary>
        /// Returns the field's own list rather than a copy, so a caller that changes it changes
        /// this item's allowed values.
        /// </summary>
        public virtual IJList GetAllowedValues() {
            return AllowedValues;
        }
        
        public virtual System.Boolean HasAllowedValues() {
            if (AllowedValues.Size() == 0) {
                return false;
            }
            else {
                return true;
            }
        }
        
        /// <summary>
        /// Pattern is assigned before compiling, so if the Regex constructor throws on invalid
        /// syntax, Pattern keeps the new text while PatternRE stays null.
        /// </summary>
        public virtual void SetPattern(System.String pattern) {
            this.Pattern = pattern;
            // Clearing the regex first means a null or empty pattern removes any regex compiled by
            // an earlier call.
            this.PatternRE = null;
            if (!(pattern == null || pattern.Length <= 0)) {
                PatternRE = new Regex(pattern);
            }
        }
        
        public virtual System.String GetPattern() {
            return Pattern;
        }
        
        public virtual Regex GetPatternRE() {
            return PatternRE;
        }
        
        public virtual void SetMaxLength(System.Int32 maxLength) {
            this.MaxLength = maxLength;
        }
        
        public virtual System.Int32 GetMaxLength() {
            return MaxLength;
        }
        
        public virtual System.Boolean HasMaxLength() {
            // Negative values are treated like zero, so SetMaxLength(-1) also leaves HasMaxLength
            // false.
            return (MaxLength > 0);
        }
        
        public virtual void SetMinLength(System.Int32 minLength) {
            this.MinLength = minLength;
        }
        
        public virtual System.Int32 GetMinLength() {
            return MinLength;
        }
        
        public virtual System.Boolean HasMinLength() {
            return (MinLength > 0);
        }
    }
}
