#!/usr/bin/env bash
# Sets up 002_GalveTix's database on the local MariaDB (stubs/OleDb): database galvetix, its tables and
# seed rows (schema.sql), then Parametro's schema folder (this repo's 002_GalveTix/schemas/) and the
# certificate serial (stubs/certificate/out/serial.txt, made by stubs/certificate/make-cert.sh when
# absent). Creates the XML folders the seed names. Safe to run again; run as root.
set -e
cd "$(dirname "$0")"
ROOT=$(cd ../.. && pwd)
bash "$ROOT/stubs/OleDb/setup-mariadb.sh" galvetix >/dev/null
[ -s "$ROOT/stubs/certificate/out/serial.txt" ] || bash "$ROOT/stubs/certificate/make-cert.sh" >/dev/null
SERIAL=$(tr -d '[:space:]' < "$ROOT/stubs/certificate/out/serial.txt")
SCHEMAS="$ROOT/002_GalveTix/schemas/"
[[ "$SERIAL" =~ ^[0-9A-F]+$ ]] || { echo "bad serial: $SERIAL" >&2; exit 1; }
[[ "$SCHEMAS" != *"'"* && "$SCHEMAS" != *"\\"* ]] || { echo "unusable path: $SCHEMAS" >&2; exit 1; }
DB="mariadb -h127.0.0.1 -uenterprise -penterprise galvetix"
$DB < schema.sql
$DB -e "UPDATE Parametro SET DiretorioSchema='$SCHEMAS', CertificadoNumeroSerie='$SERIAL' WHERE Empresa=1"
mkdir -p /tmp/galvetix/{gerado,assinado,processado,pdf,retorno,modelo,boleto}
echo "galvetix: company 1, invoice 77 of 2026-12-01 pending; certificate $SERIAL; schemas $SCHEMAS"
