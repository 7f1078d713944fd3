#!/usr/bin/env bash
# Stands in for: the A1 certificate a Brazilian CA (ICP-Brasil) issues to a company.
# Makes a test CA and an A1-like PFX (CNPJ in the subject, digital signature + key encipherment,
# valid from today for a year) and installs them in Mono's store the way the parts look them up:
# CurrentUser store "MY" with the private key, the CA trusted. Prints the serial (upper-case hex)
# and writes it to out/serial.txt. Run again: reuses the certificate while it stays valid.
# Env: CERT_PASSWORD (default 1234), CERT_CNPJ (default 12345678000195).
set -e
cd "$(dirname "$0")"
OUT=out; PW=${CERT_PASSWORD:-1234}; CNPJ=${CERT_CNPJ:-12345678000195}
mkdir -p "$OUT"
if ! { [ -f $OUT/leaf.pfx ] && [ -f $OUT/ca.crt ] && openssl x509 -in $OUT/leaf.crt -noout -checkend 86400 >/dev/null 2>&1; }; then
  cat > $OUT/ext.cnf <<CNF
[leaf]
basicConstraints=critical,CA:FALSE
keyUsage=critical,digitalSignature,nonRepudiation,keyEncipherment
extendedKeyUsage=clientAuth,emailProtection
subjectKeyIdentifier=hash
authorityKeyIdentifier=keyid
CNF
  openssl req -x509 -newkey rsa:2048 -nodes -keyout $OUT/ca.key -out $OUT/ca.crt -days 3650 \
    -subj "/C=BR/O=ICP-Brasil Teste/CN=AC TESTE LOCAL" -addext "basicConstraints=critical,CA:TRUE" \
    -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
  # Mono's store hands the key to BoringSSL with each number at its full width (D 256 bytes, the others 128);
  # a number whose top byte is zero then is not minimal DER, and the certificate shows no private key. Such keys
  # (about one in fifty) are drawn again.
  until openssl genrsa -out $OUT/leaf.key 2048 2>/dev/null && openssl rsa -in $OUT/leaf.key -traditional -outform der \
      2>/dev/null | openssl asn1parse -inform der | awk 'NR >= 5 { match($0, / l= *[0-9]+/)
        if (substr($0, RSTART + 3, RLENGTH - 3) + 0 < (NR == 5 ? 256 : 128)) short = 1 } END { exit short }'; do :; done
  openssl req -new -key $OUT/leaf.key -out $OUT/leaf.csr \
    -subj "/C=BR/ST=RS/L=PORTO ALEGRE/O=ICP-Brasil/OU=Certificado PJ A1/CN=EMPRESA TESTE LTDA:$CNPJ" 2>/dev/null
  serial=4$(openssl rand -hex 8 | cut -c2-16)
  openssl x509 -req -in $OUT/leaf.csr -CA $OUT/ca.crt -CAkey $OUT/ca.key -set_serial 0x$serial -days 365 \
    -extfile $OUT/ext.cnf -extensions leaf -out $OUT/leaf.crt 2>/dev/null
  openssl pkcs12 -export -in $OUT/leaf.crt -inkey $OUT/leaf.key -name "EMPRESA TESTE LTDA" \
    -out $OUT/leaf.pfx -passout pass:$PW -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
fi
SERIAL=$(openssl x509 -in $OUT/leaf.crt -noout -serial | cut -d= -f2 | tr a-f A-F)
echo "$SERIAL" > $OUT/serial.txt
# Mono's store: certmgr writes ~/.config/.mono/certs/My, the code opens "MY" (case matters on Linux).
STORE=$HOME/.config/.mono/certs
mkdir -p $STORE/My
[ -e $STORE/MY ] || ln -s My $STORE/MY
if ! certmgr -list -c My 2>/dev/null | tr a-f A-F | grep -q "$SERIAL"; then
  certmgr -add -c -p "$PW" My $OUT/leaf.pfx >/dev/null
fi
certmgr -importKey -c -p "$PW" My $OUT/leaf.pfx >/dev/null
[ -L $STORE/MY ] || cp -n $STORE/My/*.cer $STORE/MY/ 2>/dev/null || true   # MY already a real folder
# A CA made earlier has the same subject, so the same file name in Mono's trust folder: cert-sync would drop it
# and skip the new one. Take it out first.
rm -f $HOME/.config/.mono/new-certs/Trust/$(openssl x509 -in $OUT/ca.crt -noout -hash).0
cert-sync --quiet --user $OUT/ca.crt >/dev/null 2>&1 || cert-sync --user $OUT/ca.crt >/dev/null
# Check: X509Store("MY", CurrentUser) finds it time- and chain-valid with a usable private key.
mcs -nologo -out:$OUT/CheckCert.exe CheckCert.cs && mono $OUT/CheckCert.exe >&2
echo "$SERIAL"
