/*
 * Renders a response with no body: a plain-text content type plus two headers carrying the status
 * and message given at construction. VSManageDeploymentPageHandler passes "OK" or "FAILED"
 * together with any collected error text.
 */
using System;

using BrileRix.Awpx.Page;

namespace BrileRix.Products.Deved.Ui.Util
{

public class VSRenderer : AwpxBaseRenderer
{
public const String STATUS_OK = "OK";
public const String STATUS_FAILED = "FAILED";
public const String HEADER_KEY_STATUS = "APStatus";
public const String HEADER_KEY_MESSAGE = "APFailedMessage";

private String Status;
private String Message;

public VSRenderer(String status, String message)
    {
    Status = status;
    Message = message;
    }

public override void Render(AwpxRequestContext context) {
    AwpxResponse response = context.GetResponse();
    response.SetContentType("text/plain");
    response.AddHeader(HEADER_KEY_STATUS, Status);
    response.AddHeader(HEADER_KEY_MESSAGE, Message);
    }
}
}
