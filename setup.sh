#!/usr/bin/env bash
# Installs what the parts need on a Debian machine and starts the local servers they talk to.
# Safe to run again: what is installed or running already is left as it is.
set -e
cd "$(dirname "$0")"
PKGS="mono-complete xvfb xauth locales python3-aiosmtpd mariadb-server mariadb-client openssl fonts-wine fonts-liberation gcc xdotool"
missing=$(for p in $PKGS; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
if ! locale -a | grep -qi '^pt_BR.utf8$'; then
  sed -i 's/^# *pt_BR.UTF-8/pt_BR.UTF-8/' /etc/locale.gen
  grep -q '^pt_BR.UTF-8' /etc/locale.gen || echo 'pt_BR.UTF-8 UTF-8' >> /etc/locale.gen
  locale-gen >/dev/null
fi

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

# SMTP server (Debian's python3-aiosmtpd), keeping each message received in a maildir; on port 2525 and on
# SMTP's own port 25, which 005's EnviaEmail uses (it names only the host).
export SMTP_MAILDIR=${SMTP_MAILDIR:-/tmp/enterprise-mail}
mkdir -p "$SMTP_MAILDIR"/{tmp,new,cur}
for port in 2525 25; do
  if ! listening $port; then
    setsid /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:$port -c aiosmtpd.handlers.Mailbox "$SMTP_MAILDIR" \
      >/tmp/enterprise-smtp-$port.log 2>&1 < /dev/null &
    for i in $(seq 50); do listening $port && break; sleep 0.2; done
  fi
done

# MariaDB, the database behind stubs/OleDb (001, 002, 004).
bash stubs/OleDb/setup-mariadb.sh >/dev/null

# Test A1 certificate in Mono's store (serial in stubs/certificate/out/serial.txt).
bash stubs/certificate/make-cert.sh >/dev/null

# Stand-in for the SEFAZ, city NFS-e and CEP web services on 127.0.0.1:8085.
if ! listening 8085; then
  dotnet build -v q -nologo stubs/StandIns/StandIns.csproj >/dev/null
  setsid mono stubs/StandIns/bin/Debug/net48/StandIns.exe 8085 >/tmp/enterprise-standins.log 2>&1 < /dev/null &
  for i in $(seq 50); do listening 8085 && break; sleep 0.2; done
fi

# 001_BrateNia's database, when it has none yet (001_BrateNia/setup-db.sh gives a fresh one).
mariadb -h127.0.0.1 -uenterprise -penterprise bratenia -e 'SELECT 1 FROM Empresa' >/dev/null 2>&1 || bash 001_BrateNia/setup-db.sh >/dev/null

# 005_nfec's settings under HKCU\nfe in Mono's registry (services at the stand-in, the test certificate).
bash 005_nfec/setup-registry.sh >/dev/null

# 002_GalveTix's database (schema, seed rows, the certificate serial) and its folders.
bash 002_GalveTix/db/setup.sh >/dev/null
