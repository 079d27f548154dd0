#!/bin/sh
# Lays out a web application of the page framework and starts it on 127.0.0.1 with the agent's
# host.sh (Debian's mono-fastcgi-server4 runs the ASP.NET application, nginx-light answers HTTP in
# front of it).
# The application is web.config (DriverServlet for .xhtml and .awpx), bin/ (BrileRix.dll and the
# assemblies beside it), the framework's files (awpx/: taglib, pages) and the application's own
# files: application/conf/app.config, its pages and taglibs, its assemblies in bin/.
#
#   start.sh [start|stop]
#
# Settings (environment):
#   BRILERIX_DLL        the built BrileRix.dll (default: bin/Debug/net48/BrileRix.dll of the repository);
#                       the assemblies beside it are copied too
#   BRILERIX_RUN        where the web application and the servers' files go (default: /tmp/brilerix-awpx)
#   BRILERIX_PORT       HTTP port (default 8001); the FastCGI port is BRILERIX_FCGI_PORT (default 9001)
#   BRILERIX_APP_FILES  a folder whose files are copied into the web application (the application)
#   BRILERIX_SERVER_SOFTWARE  the server software the application is told (default nginx's)
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
REPO=$(cd "$HERE/../.." && pwd)
DLL=${BRILERIX_DLL:-$REPO/bin/Debug/net48/BrileRix.dll}
RUN=${BRILERIX_RUN:-/tmp/brilerix-awpx}
PORT=${BRILERIX_PORT:-8001}
FCGI_PORT=${BRILERIX_FCGI_PORT:-9001}
HOST="$REPO/002_BrileRixAgentNS/webapp/host.sh"

stop() {
  sh "$HOST" stop "$RUN"
}

if [ "$1" = "stop" ]; then
  stop
  exit 0
fi
stop

[ -f "$DLL" ] || { echo "BrileRix.dll not found at $DLL (set BRILERIX_DLL)" >&2; exit 1; }
mkdir -p "$RUN/webapp/bin"
cp "$(dirname "$DLL")"/*.dll "$RUN/webapp/bin/"
cp "$HERE/web.config" "$RUN/webapp/web.config"
cp -r "$HERE/awpx" "$RUN/webapp/"
if [ -n "$BRILERIX_APP_FILES" ]; then
  cp -r "$BRILERIX_APP_FILES"/. "$RUN/webapp/"
fi

sh "$HOST" start "$RUN" "$PORT" "$FCGI_PORT" "$BRILERIX_SERVER_SOFTWARE"
echo "BrileRix page application on http://127.0.0.1:$PORT/"
