#!/bin/sh
# Lays out the agent's web application and starts it on 127.0.0.1 with host.sh (Debian's
# mono-fastcgi-server4 runs the ASP.NET application, nginx-light answers HTTP in front of it).
#
#   start.sh [start|stop]
#
# Settings (environment):
#   BRILERIX_DLL        the built BrileRix.dll (default: bin/Debug/net48/BrileRix.dll of the repository);
#                       the assemblies beside it are copied too
#   BRILERIX_RUN        where the web application, its storage and the servers' files go
#                       (default: /tmp/brilerix-agent)
#   BRILERIX_PORT       HTTP port (default 8002); the FastCGI port is BRILERIX_FCGI_PORT (default 9002)
#   BRILERIX_AGENT_TYPE inServer (default) or inProxy
#   BRILERIX_APP_FILES  a folder whose files are copied into the web application (its own services)
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
REPO=$(cd "$HERE/../.." && pwd)
DLL=${BRILERIX_DLL:-$REPO/bin/Debug/net48/BrileRix.dll}
RUN=${BRILERIX_RUN:-/tmp/brilerix-agent}
PORT=${BRILERIX_PORT:-8002}
FCGI_PORT=${BRILERIX_FCGI_PORT:-9002}
AGENT_TYPE=${BRILERIX_AGENT_TYPE:-inServer}

stop() {
  sh "$HERE/host.sh" stop "$RUN"
}

if [ "$1" = "stop" ]; then
  stop
  exit 0
fi
stop

[ -f "$DLL" ] || { echo "BrileRix.dll not found at $DLL (set BRILERIX_DLL)" >&2; exit 1; }
mkdir -p "$RUN/webapp/bin" "$RUN/storage"
cp "$(dirname "$DLL")"/*.dll "$RUN/webapp/bin/"
sed -e "s#<add key=\"storageDirectory\" value=\"[^\"]*\" />#<add key=\"storageDirectory\" value=\"$RUN/storage\" />#" \
    -e "s#<add key=\"agentType\" value=\"[^\"]*\" />#<add key=\"agentType\" value=\"$AGENT_TYPE\" />#" \
    "$HERE/web.config" > "$RUN/webapp/web.config"
if [ -n "$BRILERIX_APP_FILES" ]; then
  cp -r "$BRILERIX_APP_FILES"/. "$RUN/webapp/"
fi

sh "$HERE/host.sh" start "$RUN" "$PORT" "$FCGI_PORT"
MANAGEMENT=/brilerix/management
[ "$AGENT_TYPE" = "inProxy" ] && MANAGEMENT=/management
echo "BrileRix agent ($AGENT_TYPE) on http://127.0.0.1:$PORT/ ; management at http://127.0.0.1:$PORT$MANAGEMENT"
