#!/bin/sh
# Serves a laid-out ASP.NET web application on 127.0.0.1: Debian's mono-fastcgi-server4 runs it,
# nginx-light answers HTTP in front of it. The start scripts of the agent, the page framework and
# the console lay out their applications and call it.
#
#   host.sh start RUN PORT FCGI_PORT [SERVER_SOFTWARE]   serves RUN/webapp; the servers' files go in RUN,
#                                                        and returns once the application answers
#   host.sh stop RUN
#
# SERVER_SOFTWARE, when given, is the server software the application is told (nginx's by default).
set -e
RUN=$2

if [ "$1" = "stop" ]; then
  for p in nginx fastcgi; do
    if [ -f "$RUN/$p.pid" ]; then
      kill "$(cat "$RUN/$p.pid")" 2>/dev/null || true
      rm -f "$RUN/$p.pid"
    fi
  done
  exit 0
fi

PORT=$3
FCGI_PORT=$4
SOFTWARE=""
if [ -n "$5" ]; then
  SOFTWARE="fastcgi_param SERVER_SOFTWARE \"$5\";"
fi
mkdir -p "$RUN/nginx/logs" "$RUN/nginx/body" "$RUN/nginx/fcgi"
cat > "$RUN/nginx/nginx.conf" <<EOF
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
      $SOFTWARE
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
    }
  }
}
EOF

cd "$RUN"
nohup fastcgi-mono-server4 /applications=/:"$RUN/webapp/" /socket=tcp:127.0.0.1:$FCGI_PORT \
  > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -c "$RUN/nginx/nginx.conf" -p "$RUN/nginx"
# nginx answers 502 until mono-fastcgi-server4 listens and the application has loaded.
for i in $(seq 1 120); do
  case $(curl -s -o /dev/null -m 60 -w '%{http_code}' "http://127.0.0.1:$PORT/") in
    000|502) sleep 1 ;;
    *) exit 0 ;;
  esac
done
echo "The application on http://127.0.0.1:$PORT/ did not answer; see $RUN/fastcgi.log" >&2
exit 1
