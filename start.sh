#!/usr/bin/env bash
# Starts the back end on 127.0.0.1: builds it, creates the databases when absent, starts
# redis-server, the stand-in servers, fastcgi-mono-server4 and nginx, and prints the URL.
# The PIDs go to .run/*.pid; stop.sh ends them.
set -e
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run
mkdir -p "$RUN"
export MONO_IOMAP=all

dotnet build src/AppWebService.csproj -nologo -v q
dotnet build stubs/DataServer/DataServer.csproj -nologo -v q -o "$RUN/DataServer"
dotnet build stubs/WebServers/WebServers.csproj -nologo -v q -o "$RUN/WebServers"
[ -f src/App_Data/AppUser.db ] || sqlite3 src/App_Data/AppUser.db < src/App_Data/AppUser.sql
[ -f "$RUN/erp.db" ] || sqlite3 "$RUN/erp.db" < stubs/DataServer/erp.sql

start() {
    local name=$1; shift
    "$@" > "$RUN/$name.log" 2>&1 &
    echo $! > "$RUN/$name.pid"
}
wait_port() {
    for _ in $(seq 1 100); do
        (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 0.2
    done
    echo "port $1 did not open" >&2; return 1
}

# The Douyin and image URLs are fixed in the code: their host names point at this machine, and
# Mono trusts the Douyin stand-in's own CA.
for host in open.douyin.com v.douyin.com images.example; do
    grep -q "[[:space:]]$host\$" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts
done
CERTS=$RUN/certs
if [ ! -f "$CERTS/server.pfx" ]; then
    mkdir -p "$CERTS"
    # A new CA name each time: Mono picks an issuer by name, and earlier CAs stay trusted.
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Back end stand-in CA $(date +%s%N)" -keyout "$CERTS/ca.key" -out "$CERTS/ca.crt" \
        -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=open.douyin.com" -keyout "$CERTS/server.key" -out "$CERTS/server.csr" 2>/dev/null
    printf 'subjectAltName=DNS:open.douyin.com,DNS:v.douyin.com\nextendedKeyUsage=serverAuth\n' > "$CERTS/server.ext"
    openssl x509 -req -days 3650 -in "$CERTS/server.csr" -CA "$CERTS/ca.crt" -CAkey "$CERTS/ca.key" -CAcreateserial \
        -extfile "$CERTS/server.ext" -out "$CERTS/server.crt" 2>/dev/null
    openssl pkcs12 -export -inkey "$CERTS/server.key" -in "$CERTS/server.crt" -out "$CERTS/server.pfx" -passout pass:standin \
        -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
    cert-sync --user "$CERTS/ca.crt" > /dev/null
fi

start redis redis-server --bind 127.0.0.1 --port 6379 --save "" --appendonly no
start dataserver mono "$RUN/DataServer/DataServer.exe" 127.0.0.1 8085 "$RUN/erp.db"
start douyin mono "$RUN/WebServers/WebServers.exe" douyin 127.0.0.1 443 "$CERTS/server.pfx" standin stubs/WebServers/coupons.json
start images mono "$RUN/WebServers/WebServers.exe" images 127.0.0.1 9985 "$RUN/images"
start fastcgi fastcgi-mono-server4 --applications=/:"$ROOT/src" --socket=tcp:127.0.0.1:9000
cat > "$RUN/nginx.conf" <<CONF
worker_processes 1;
error_log $RUN/nginx-error.log;
pid $RUN/nginx.pid.nginx;
events { worker_connections 64; }
http {
    access_log off;
    client_body_temp_path $RUN/client_body;
    fastcgi_temp_path $RUN/fastcgi_temp;
    proxy_temp_path $RUN/proxy_temp;
    uwsgi_temp_path $RUN/uwsgi_temp;
    scgi_temp_path $RUN/scgi_temp;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:8080;
        root $ROOT/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
start nginx nginx -c "$RUN/nginx.conf" -g "daemon off; user root;"
wait_port 6379; wait_port 8085; wait_port 443; wait_port 9985; wait_port 9000; wait_port 8080
curl -s -o /dev/null "http://127.0.0.1:8080/AppWebService.ashx?action=getUpdateVersion" || true
echo "http://127.0.0.1:8080/AppWebService.ashx"
