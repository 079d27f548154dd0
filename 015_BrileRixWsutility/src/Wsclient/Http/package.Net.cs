using System.Web;
using BrileRix.Framework.Util;
using BrileRix.Framework.Net;
using BrileRix.Util.Stdio;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Modman;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Protocol;

namespace BrileRix.Wsutility.Wsclient.Http
{
}
