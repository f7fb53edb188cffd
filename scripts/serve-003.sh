#!/usr/bin/env bash
# Serves the customer-portal admin site (part 003) on a loopback port through nginx + fastcgi-mono-server4.
# Usage: [ONTIME_CONSTRING=...] serve-003.sh start [PORT] [WEBROOT]   (defaults: 8003, 003_TelrinoCustomerPortalAdmin/web; builds the site first)
#        serve-003.sh stop [PORT]
set -e
cd "$(dirname "$0")/.."
action=${1:-start}
port=${2:-8003}
root=$(realpath "${3:-003_TelrinoCustomerPortalAdmin/web}")
run=/tmp/telrino-003-$port
export MONO_IOMAP=all
stop() {
	[ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
	[ -f "$run/fcgi.pid" ] && kill "$(cat "$run/fcgi.pid")" 2>/dev/null || true
	rm -f "$run/nginx.pid" "$run/fcgi.pid"
}
if [ "$action" = stop ]; then stop; exit 0; fi
stop
if [ -z "${NO_BUILD:-}" ]; then
	dotnet build 003_TelrinoCustomerPortalAdmin/Telrino.CustomerPortalAdmin.csproj -c Release -nologo -v q -clp:ErrorsOnly
fi
# A site without settings gets an ontime.config naming the database in ONTIME_CONSTRING (e.g. from scripts/db.sh).
if [ ! -f "$root/ontime.config" ] && [ -n "${ONTIME_CONSTRING:-}" ]; then
	printf '<?xml version="1.0"?>\n<AppSettings>\n  <ConString>%s</ConString>\n  <ShowLoginInfo>true</ShowLoginInfo>\n  <EnableDataCache>false</EnableDataCache>\n</AppSettings>\n' "$ONTIME_CONSTRING" > "$root/ontime.config"
fi
mkdir -p "$run"
rm -f "$run/fcgi.sock"
cat > "$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
	access_log off;
	client_body_temp_path $run/body;
	fastcgi_temp_path $run/fastcgi;
	proxy_temp_path $run/proxy;
	uwsgi_temp_path $run/uwsgi;
	scgi_temp_path $run/scgi;
	include /etc/nginx/mime.types;
	server {
		listen 127.0.0.1:$port;
		root $root;
		index Default.aspx;
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_param PATH_INFO "";
			fastcgi_pass unix:$run/fcgi.sock;
		}
	}
}
CONF
fastcgi-mono-server4 /applications=/:"$root" /socket=unix:"$run/fcgi.sock" /loglevels=Error > "$run/fcgi.log" 2>&1 &
echo $! > "$run/fcgi.pid"
for i in $(seq 1 50); do [ -S "$run/fcgi.sock" ] && break; sleep 0.2; done
chmod 666 "$run/fcgi.sock" 2>/dev/null || true
nginx -c "$run/nginx.conf" -g "daemon on;"
echo "serving $root on http://127.0.0.1:$port/"
