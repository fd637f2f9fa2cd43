#!/usr/bin/env bash
# Servicio WGenerales: ./run.sh test (compila y corre las pruebas) | ./run.sh start (inicia el servicio)
set -euo pipefail
cd "$(dirname "$0")"
raiz=$(pwd)
sudo=$([ "$(id -u)" = 0 ] || echo sudo)

instalar() {
    local faltan=()
    command -v mono >/dev/null || faltan+=(mono-complete)
    command -v pg_ctlcluster >/dev/null && ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1 || faltan+=(postgresql)
    if [ "${1:-}" = host ]; then
        command -v fastcgi-mono-server4 >/dev/null || faltan+=(mono-fastcgi-server4)
        command -v nginx >/dev/null || faltan+=(nginx-light)
    fi
    if [ ${#faltan[@]} -gt 0 ]; then
        $sudo apt-get update -qq
        DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq "${faltan[@]}"
    fi
}

iniciar_postgres() {
    local version
    version=$(ls /usr/lib/postgresql | sort -n | tail -1)
    if ! pg_lsclusters -h | grep -q "^$version main .* online"; then
        # un cierre brusco deja el candado del socket; si su PID ya es de otro proceso, PostgreSQL no arranca
        for candado in /var/run/postgresql/.s.PGSQL.*.lock; do
            [ -f "$candado" ] && [ "$(cat "/proc/$($sudo head -1 "$candado")/comm" 2>/dev/null)" != postgres ] && $sudo rm -f "$candado"
        done || true
        $sudo pg_ctlcluster "$version" main start
    fi
    $sudo runuser -u postgres -- psql -qtc "SELECT 1 FROM pg_roles WHERE rolname='webdesktop'" | grep -q 1 \
        || $sudo runuser -u postgres -- psql -qc "CREATE ROLE webdesktop LOGIN PASSWORD 'webdesktop'"
}

# crea la base $1 con sus tablas y el usuario admin cuando no existe
crear_base() {
    if ! $sudo runuser -u postgres -- psql -qtc "SELECT 1 FROM pg_database WHERE datname='$1'" | grep -q 1; then
        $sudo runuser -u postgres -- createdb -O webdesktop "$1"
        PGPASSWORD=webdesktop psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U webdesktop -d "$1" -f src/App_Data/webDesktop.sql
    fi
}

case "${1:-}" in
    test)
        instalar
        iniciar_postgres
        $sudo runuser -u postgres -- dropdb --if-exists webdesktop_pruebas
        crear_base webdesktop_pruebas
        dotnet test tests/WDServicio.Pruebas
        ;;
    start)
        instalar host
        iniciar_postgres
        crear_base webdesktop
        dotnet build src/WDServicio.csproj
        mkdir -p .run/tmp
        [ -f .run/nginx.pid ] && kill "$(cat .run/nginx.pid)" 2>/dev/null && sleep 1 || true
        [ -f .run/fastcgi.pid ] && kill "$(cat .run/fastcgi.pid)" 2>/dev/null || true
        nohup fastcgi-mono-server4 --applications=/:"$raiz/src" --socket=tcp:127.0.0.1:9000 > .run/fastcgi.log 2>&1 &
        echo $! > .run/fastcgi.pid
        nginx -p "$raiz/" -c "$raiz/nginx.conf"
        echo "WGenerales: http://127.0.0.1:8080/WDServicio/WGenerales.svc"
        ;;
    *)
        echo "uso: $0 test|start" >&2
        exit 1
        ;;
esac
