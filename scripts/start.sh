#!/usr/bin/env bash
# Serves the CRM 4.0 stand-in (stubs/CrmServer) at /MSCRMServices and the Q-Project pages (001_OBVAZAProject/src)
# at /ISV/OBVAZA/BRIVELIX/Project: fastcgi-mono-server4 behind nginx on 127.0.0.1:$PORT (default 5555).
# Builds first when sources changed (SKIP_BUILD=1 skips), writes the registry under run/$PORT/registry
# (MONO_REGISTRY_PATH), keeps the stand-in's data in $CRM_DATA_DIR (default stubs/CrmServer/App_Data).
# Ctrl-C (or TERM) stops both servers.
set -euo pipefail
cd "$(dirname "$0")/.."
root=$PWD
port=${PORT:-5555}
run=$root/run/$port
stamp=$root/run/build.stamp
mkdir -p "$run/tmp" "$run/crm/Server/bin/assembly" "$run/website/ISV/OBVAZA/BRIVELIX"

if [ "${SKIP_BUILD:-}" != 1 ] && { [ ! -f "$stamp" ] || [ -n "$(find stubs 00[1-4]_* \( -name '*.cs' -o -name '*.csproj' -o -name '*.xml' \) -newer "$stamp" -not -path '*/obj/*' -not -path '*/bin/*' -not -path '*/App_Data/*' -print -quit)" ]; }; then
  dotnet build QProject.sln -nologo -v q
  touch "$stamp"
fi

# The registry (HKLM\Software\Microsoft\MSCRM) every part reads; the install dir holds the plug-in assembly
# where the installer looks for it, the web site the pages where the installer's IIS step would put them.
reg=$run/registry/LocalMachine/software/microsoft/mscrm
mkdir -p "$reg"
ln -sfn "$root/003_OBVAZAProjectPlugins/bin/Debug/net48/OBVAZA.ProjectPlugins.dll" "$run/crm/Server/bin/assembly/OBVAZA.ProjectPlugins.dll"
ln -sfn "$root/001_OBVAZAProject/src" "$run/website/ISV/OBVAZA/BRIVELIX/Project"
cat > "$reg/values.xml" <<EOF
<values>
<value name="ServerUrl" type="string">http://127.0.0.1:$port/MSCRMServices</value>
<value name="WebSitePath" type="string">$run/website</value>
<value name="CRM_Server_InstallDir" type="string">$run/crm</value>
</values>
EOF

user=""
[ "$(id -u)" = 0 ] && user="user root;"
cat > "$run/nginx.conf" <<EOF
$user
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 256; }
http {
  access_log off;
  client_max_body_size 64m;
  client_body_temp_path $run/tmp/body;
  fastcgi_temp_path $run/tmp/fastcgi;
  proxy_temp_path $run/tmp/proxy;
  uwsgi_temp_path $run/tmp/uwsgi;
  scgi_temp_path $run/tmp/scgi;
  server {
    listen 127.0.0.1:$port;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_read_timeout 600s;
      fastcgi_pass unix:$run/fastcgi.sock;
    }
  }
}
EOF

rm -f "$run/fastcgi.sock"
export MONO_REGISTRY_PATH=$run/registry
export TMPDIR=$run/tmp   # ASP.NET's compile cache, one per server
fastcgi-mono-server4 --socket=unix --filename="$run/fastcgi.sock" --logfile="$run/fastcgi.log" --loglevels=Standard \
  --applications="/MSCRMServices:$root/stubs/CrmServer,/ISV/OBVAZA/BRIVELIX/Project:$root/001_OBVAZAProject/src" &
mono_pid=$!
nginx -p "$run" -c "$run/nginx.conf" -e "$run/nginx-error.log" -g 'daemon off;' &
nginx_pid=$!
stop() {
  trap - INT TERM
  kill "$nginx_pid" "$mono_pid" 2>/dev/null || true
  wait "$nginx_pid" "$mono_pid" 2>/dev/null || true
  rm -f "$run/fastcgi.sock"
}
trap 'stop; exit 0' INT TERM
for i in $(seq 50); do [ -S "$run/fastcgi.sock" ] && break; sleep 0.2; done

cat <<EOF
CRM stand-in:   http://127.0.0.1:$port/MSCRMServices/2007/CrmService.asmx
                http://127.0.0.1:$port/MSCRMServices/2007/MetadataService.asmx
                http://127.0.0.1:$port/MSCRMServices/2007/AD/CrmDiscoveryService.asmx
Q-Project:      http://127.0.0.1:$port/ISV/OBVAZA/BRIVELIX/Project/
Registry:       export MONO_REGISTRY_PATH=$run/registry
Stop with Ctrl-C.
EOF
wait -n "$nginx_pid" "$mono_pid" || true
stop
exit 1
