namespace BrileRix.Util
{

/// <summary>
/// Marks the exceptions raised for keystore problems, so callers can catch them as one kind.
/// </summary>
public interface KeystoreException
{
}
}
