#!/usr/bin/env bash
# Gives 001_BrateNia a fresh database: runs bratenia.sql (structure before the start-up upgrade + seed rows) in
# the MariaDB database `bratenia` made by stubs/OleDb/setup-mariadb.sh, with the company's folders under
# 005_nfec's layout (NFEC_HOME, default ~/nfec, key "nfe"), and makes the DANFE and boleto folders.
set -e
HERE="$(cd "$(dirname "$0")" && pwd)"
PASTA=${NFEC_HOME:-$HOME/nfec}/nfe
mkdir -p "$PASTA/arquivos/assinado" "$PASTA/arquivos/procNFe" "$PASTA/retornos" "$PASTA/Danfe" "$PASTA/Boleto"
{ echo "SET @pasta='$PASTA';"; cat "$HERE/bratenia.sql"; } |
  mariadb --default-character-set=utf8mb4 -h127.0.0.1 -uenterprise -penterprise bratenia
echo "bratenia: fresh database, folders under $PASTA"
