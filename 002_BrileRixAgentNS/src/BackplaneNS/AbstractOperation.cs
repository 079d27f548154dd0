namespace BrileRix.AgentNS.BackplaneNS {

/// <summary>
/// Base of the agent's operations, items of the configuration that builds them; names an
/// operation's message exchange type with the WSDL operation type names ("one-way",
/// "request-response").
/// </summary>
public abstract class AbstractOperation : AgentConfigItem {

protected AbstractOperation(AgentConfig conf) : base(conf) {
}

public static string getType(bool oneWay) {
return oneWay ? BrileRix.Wsutility.Wsdl.Operation.Type.ONE_WAY.GetName()
              : BrileRix.Wsutility.Wsdl.Operation.Type.REQUEST_RESPONSE.GetName();
}
}
}
