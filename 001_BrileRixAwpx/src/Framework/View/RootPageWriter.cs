namespace BrileRix.Awpx.Framework.View
{
	using JWriter = BrileRix.Framework.IO.JWriter;

	/// <summary>
	/// Provides special behavior for the root-most PageWriter in the
	/// writer-chain.  Current, special behavior includes:
	/// <ul>
	/// <li>Supports 'skip' flag which disables all PageWriter.write(...) calls
	/// further down the chain.
	/// </ul>
	/// 
	/// @since AWPX SP1
	/// </summary>
	public class RootPageWriter : PageWriter
	{
	  private bool Skip;
	  private int IndentLevel;
	  private bool UseIndent;

	  /// <summary>
	  /// The root writer starts with skip off, indentation on and level 0.
	  /// </summary>
	  public RootPageWriter(JWriter @out) : base(@out)
	  {
		_AP_Init();
	  }


	  /// <summary>
	  /// Writers further down the chain use the root to share one skip flag and one indent level.
	  /// </summary>
	  public override RootPageWriter GetRoot()
	  {
		return this;
	  }

	  public override void SetUseIndent(bool useIndent)
	  {
		UseIndent = useIndent;
	  }

	  public override bool IsUseIndent()
	  {
		return UseIndent;
	  }

	  public override void SetSkip(bool skip)
	  {
		Skip = skip;
	  }

	  public override bool IsSkip()
	  {
		return Skip;
	  }

	  public override void IncrementIndentLevel()
	  {
		IndentLevel++;
	  }


	  /// <summary>
	  /// The level never drops below 0, so extra decrements do nothing.
	  /// </summary>
	  public override void DecrementIndentLevel()
	  {
		IndentLevel--;
		if (IndentLevel < 0)
		{
		  IndentLevel = 0;
		}
	  }


	  public override int GetIndentLevel()
	  {
		return IndentLevel;
	  }

	  private void _AP_Init()
	  {
		Skip = false;
		IndentLevel = 0;
		UseIndent = true;
	  }


	}

}
