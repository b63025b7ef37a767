#!/usr/bin/env bash
# Makes a certificate for localhost and 127.0.0.1 for the stand-in server, has this machine trust it
# (/usr/local/share/ca-certificates + update-ca-certificates; needs root or sudo) and writes the PFX the
# server loads. Usage: stubs/Servers/setup-cert.sh [folder]   (default ~/.stub-servers)
set -euo pipefail
dir="${1:-$HOME/.stub-servers}"
mkdir -p "$dir"
if [ ! -f "$dir/localhost.pfx" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 825 -subj "/CN=localhost" \
        -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
        -addext "basicConstraints=critical,CA:TRUE" \
        -addext "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign" \
        -addext "extendedKeyUsage=serverAuth" \
        -keyout "$dir/localhost.key" -out "$dir/localhost.crt" 2>/dev/null
    openssl pkcs12 -export -inkey "$dir/localhost.key" -in "$dir/localhost.crt" -out "$dir/localhost.pfx" -passout pass:
fi
sudo_cmd=""
[ "$(id -u)" -eq 0 ] || sudo_cmd="sudo"
$sudo_cmd cp "$dir/localhost.crt" /usr/local/share/ca-certificates/stub-servers-localhost.crt
$sudo_cmd update-ca-certificates >/dev/null
echo "certificate: $dir/localhost.pfx (trusted)"
