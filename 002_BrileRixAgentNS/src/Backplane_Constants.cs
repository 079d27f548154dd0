/*
 * Names the management service endpoint: its WSDL location, service address, service name and port
 * name.
 */
namespace BrileRix.AgentNS {
using System;

public abstract class Backplane_Constants {
    public const String MGMT_WSDL    = @"http://amf.brilerix.com/management?WSDL";
    public const String MGMT_URL     = @"http://amf.brilerix.com/management";
    public const String MGMT_SERVICE = "BrileRixManagement";
    public const String MGMT_PORT    = "BrileRixManagementPort";

} // end of class Backplane_Constants
} // end of namespace BrileRix.AgentNS
