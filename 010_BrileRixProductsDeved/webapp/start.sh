#!/bin/sh
# Starts BrileRix Express (the console) and the agent web application it manages, both on 127.0.0.1:
# the agent's application with 002_BrileRixAgentNS/webapp/start.sh, then the console's application,
# a page-framework application laid out by 001_BrileRixAwpx/webapp/start.sh with the console's files
# app/ (application/conf/app.config, ui/ pages and taglib, resources/, webtestmodels/), both run by
# Debian's mono-fastcgi-server4 behind nginx-light.
# The console discovers through its Cassini container (the server software it is given names it):
# its one deployment is set to the agent's application with manager.awpx?setDeployment.
#
#   start.sh [start|stop]
#
# Settings (environment):
#   BRILERIX_DLL         the built BrileRix.dll (default: bin/Debug/net48/BrileRix.dll of the repository);
#                        the assemblies beside it are copied too
#   BRILERIX_RUN         where both web applications and the servers' files go (default: /tmp/brilerix-express)
#   BRILERIX_PORT        the console's HTTP port (default 8010); FastCGI port BRILERIX_FCGI_PORT (default 9010)
#   BRILERIX_AGENT_PORT  the agent application's HTTP port (default 8002); FastCGI port
#                        BRILERIX_AGENT_FCGI_PORT (default 9002)
#   BRILERIX_APP_FILES   a folder whose files are copied into the agent's application (its web services)
#   BRILERIX_CONTAINER   the server software the console reads to choose its container (default
#                        Cassini/nginx; a name with IIS chooses the IIS container, which needs IIS)
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
REPO=$(cd "$HERE/../.." && pwd)
DLL=${BRILERIX_DLL:-$REPO/bin/Debug/net48/BrileRix.dll}
RUN=${BRILERIX_RUN:-/tmp/brilerix-express}
PORT=${BRILERIX_PORT:-8010}
FCGI_PORT=${BRILERIX_FCGI_PORT:-9010}
AGENT_PORT=${BRILERIX_AGENT_PORT:-8002}
AGENT_FCGI_PORT=${BRILERIX_AGENT_FCGI_PORT:-9002}
CONTAINER=${BRILERIX_CONTAINER:-Cassini/nginx}

agent() {
  BRILERIX_DLL="$DLL" BRILERIX_RUN="$RUN/agent" BRILERIX_PORT="$AGENT_PORT" \
    BRILERIX_FCGI_PORT="$AGENT_FCGI_PORT" sh "$REPO/002_BrileRixAgentNS/webapp/start.sh" "$@"
}

console() {
  BRILERIX_DLL="$DLL" BRILERIX_RUN="$RUN/console" BRILERIX_PORT="$PORT" BRILERIX_FCGI_PORT="$FCGI_PORT" \
    BRILERIX_APP_FILES="$HERE/app" BRILERIX_SERVER_SOFTWARE="$CONTAINER" \
    sh "$REPO/001_BrileRixAwpx/webapp/start.sh" "$@"
}

stop() {
  console stop
  agent stop
}

if [ "$1" = "stop" ]; then
  stop
  exit 0
fi
stop

[ -f "$DLL" ] || { echo "BrileRix.dll not found at $DLL (set BRILERIX_DLL)" >&2; exit 1; }
agent start
console start
C="$RUN/console"

# The console's deployment: the agent's application.
MANAGER="http://127.0.0.1:$PORT/ui/manager.awpx"
for i in $(seq 1 120); do
  if curl -sf "$MANAGER?setDeployment=&name=agent&url=http://127.0.0.1:$AGENT_PORT&path=$RUN/agent/webapp" -o "$C/setDeployment.txt"; then
    break
  fi
  sleep 1
done
cat "$C/setDeployment.txt" 2>/dev/null || true
echo "BrileRix Express on http://127.0.0.1:$PORT/ui/main.xhtml ; it manages the agent application on http://127.0.0.1:$AGENT_PORT/"
