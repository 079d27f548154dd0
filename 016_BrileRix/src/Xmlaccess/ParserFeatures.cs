namespace BrileRix.Xmlaccess
{
	using System;
	using BrileRix.Framework.Lang;
	using IJMap = BrileRix.Framework.Util.IJMap;
	using JHashMap = BrileRix.Framework.Util.JHashMap;

	/// <summary>
	/// Class representing the various parser options that can be
	/// specified via an {XML} API.
	/// </summary>
	public class ParserFeatures
	{
		/// <summary>
		/// Feature bits in M_mask; each flag uses its own bit so that flags combine with OR.
		/// </summary>
		private const int AP_PARSER = 0x01;
		private const int INCREMENTAL = 0x02;
		private const int IGNORE_WHITESPACE = 0x04;
		public const int VALIDATING = 0x08;

		/// <summary>
		/// Specifies a conforming set of features - empty set.
		/// </summary>
		public const ParserFeatures CONFORMING = null;

		private int M_mask;

		/// <summary>
		/// Incompatible pairs; CheckFeatures applies the same rules inline.
		/// </summary>
		private const int INCOMPATIBLE1 = AP_PARSER | IGNORE_WHITESPACE;
		private const int INCOMPATIBLE2 = AP_PARSER | VALIDATING;
		
		/// <summary>
		/// Specifies an incremental parser with BrileRix extensions enabled.
		/// </summary>
		public static readonly ParserFeatures AP_INCREMENTAL = new ParserFeatures(AP_PARSER | INCREMENTAL);

		private IJMap SchemaDefs;

		/// <summary>
		/// Creates a default set of features with all bits turned off.
		/// </summary>
		public ParserFeatures()
		{
			M_mask = 0;
		}
		
		/// <summary>
		/// Creates a set of features setting the corresponding bits.
		/// </summary>
		private ParserFeatures(int mask)
		{
			M_mask = mask;
		}

		/// <summary>
		/// Specifies whether the BrileRix parser will be used.
		/// </summary>
		public virtual void SetBrileRixParser(bool useAPParser)
		{
			if (useAPParser)
			{
				M_mask |= AP_PARSER;
			}
			else
			{ // guaranteed using &- opposite of |
				M_mask &= ~AP_PARSER;
			}
		}

		/// <summary>
		/// Tests whether the BrileRix parser will be used.
		/// </summary>
		public virtual bool IsBrileRixParser()
		{
			return ((M_mask & AP_PARSER) != 0);
		}

		/// <summary>
		/// Specifies whether validation should be used or not.
		/// </summary>
		public virtual void SetValidatingParser(bool useValidatingParser)
		{
			if (useValidatingParser)
			{
				M_mask |= VALIDATING;
			}
			else
			{ // guaranteed using &- opposite of |
				M_mask &= ~VALIDATING;
			}
		}

		/// <summary>
		/// Tests whether the parser is a validating parser or not.
		/// </summary>
		public virtual bool IsValidatingParser()
		{
			return ((M_mask & VALIDATING) != 0);
		}

		/// <summary>
		/// Specifies whether an incremental DOM should be built or not.
		/// </summary>
		public virtual void SetIncrementalDOM(bool incrementalDOM)
		{
			if (incrementalDOM)
			{
				M_mask |= INCREMENTAL;
			}
			else
			{ // guaranteed using &- opposite of |
				M_mask &= ~INCREMENTAL;
			}
		}

		/// <summary>
		/// Tests whether the incremental DOM should be built or not.
		/// </summary>
		public virtual bool GetIncrementalDOM()
		{
			return ((M_mask & INCREMENTAL) != 0);
		}

		/// <summary>
		/// Adds schema definition to the parser options.
		/// </summary>
		public virtual void AddSchemaDefinition(string @namespace, string schemaLocation)
		{
			if (SchemaDefs == null)
			{
			    SchemaDefs = new JHashMap();
			}

			// A null namespace is stored under the empty-string key, and a second definition for
			// the same namespace replaces the first.
			SchemaDefs.Put(@namespace == null ? "" : @namespace, schemaLocation);
		}

		/// <summary>
		/// Gets a copy of the schema definitions from the parser options.
		/// </summary>
		/// <returns>Map from namespace to schema location.</returns>
		public virtual IJMap GetSchemaDefinitions()
		{
			// Callers always get a fresh map and never the stored one, even when nothing has been
			// added yet.
			if(SchemaDefs == null)
			{
				return new JHashMap();
			}

		    return new JHashMap(SchemaDefs);
		}

		/// <summary>
		/// Checks whether the feature combination is allowable, and throws
		/// an <see cref="ArgumentException"/> if it is not.
		/// </summary>
		public virtual void CheckFeatures()
		{
			// Setting the flags does not check them; conflicts are reported only when this method
			// is called.
			if ((M_mask & AP_PARSER) != 0 && ((M_mask & IGNORE_WHITESPACE) != 0 || (M_mask & VALIDATING) != 0))
			{
				throw new ArgumentException("The BrileRix parser can not be chosen if ignore whitespace or validating is chosen.");
			}
		} // checkFeatures

	} // ParserFeatures
} // namespace BrileRix.Xmlaccess
