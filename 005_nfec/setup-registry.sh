#!/usr/bin/env bash
# Writes the settings 005_nfec (nfec.nfecsharp) reads under HKCU\<key> into Mono's registry
# (~/.mono/registry/CurrentUser), makes the folder tree it writes into and links the XSD schemas.
# Usage: 005_nfec/setup-registry.sh [key]     (key = ChaveRegistro, default "nfe")
# URLs as stubs/StandIns/README.md lists them (http://127.0.0.1:8085/ws/<Service>.asmx).
# Env: NFEC_HOME (PathPrincipal, default ~/nfec), SEFAZ_URL (SEFAZ stand-in, default http://127.0.0.1:8085),
#      SMTP_HOST (default 127.0.0.1), CERT_CNPJ (default 12345678000195, as stubs/certificate/make-cert.sh),
#      NFEC_UF (default RS).
# The SOAP client is chosen from the URL text: a lower-case "...4" service name selects the version-4
# client; otherwise any '2' after the first character (always true for 127.0.0.1) selects version 2.
# NfeStatusServico and NfeCancelamento have no version-4 client, so they point at the version-2 services.
# Mono's registry value names are case-sensitive and the code reads verProc/VerProc,
# verProcEvento/VerProcEvento and verProcCons/VerProcCons: both spellings are written.
set -e
HERE="$(cd "$(dirname "$0")" && pwd)"
KEY=${1:-nfe}
P=${NFEC_HOME:-$HOME/nfec}
URL=${SEFAZ_URL:-http://127.0.0.1:8085}
UF=${NFEC_UF:-RS}
CNPJ=${CERT_CNPJ:-12345678000195}
SERIAL=xxx
[ -s "$HERE/../stubs/certificate/out/serial.txt" ] && SERIAL=$(tr -d ' \r\n' < "$HERE/../stubs/certificate/out/serial.txt")
case $UF in RO) C=11;; AC) C=12;; AM) C=13;; RR) C=14;; PA) C=15;; AP) C=16;; TO) C=17;; MA) C=21;; PI) C=22;;
  CE) C=23;; RN) C=24;; PB) C=25;; PE) C=26;; AL) C=27;; SE) C=28;; BA) C=29;; MG) C=31;; ES) C=32;; RJ) C=33;;
  SP) C=35;; PR) C=41;; SC) C=42;; RS) C=43;; MS) C=50;; MT) C=51;; GO) C=52;; DF) C=53;; *) echo "UF?"; exit 1;; esac

REG=$HOME/.mono/registry/CurrentUser
esc() { sed -e 's/&/\&amp;/g' -e 's/</\&lt;/g' -e 's/>/\&gt;/g' -e 's/"/\&quot;/g' <<< "$1"; }
# writekey <subkey> name=value ...
writekey() {
  local dir="$REG/${1,,}"; shift   # Mono keeps key names in lower case
  mkdir -p "$dir"
  { echo "<values>"
    for nv in "$@"; do echo "<value name=\"$(esc "${nv%%=*}")\" type=\"string\">$(esc "${nv#*=}")</value>"; done
    echo "</values>"; } > "$dir/values.xml"
}

writekey "$KEY" \
  UnidadeFederada=$UF UnidadeFederadaCodigo=$C CNPJ=$CNPJ PathPrincipal="$P" \
  verProc=2.00 VerProc=2.00 verProcEvento=1.00 VerProcEvento=1.00 verProcCons=2.01 VerProcCons=2.01 \
  TipoDanfe=1 Ambiente=2 NoSerieCertificado=$SERIAL AtivaTrace=0 'Schemas=schemas\' modelo=55 serie=1 \
  NfeRecepcao=$URL/ws/NFeAutorizacao4.asmx NfeRetRecepcao=$URL/ws/NFeRetAutorizacao4.asmx \
  NfeConsultaProtocolo=$URL/ws/NFeConsultaProtocolo4.asmx NfeInutilizacao=$URL/ws/NFeInutilizacao4.asmx \
  NfeRecepcaoEvento=$URL/ws/NFeRecepcaoEvento4.asmx NfeStatusServico=$URL/ws/NfeStatusServico2.asmx \
  NfeCancelamento=$URL/ws/NfeCancelamento2.asmx \
  ProxyHost= ProxyPorta= ProxyUsuario= ProxySenha= DanfeLogo=
writekey "$KEY/proxy" Host= Porta= Usuario= Senha=
writekey "nfe/eMail" ServidorSMTP=${SMTP_HOST:-127.0.0.1} SSL=0 eMail=nfe@empresa.teste Senha= NomeExibicao="NF-e Empresa Teste"

mkdir -p "$P/$KEY/arquivos/assinado" "$P/$KEY/arquivos/gerados" "$P/$KEY/arquivos/procNFe" \
         "$P/$KEY/retornos" "$P/$KEY/lotes/transmitidos"
ln -sfn "$HERE/schemas" "$P/schemas"
echo "HKCU\\$KEY -> $REG/$KEY (PathPrincipal $P, certificate serial $SERIAL, SEFAZ $URL)"
