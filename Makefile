# make test: build everything and run the tests; make update: the updater against the local
# update site; make start: lannobex. The programs run from out/ (see README).
export MONO_IOMAP := all
SITE_PORT := 8765
XUNIT := $(HOME)/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
SITE := python3 -m http.server $(SITE_PORT) --bind 127.0.0.1 --directory stubs/update-site

.PHONY: build test update start

build:
	dotnet build tests/tests.csproj
	mkdir -p out/languages
	gcc -shared -fPIC -o out/libftd2xx.so stubs/ftd2xx/ftd2xx.c
	cp out/libftd2xx.so tests/bin/
	cp languages/en.lng out/languages/
	cp -n config.cnf out/

test: build
	$(SITE) >/dev/null 2>&1 & site=$$!; sleep 1; \
	xvfb-run -a mono $(XUNIT) tests/bin/tests.dll -noshadow -parallel none; rc=$$?; \
	kill $$site; exit $$rc

update: build
	$(SITE) >/dev/null 2>&1 & site=$$!; sleep 1; \
	cd out && mono lannobexupdater.exe; kill $$site

start: build
	cd out && mono lannobex.exe
