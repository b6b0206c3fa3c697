#!/usr/bin/env bash
# Installs what is missing, builds, starts MariaDB, mosquitto and the stand-ins in stubs/, and
# loads db/ into a fresh database `mes`. Sourced by scripts/test.sh and scripts/start.sh.
set -euo pipefail
root=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
cd "$root"
run=/tmp/mesrun; mkdir -p "$run"
# The services started below outlive this script: they must not keep the caller's pipes open.
for fd in $(ls /proc/$$/fd); do [ "$fd" -gt 2 ] && eval "exec $fd>&-" 2>/dev/null; done
export MSBUILDDISABLENODEREUSE=1 DOTNET_CLI_USE_MSBUILD_SERVER=0 UseSharedCompilation=false

need=""
for p in mono-complete xvfb mariadb-server mosquitto; do
  dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi

dotnet build MesServer.sln -v q -nologo
# the stand-ins that run as their own programs (net10.0) build into /tmp/mesrun/<name>
for p in stubs/*/*.csproj; do
  [ -e "$p" ] && grep -q '<TargetFramework>net10.0' "$p" && dotnet build "$p" -v q -nologo -o "$run/$(basename "$p" .csproj)"
done

# MariaDB
if ! mysqladmin ping >/dev/null 2>&1; then
  service mariadb start >/dev/null 2>&1 || (mysqld_safe >/dev/null 2>&1 &)
  for _ in $(seq 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -e "DROP DATABASE IF EXISTS mes; CREATE DATABASE mes CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
  CREATE USER IF NOT EXISTS 'mes'@'127.0.0.1' IDENTIFIED BY 'mes'; CREATE USER IF NOT EXISTS 'mes'@'localhost' IDENTIFIED BY 'mes';
  GRANT ALL ON mes.* TO 'mes'@'127.0.0.1'; GRANT ALL ON mes.* TO 'mes'@'localhost';"
for f in db/*.sql; do [ -e "$f" ] && mysql --default-character-set=utf8mb4 mes < "$f"; done

# mosquitto on the loopback
if ! pgrep -x mosquitto >/dev/null; then
  printf 'listener 1883 127.0.0.1\nallow_anonymous true\n' > "$run/mosquitto.conf"
  mosquitto -d -c "$run/mosquitto.conf"
fi

# the stand-ins: name, port, arguments
start_stub() {
  local name=$1 port=$2; shift 2
  [ -f "$run/$name/$name.dll" ] || return 0
  if ! (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
    nohup dotnet "$run/$name/$name.dll" --port "$port" "$@" > "$run/$name.log" 2>&1 < /dev/null &
    for _ in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
  fi
}
start_stub SqlServer 11433 --mysql "Server=127.0.0.1;Port=3306;User ID=mes;Password=mes;Database=mes;AllowUserVariables=true"
start_stub Mom 18090
start_stub Printer 19100 --out "$run/printer-received.txt"
export MONO_IOMAP=all
