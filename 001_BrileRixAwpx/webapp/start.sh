#!/bin/sh
# Lays out a web application of the page framework and starts it on 127.0.0.1: Debian's
# mono-fastcgi-server4 runs the ASP.NET application, nginx-light answers HTTP in front of it.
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
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
REPO=$(cd "$HERE/../.." && pwd)
DLL=${BRILERIX_DLL:-$REPO/bin/Debug/net48/BrileRix.dll}
RUN=${BRILERIX_RUN:-/tmp/brilerix-awpx}
PORT=${BRILERIX_PORT:-8001}
FCGI_PORT=${BRILERIX_FCGI_PORT:-9001}

stop() {
  for p in nginx fastcgi; do
    if [ -f "$RUN/$p.pid" ]; then
      kill "$(cat "$RUN/$p.pid")" 2>/dev/null || true
      rm -f "$RUN/$p.pid"
    fi
  done
}

if [ "$1" = "stop" ]; then
  stop
  exit 0
fi
stop

[ -f "$DLL" ] || { echo "BrileRix.dll not found at $DLL (set BRILERIX_DLL)" >&2; exit 1; }
mkdir -p "$RUN/webapp/bin" "$RUN/nginx/logs" "$RUN/nginx/body" "$RUN/nginx/fcgi"
cp "$(dirname "$DLL")"/*.dll "$RUN/webapp/bin/"
cp "$HERE/web.config" "$RUN/webapp/web.config"
cp -r "$HERE/awpx" "$RUN/webapp/"
if [ -n "$BRILERIX_APP_FILES" ]; then
  cp -r "$BRILERIX_APP_FILES"/. "$RUN/webapp/"
fi

cat > "$RUN/nginx/nginx.conf" <<EOF2
worker_processes 1;
daemon on;
pid $RUN/nginx.pid;
error_log $RUN/nginx/logs/error.log;
events { worker_connections 64; }
http {
  access_log $RUN/nginx/logs/access.log;
  client_body_temp_path $RUN/nginx/body;
  fastcgi_temp_path $RUN/nginx/fcgi;
  server {
    listen 127.0.0.1:$PORT;
    root $RUN/webapp;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
    }
  }
}
EOF2

cd "$RUN"
nohup fastcgi-mono-server4 /applications=/:"$RUN/webapp/" /socket=tcp:127.0.0.1:$FCGI_PORT \
  > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -c "$RUN/nginx/nginx.conf" -p "$RUN/nginx"
echo "BrileRix page application on http://127.0.0.1:$PORT/"
