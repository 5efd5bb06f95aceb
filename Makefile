# Builds both launchers, each with the app bundle build/portable.zip as resource "portable.zip".
# The app in the bundle is the stand-in from stubs/.
MCS = mcs -sdk:4.8 -target:winexe

all: build/Installer.exe build/portable.exe

build/app/axe_vpn.exe: stubs/axe_vpn.cs
	mkdir -p $(@D)
	$(MCS) -out:$@ $<

build/app/data/flutter_assets/.env: stubs/app.env
	mkdir -p $(@D)
	cp $< $@

build/portable.zip: build/app/axe_vpn.exe build/app/data/flutter_assets/.env
	rm -f $@
	cd build/app && zip -qr ../portable.zip .

build/Installer.exe: 001_part/src/Installer.cs build/portable.zip
build/portable.exe: 002_part/src/portable.cs build/portable.zip
build/Installer.exe build/portable.exe:
	$(MCS) -r:System.IO.Compression.dll -resource:build/portable.zip,portable.zip -out:$@ $<

test: all
	bash tests/run.sh

clean:
	rm -rf build

.PHONY: all test clean
