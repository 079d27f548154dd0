namespace BrileRix.Metadata
{
    /// <summary>
    /// An object of the web-service metadata model: applications, agents, web services,
    /// operations and the console's containers and deployments. Its full name is the name it was
    /// given; its id tells it apart among objects of the same kind.
    /// </summary>
    public interface OmObject
    {
        string GetFullName();

        string GetId();

        string GetDisplayName();

        void Dump(string indent);
    }
}
